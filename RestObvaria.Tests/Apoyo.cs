/*
 * Gives the tests two shared helpers: Servicio sends requests through the Web API pipeline hosted
 * in memory, and BaseDatos writes and reads rows in the test database over ODBC. A test usually
 * creates its rows with BaseDatos, calls an endpoint through Servicio.Enviar, parses the body with
 * Servicio.Leer, and then checks the database again. Every test class shares the one client and
 * the one database. The assembly attribute turns off parallel runs, so tests of different classes
 * run one at a time against that shared state.
 */
using System;
using System.Configuration;
using System.Data.Odbc;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestObvaria.Tests
{
    /// <summary>
    /// El servicio en memoria, unido por WebApiConfig.Register como lo hace Global.asax.
    /// </summary>
    public static class Servicio
    {
        /// <summary>
        /// Built once, when the class is first used, so WebApiConfig.Register runs a single time
        /// and every test goes through the same server.
        /// </summary>
        private static readonly HttpClient cliente = Crear();

        private static HttpClient Crear()
        {
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // With HttpServer as the handler, requests run through the registered routes and
            // controllers in this process without opening a socket; the base address only lets
            // relative routes such as "api/values" resolve.
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        public static HttpResponseMessage Enviar(HttpMethod metodo, string ruta, string autorizacion = null, object cuerpo = null, string encabezado = "Authorization", DateTimeOffset? fecha = null)
        {
            HttpRequestMessage solicitud = new HttpRequestMessage(metodo, ruta);
            // A null date leaves the request without a Date header.
            solicitud.Headers.Date = fecha;
            // Added without validation, so a bare key, "Key " plus a key, or any other text
            // reaches the server exactly as given, in whichever header encabezado names.
            if (autorizacion != null) solicitud.Headers.TryAddWithoutValidation(encabezado, autorizacion);
            // A null body sends no content, but an empty array still goes out as "[]".
            if (cuerpo != null) solicitud.Content = new StringContent(JsonConvert.SerializeObject(cuerpo), Encoding.UTF8, "application/json");
            return cliente.SendAsync(solicitud).Result;
        }

        public static JToken Leer(HttpResponseMessage respuesta)
        {
            // Parses the whole body as one JSON token, whether it is an object, array, string,
            // number or boolean; a body that is not JSON makes this throw.
            return JToken.Parse(respuesta.Content.ReadAsStringAsync().Result);
        }
    }

    /// <summary>
    /// Prepara y lee filas en la base de pruebas, con valores siempre como parámetros.
    /// </summary>
    public static class BaseDatos
    {
        public static object Escalar(string sql, params object[] valores)
        {
            // Opens a fresh connection on each call from the "RestObvaria" connection string, so
            // nothing is held between calls.
            using (OdbcConnection conexion = new OdbcConnection(ConfigurationManager.ConnectionStrings["RestObvaria"].ConnectionString))
            using (OdbcCommand comando = new OdbcCommand(sql, conexion))
            {
                // ODBC parameters are positional: each value fills the next "?" in the SQL, in the
                // order given.
                foreach (object valor in valores) comando.Parameters.Add(new OdbcParameter { Value = valor });
                conexion.Open();
                // Returns the first column of the first row, which for INSERT ... RETURNING is the
                // new id, and null when no row comes back.
                return comando.ExecuteScalar();
            }
        }

        public static long CrearCadena()
        {
            // Every chain gets the same description and corporation texts, which several tests
            // read back.
            return Convert.ToInt64(Escalar("INSERT INTO cadena (vdescripcion, icorporacion, vdescripcioncorporacion) VALUES ('Cadena de prueba', 7, 'Corporacion de prueba') RETURNING icadena"));
        }

        /// <summary>Registra una farmacia de la cadena y devuelve su clave.</summary>
        public static string CrearFarmacia(long icadena, out long ifarmacia, string nombre = "Farmacia de prueba")
        {
            // Thirty-two hex characters that differ on each call, so pharmacies from separate
            // tests never share a key.
            string clave = Guid.NewGuid().ToString("N");
            // State, city, municipality, RIF and address are fixed, and other tests read some of
            // them back.
            ifarmacia = Convert.ToInt64(Escalar("INSERT INTO farmacia (icadena, vdescripcion, vrif, vestado, vciudad, vmunicipio, vdireccion, vkey) VALUES (?, ?, 'J-1', 'Lara', 'Barquisimeto', 'Iribarren', 'Av. 20', ?) RETURNING ifarmacia", icadena, nombre, clave));
            return clave;
        }

        /// <summary>
        /// Puts the pharmacy in a chain of its own, so chain queries find only it.
        /// </summary>
        public static string CrearFarmacia(out long ifarmacia)
        {
            return CrearFarmacia(CrearCadena(), out ifarmacia);
        }
    }
}
