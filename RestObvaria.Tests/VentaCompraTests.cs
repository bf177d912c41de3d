/*
 * Tests the sales and purchase endpoints. These cover summaries by day, by product, by origin and
 * by payment form, plus detailed sales and purchases read back by day or by month. Cargar posts
 * any number of rows as one JSON array with the "Key " prefix, and Contar counts a table's rows
 * for one pharmacy. The usual pattern is a load that returns 200, then a second load with the same
 * identifying fields that returns 400, then a read through the API or straight from the table.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace RestObvaria.Tests
{
    public class VentaCompraTests
    {
        /// <summary>
        /// The local date as yyyy-MM-dd, taken once for the class. It serves both as a load date
        /// and to match the dates the API returns.
        /// </summary>
        private static readonly string hoy = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// With no rows, filas is an empty array and the post carries "[]".
        /// </summary>
        private static HttpStatusCode Cargar(string ruta, string clave, params object[] filas)
        {
            return Servicio.Enviar(HttpMethod.Post, "api/" + ruta, "Key " + clave, filas).StatusCode;
        }

        private static long Contar(string tabla, long ifarmacia)
        {
            // The table name goes into the SQL text, while the pharmacy id is a parameter.
            return Convert.ToInt64(BaseDatos.Escalar("SELECT count(*) FROM " + tabla + " WHERE ifarmacia = ?", ifarmacia));
        }

        [Fact]
        public void VentaResumenSeGuardaSeRechazaRepetidaYSeVeEnUltimasFechas()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            var resumen = new { Fecha = hoy, CantidadClientes = 10, CantidadFacturas = 12, CantidadUnidades = 30, MontoVenta = 500.5 };

            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirVentaResumen", clave, resumen));
            Assert.Equal(HttpStatusCode.BadRequest, Cargar("IncluirVentaResumen", clave, resumen));
            // A post with no rows at all is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Cargar("IncluirVentaResumen", clave));

            // Read straight from the table as a double and compared with the double 500.5.
            Assert.Equal(500.5, BaseDatos.Escalar("SELECT nmontoventa FROM ventaresumen WHERE ifarmacia = ?", ifarmacia));
            var fechas = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/UltimasFechasRegistro", "Key " + clave));
            // Only the day part is checked, since the value may carry a time after it.
            Assert.StartsWith(hoy, (string)fechas["UltFechaVentaResumen"]);
        }

        [Fact]
        public void ResumenesPorProductoOrigenYPagoSeGuardan()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            // DateTime.Today goes out in JSON as a full date and time.
            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirVentaResumenProducto", clave, new { Fecha = DateTime.Today, CodigoBarra = "111", DescripcionProducto = "Jarabe", MontoVenta = 20.0, CantidadUnidades = 2 }));
            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirVentaResumenOrigen", clave, new { Fecha = DateTime.Today, Origen = "Mostrador", CantidadUnidades = 5 }));
            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirVentaResumenPago", clave, new { Fecha = DateTime.Today, FormaPago = "Efectivo", CantidadPagos = 4 }));

            Assert.Equal("Jarabe", BaseDatos.Escalar("SELECT vdesprod FROM ventaresumenproducto WHERE ifarmacia = ?", ifarmacia));
            Assert.Equal(5, BaseDatos.Escalar("SELECT icantidadunidades FROM ventaresumenorigen WHERE ifarmacia = ? AND vorigen = 'Mostrador'", ifarmacia));
            Assert.Equal(4, BaseDatos.Escalar("SELECT icantidadpagos FROM ventaresumenpago WHERE ifarmacia = ? AND vformapago = 'Efectivo'", ifarmacia));
            // Same day and payment form as before, with only the count different, and it is
            // refused.
            Assert.Equal(HttpStatusCode.BadRequest, Cargar("IncluirVentaResumenPago", clave, new { Fecha = DateTime.Today, FormaPago = "Efectivo", CantidadPagos = 9 }));
        }

        [Fact]
        public void VentaDetalladaSeCargaYSeConsultaPorFecha()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirVentaDetallada", clave, new { Fecha = "2026-12-14", CodigoBarra = "333", Descripcion = "Crema", Precio = 9.5m, Cantidad = 2, FacturaCliente = 1001 }));
            // Same date, barcode and invoice with a different quantity is refused, and the reads
            // below still show the first row.
            Assert.Equal(HttpStatusCode.BadRequest, Cargar("IncluirVentaDetallada", clave, new { Fecha = "2026-12-14", CodigoBarra = "333", Cantidad = 7, FacturaCliente = 1001 }));

            // Both date forms in the route give the same row.
            foreach (string fecha in new[] { "20261214", "2026-12-14" })
            {
                var fila = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarVentaDetallada/" + fecha, "Key " + clave)).Single();
                Assert.Equal("2026-12-14", (string)fila["Fecha"]);
                Assert.Equal("Crema", (string)fila["Descripcion"]);
                Assert.Equal(2, (int)fila["Cantidad"]);
                Assert.Equal(9.5m, (decimal)fila["Precio"]);
            }
        }

        [Fact]
        public void ConsultaDelMesDejaFueraOtroMesOtroAnoYOtraFarmacia()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            string claveOtra = BaseDatos.CrearFarmacia(out long otra);
            // Rows for this month, last month, and the same day one year back, all for one
            // pharmacy.
            Cargar("IncluirVentaDetallada", clave,
                new { Fecha = hoy, CodigoBarra = "1", FacturaCliente = 1 },
                new { Fecha = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd"), CodigoBarra = "2", FacturaCliente = 2 },
                new { Fecha = DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"), CodigoBarra = "3", FacturaCliente = 3 });
            // Today's sale for another pharmacy.
            Cargar("IncluirVentaDetallada", claveOtra, new { Fecha = hoy, CodigoBarra = "4", FacturaCliente = 4 });
            Cargar("IncluirCompraDetallada", clave,
                new { Fecha = hoy, CodigoBarra = "5", Factura = "C-1" },
                new { Fecha = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd"), CodigoBarra = "6", Factura = "C-2" });

            // The route names only a month number, such as 5 for May; the year is not sent.
            var ventas = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarVentaDetalladaMes/" + DateTime.Now.Month, "Key " + clave));
            var compras = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarCompraDetalladaMes/" + DateTime.Now.Month, "Key " + clave));

            // Only the current month of the current year for this pharmacy remains: barcode 1 for
            // sales and 5 for purchases.
            Assert.Equal(new[] { "1" }, ventas.Select(v => (string)v["CodigoBarra"]).ToArray());
            Assert.Equal(new[] { "5" }, compras.Select(c => (string)c["CodigoBarra"]).ToArray());
        }

        [Fact]
        public void CompraResumenSeGuardaYSeRechazaRepetida()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            var resumen = new { Fecha = DateTime.Today, Rif = "J-9", Proveedor = "Droguería", CodigoBarra = "444", Producto = "Gasas", MontoCompra = 80.0, CantidadUnidades = 10 };

            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirCompraResumen", clave, resumen));
            Assert.Equal(HttpStatusCode.BadRequest, Cargar("IncluirCompraResumen", clave, resumen));
            // The count shows the refused repeat added no row.
            Assert.Equal(1L, Contar("compraresumen", ifarmacia));
            // Loading a purchase summary also updates its last date.
            Assert.StartsWith(hoy, (string)Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/UltimasFechasRegistro", "Key " + clave))["UltFechaCompraResumen"]);
        }

        [Fact]
        public void CompraDetalladaSeCargaYSeConsultaPorFecha()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            Assert.Equal(HttpStatusCode.OK, Cargar("IncluirCompraDetallada", clave, new { Fecha = "2026-12-14", CodigoBarra = "555", Descripcion = "Alcohol", Costo = 3.25m, Cantidad = 12, IdProveedor = 17, Factura = "C-77" }));
            // Same date, barcode and invoice: refused.
            Assert.Equal(HttpStatusCode.BadRequest, Cargar("IncluirCompraDetallada", clave, new { Fecha = "2026-12-14", CodigoBarra = "555", Factura = "C-77" }));

            var fila = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConsultarCompraDetallada/20261214", "Key " + clave)).Single();
            Assert.Equal("2026-12-14", (string)fila["Fecha"]);
            // The supplier id sent in the load comes back.
            Assert.Equal(17, (int)fila["IdProveedor"]);
            Assert.Equal(12, (int)fila["Cantidad"]);
            Assert.Equal(3.25m, (decimal)fila["Costo"]);
        }

        [Fact]
        public void UnaClaveDesconocidaRecibe401AlCargarYAlConsultar()
        {
            // Cargar adds "Key ", so the header reads "Key desconocida".
            Assert.Equal(HttpStatusCode.Unauthorized, Cargar("IncluirVentaDetallada", "desconocida", new { Fecha = hoy, CodigoBarra = "1" }));
            // A read with an unknown key also gets 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Servicio.Enviar(HttpMethod.Get, "api/ConsultarCompraDetallada/20261214", "Key desconocida").StatusCode);
        }
    }
}
