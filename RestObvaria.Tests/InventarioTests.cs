/*
 * Tests a pharmacy's inventory, supplier and supplier-inventory endpoints. Rows are posted as JSON
 * arrays with the pharmacy key, and a second post of the same rows is expected to fail with 400.
 * Reads by date or by chain must return what was stored. Inventario builds a one-row inventory
 * body from a barcode and a quantity, and every other field follows from those two. The chain test
 * also inserts a sale straight into the database to check the sales figures shown beside the
 * stock.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace RestObvaria.Tests
{
    public class InventarioTests
    {
        /// <summary>
        /// The codes and description are the barcode with a prefix. Price 12.5, stock max 20 and
        /// the other fields are fixed, so reads can check them.
        /// </summary>
        private static object[] Inventario(string codigoBarra, long cantidad)
        {
            return new object[] { new { Fecha = "2026-12-14", CodigoBarra = codigoBarra, CodigoNena = "N-" + codigoBarra, CodigoInterno = "I-" + codigoBarra, Descripcion = "Producto " + codigoBarra, Precio = 12.5m, Costo = 8.25m, Cantidad = cantidad, BDetallado = true, Stockmin = 2, Stockmax = 20, CantidadPA = 1 } };
        }

        [Fact]
        public void ProveedoresSeCarganYSeConsultanConSuNumero()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            // Posted below with "Key " in Authorization.
            var proveedores = new[] { new { IdProveedor = 17, Nombre = "Droguería Lara", Rif = "J-7" } };

            Assert.Equal(HttpStatusCode.OK, Servicio.Enviar(HttpMethod.Post, "api/IncluirProveedores", "Key " + clave, proveedores).StatusCode);
            // This endpoint reads the bare key from a header named Key instead of Authorization.
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarProveedores", clave, encabezado: "Key");

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var lista = Servicio.Leer(respuesta);
            Assert.Equal(17, (int)lista.Single()["IdProveedor"]);
            Assert.Equal("Droguería Lara", (string)lista.Single()["Nombre"]);
            // Each supplier row reports the pharmacy that loaded it.
            Assert.Equal(ifarmacia, (long)lista.Single()["IdFarmacia"]);
        }

        [Fact]
        public void ClaveDesconocidaYCargaRepetidaSeRechazan()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            var proveedores = new[] { new { IdProveedor = 3, Nombre = "Droguería Centro" } };
            Servicio.Enviar(HttpMethod.Post, "api/IncluirProveedores", "Key " + clave, proveedores);

            Assert.Equal(HttpStatusCode.BadRequest, Servicio.Enviar(HttpMethod.Post, "api/IncluirProveedores", "Key " + clave, proveedores).StatusCode);
            // An empty array is sent as "[]" and refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + clave, new object[0]).StatusCode);
            // An unknown key gets 401 on a body that is otherwise valid.
            Assert.Equal(HttpStatusCode.Unauthorized, Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key desconocida", Inventario("750", 1)).StatusCode);
            // The same holds for the Key header form.
            Assert.Equal(HttpStatusCode.Unauthorized, Servicio.Enviar(HttpMethod.Get, "api/ConsultarProveedores", "desconocida", encabezado: "Key").StatusCode);
        }

        [Fact]
        public void InventarioSeCargaYSeConsultaPorFechaEnAmbosFormatos()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            HttpResponseMessage carga = Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + clave, Inventario("7591001", 9));
            Assert.Equal(HttpStatusCode.OK, carga.StatusCode);
            // The same barcode and date with a different quantity is refused, and the read below
            // still shows 9.
            Assert.Equal(HttpStatusCode.BadRequest, Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + clave, Inventario("7591001", 4)).StatusCode);

            // The route accepts the date both compact and with dashes.
            foreach (string fecha in new[] { "20261214", "2026-12-14" })
            {
                HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarInventario/" + fecha, "Key " + clave);
                Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
                var fila = Servicio.Leer(respuesta).Single();
                // Fecha comes back with dashes, whichever form the route used.
                Assert.Equal("2026-12-14", (string)fila["Fecha"]);
                Assert.Equal("7591001", (string)fila["CodigoBarra"]);
                Assert.Equal("Producto 7591001", (string)fila["Descripcion"]);
                Assert.Equal(9L, (long)fila["Cantidad"]);
                Assert.Equal(12.5m, (decimal)fila["Precio"]);
            }
            // A day with no load gives an empty array, not an error.
            Assert.Empty(Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarInventario/20261213", "Key " + clave)));
        }

        [Fact]
        public void InventarioCadenaMuestraLaCadenaYSusVentas()
        {
            long icadena = BaseDatos.CrearCadena();
            string clave = BaseDatos.CrearFarmacia(icadena, out long propia, "Propia");
            string claveHermana = BaseDatos.CrearFarmacia(icadena, out long hermana, "Hermana");
            // A pharmacy in another chain that loads the same barcode with 9 units; its row must
            // not show.
            string claveAjena = BaseDatos.CrearFarmacia(out long ajena);
            Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + clave, Inventario("111", 5));
            Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + claveHermana, Inventario("111", 7));
            Servicio.Enviar(HttpMethod.Post, "api/IncluirInventario", "Key " + claveAjena, Inventario("111", 9));
            // Six units sold by the sister pharmacy on the first day of last month.
            BaseDatos.Escalar("INSERT INTO ventadetallada (ifarmacia, dfecha, vcodbarra, icantidad) VALUES (?, date_trunc('month', current_date) - interval '1 month', '111', 6)", hermana);

            // Sent with a Date header one hour in the past.
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarInventarioCadena", "Key " + clave, fecha: DateTimeOffset.Now.AddHours(-1));

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var filas = Servicio.Leer(respuesta);
            // One row for each pharmacy of the caller's chain, in the order the pharmacies were
            // created.
            Assert.Equal(new[] { propia, hermana }, filas.Select(f => (long)f["IFarmacia"]).ToArray());
            var filaHermana = filas[1];
            Assert.Equal("Hermana", (string)filaHermana["NombreFarmacia"]);
            // Both rows name the same non-zero product id, because the two pharmacies loaded the
            // same barcode.
            Assert.Equal((long)filas[0]["IProductoCloud"], (long)filaHermana["IProductoCloud"]);
            Assert.NotEqual(0L, (long)filaHermana["IProductoCloud"]);
            Assert.Equal(7L, (long)filaHermana["Cantidad"]);
            Assert.Equal(20, (int)filaHermana["Stockmax"]);
            // Ventas1 counts the 6 units from the previous month, and PromedioVentas is expected
            // to come out at 2 from them.
            Assert.Equal(6, (int)filaHermana["Ventas1"]);
            Assert.Equal(2m, (decimal)filaHermana["PromedioVentas"]);
        }

        [Fact]
        public void InventarioProveedorSeCargaYSeConsultaPorSuRuta()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            // IProveedorCloud and Existencia are longs, matching how they are read back.
            var inventario = new[] { new { IProveedorCloud = 4L, Fecha = "2026-12-14", CodigoBarra = "222", Descripcion = "Jarabe", Precio = 3.5m, Existencia = 40L } };

            Assert.Equal(HttpStatusCode.OK, Servicio.Enviar(HttpMethod.Post, "api/IncluirInventarioProveedor", "Key " + clave, inventario).StatusCode);
            // A second identical post is refused.
            Assert.Equal(HttpStatusCode.BadRequest, Servicio.Enviar(HttpMethod.Post, "api/IncluirInventarioProveedor", "Key " + clave, inventario).StatusCode);
            // Only the compact date form is used here.
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarInventarioProveedor/20261214", "Key " + clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var fila = Servicio.Leer(respuesta).Single();
            Assert.Equal(4L, (long)fila["IProveedorCloud"]);
            Assert.Equal("222", (string)fila["CodigoBarra"]);
            Assert.Equal("Jarabe", (string)fila["Descripcion"]);
            Assert.Equal(40L, (long)fila["Existencia"]);
        }
    }
}
