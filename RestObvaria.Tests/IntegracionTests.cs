/*
 * Covers the endpoints used by an outside partner, who authenticates with a key stored in
 * claveatenas instead of a pharmacy key, and the upload of export files by SFTP. CrearClave and
 * CrearCarpeta set up the key and an integracion row with its local folder; pharmacy data comes
 * from BaseDatos or from the pharmacy load endpoints. Listing endpoints return rows left by other
 * tests too, so each check picks its own row by id or barcode. The SFTP tests need the server
 * named by the SftpHost, SftpUsuario, SftpClave and SftpCarpeta settings, and its remote folder
 * must also be readable as a local path.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace RestObvaria.Tests
{
    public class IntegracionTests
    {
        /// <summary>
        /// The local export root. It is stored as vurlfile in every integracion row and is the
        /// parent of each folder CrearCarpeta creates.
        /// </summary>
        private const string Exportar = "/tmp/RestObvaria/Exportar/";

        private static string CrearClave()
        {
            // Unique on each call. Partner keys are sent bare, without "Key ".
            string clave = "atenas-" + Guid.NewGuid().ToString("N");
            BaseDatos.Escalar("INSERT INTO claveatenas (vclave) VALUES (?)", clave);
            return clave;
        }

        private static string CrearCarpeta(string host = null)
        {
            // "Cnx" plus 8 hex characters names both the integracion row and its folder;
            // SubirArchivo takes this name in its route.
            string nombre = "Cnx" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The host defaults to the SftpHost setting. The date range is the same in every row
            // written here, and ConsultarFechas returns it later.
            BaseDatos.Escalar("INSERT INTO integracion (vnombre_archivo, host, username, password, vurlfile, dfecha_desde, dfecha_hasta) VALUES (?, ?, ?, ?, ?, '2026-12-01', '2026-12-31')",
                nombre, host ?? ConfigurationManager.AppSettings["SftpHost"], ConfigurationManager.AppSettings["SftpUsuario"], ConfigurationManager.AppSettings["SftpClave"], Exportar);
            // The folder must exist before files are written into it.
            Directory.CreateDirectory(Exportar + nombre);
            return nombre;
        }

        [Fact]
        public void UnaClaveDeAliadoEquivocadaRecibe401()
        {
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarCadenas", "equivocada");

            Assert.Equal(HttpStatusCode.Unauthorized, respuesta.StatusCode);
            Assert.Equal("Clave Invalida", (string)Servicio.Leer(respuesta));
        }

        [Fact]
        public void ConsultarCadenasYFarmaciasDevuelvenLosMaestros()
        {
            string clave = CrearClave();
            long icadena = BaseDatos.CrearCadena();
            BaseDatos.CrearFarmacia(icadena, out long ifarmacia);

            // Single with the id, because the list also holds chains from other tests.
            var cadena = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarCadenas", clave)).Single(c => (long)c["CodCadena"] == icadena);
            var farmacia = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarFarmacias", clave)).Single(f => (long)f["CodFarmacia"] == ifarmacia);

            Assert.Equal("Cadena de prueba", (string)cadena["NombreCadena"]);
            Assert.Equal("Farmacia de prueba", (string)farmacia["NombreFarmacia"]);
            Assert.Equal("Iribarren", (string)farmacia["Municipio"]);
            Assert.Equal("Barquisimeto", (string)farmacia["Ciudad"]);
            Assert.Equal("J-1", (string)farmacia["Rif"]);
        }

        [Fact]
        public void ConsultarProductosListaCadaCodigoUnaVez()
        {
            string clave = CrearClave();
            string codigo = Guid.NewGuid().ToString("N");
            // Two new pharmacies, each in its own chain, load the same barcode; their ids are not
            // used.
            foreach (string claveFarmacia in new[] { BaseDatos.CrearFarmacia(out long primera), BaseDatos.CrearFarmacia(out long segunda) })
                Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + claveFarmacia, new[] { new { Fecha = "2026-12-14", CodigoBarra = codigo, CodigoInterno = "INT-9", Descripcion = "Vendas" } });

            // The barcode must come back exactly once, even though two inventories hold it.
            var producto = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarProductos", clave)).Where(p => (string)p["CodBarras"] == codigo).Single();

            Assert.Equal("INT-9", (string)producto["Codigo"]);
            Assert.Equal("Vendas", (string)producto["Descripcion"]);
        }

        [Fact]
        public void ObtenerVentasAtenasDevuelveLasVentasConSuMontoYCadena()
        {
            string clave = CrearClave();
            long icadena = BaseDatos.CrearCadena();
            string claveFarmacia = BaseDatos.CrearFarmacia(icadena, out long ifarmacia);
            // A price of 2.5 times 4 units gives the Monto of 10 expected below.
            Servicio.Enviar(HttpMethod.Post, "api/IncluirVentaDetallada", "Key " + claveFarmacia, new[] { new { Fecha = "2026-12-14", CodigoBarra = "777", CodigoInterno = "INT-7", Descripcion = "Suero", Precio = 2.5m, Cantidad = 4, Tipo = "Medicina" } });

            var venta = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ObtenerVentasAtenas", clave)).Single(v => (long)v["CodFarmacia"] == ifarmacia);

            Assert.Equal("INT-7", (string)venta["CodInterno"]);
            Assert.Equal("777", (string)venta["CodBarras"]);
            Assert.Equal(4, (int)venta["Cantidad"]);
            Assert.Equal(10m, (decimal)venta["Monto"]);
            Assert.Equal("Medicina", (string)venta["Tipo"]);
            // The chain is the one of the pharmacy that loaded the sale.
            Assert.Equal(icadena, (long)venta["CodCadena"]);
        }

        [Fact]
        public void ConsultarDirLocalYFechasDevuelvenLosDatosDeIntegracion()
        {
            string clave = CrearClave();
            CrearCarpeta();

            // Called without naming a folder; the path returned is the one CrearCarpeta stored.
            Assert.Equal(Exportar, (string)Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarDirLocal", clave)));
            // The from and to dates, joined by " - ".
            Assert.Equal("2026-12-01 - 2026-12-31", (string)Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarFechas", clave)));
        }

        [Fact]
        public void SubirArchivoEnviaLosTxtPorSftpYRegistraLaFecha()
        {
            string clave = CrearClave();
            string nombre = CrearCarpeta();
            // Two .txt files and one .csv; only the .txt files should be sent.
            File.WriteAllText(Exportar + nombre + "/" + nombre + "-ventas.txt", "ventas");
            File.WriteAllText(Exportar + nombre + "/" + nombre + "-inventario.txt", "inventario");
            File.WriteAllText(Exportar + nombre + "/" + nombre + "-notas.csv", "notas");

            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Post, "api/SubirArchivo/" + nombre, clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            string remota = ConfigurationManager.AppSettings["SftpCarpeta"] + "/";
            // The remote folder is read as a local path, so the server runs on this machine.
            Assert.Equal("ventas", File.ReadAllText(remota + nombre + "-ventas.txt"));
            Assert.Equal("inventario", File.ReadAllText(remota + nombre + "-inventario.txt"));
            // After the upload, the sent .txt files are gone locally and only the .csv remains.
            Assert.Equal(new[] { nombre + "-notas.csv" }, Directory.GetFiles(Exportar + nombre).Select(Path.GetFileName).ToArray());
            // The upload stamps dfechaenvio on the row, and a time within the last minute counts
            // as this run.
            Assert.Equal(true, BaseDatos.Escalar("SELECT dfechaenvio > now() - interval '1 minute' FROM integracion WHERE vnombre_archivo = ?", nombre));
        }

        [Fact]
        public void SubirArchivoNoEnviaAUnServidorCuyaLlaveNoEstaEnKnownHosts()
        {
            // localhost es el mismo sshd, pero known_hosts solo tiene sus llaves para 127.0.0.1.
            string nombre = CrearCarpeta("localhost");
            File.WriteAllText(Exportar + nombre + "/" + nombre + "-ventas.txt", "ventas");

            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Post, "api/SubirArchivo/" + nombre, CrearClave());

            // Rejected with 400 before any file is sent: nothing arrives remotely and the local
            // copy is still there.
            Assert.Equal(HttpStatusCode.BadRequest, respuesta.StatusCode);
            Assert.False(File.Exists(ConfigurationManager.AppSettings["SftpCarpeta"] + "/" + nombre + "-ventas.txt"));
            Assert.True(File.Exists(Exportar + nombre + "/" + nombre + "-ventas.txt"));
        }

        [Fact]
        public void SubirArchivoSinDatosDeIntegracionResponde400ConElError()
        {
            // No integracion row has this name.
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Post, "api/SubirArchivo/Inexistente", CrearClave());

            Assert.Equal(HttpStatusCode.BadRequest, respuesta.StatusCode);
            // The error body is an object whose Detalle array holds one entry with a non-empty
            // Descripcion.
            Assert.False(string.IsNullOrEmpty((string)Servicio.Leer(respuesta)["Detalle"].Single()["Descripcion"]));
        }
    }
}
