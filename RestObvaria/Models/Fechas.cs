/*
 * Ten string-typed dates, one per property. Because none is a DateTime, their format is whatever
 * producer and consumer agree on, and nothing here parses or validates them.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class Fechas
    {
        public string UltFechaCompraResumen { get; set; }
        public string UltFechaCompraDet { get; set; }
        public string UltFechaInventario { get; set; }
        public string UltFechaInventarioProveedor { get; set; }
        public string UltFechaVentaDet { get; set; }
        public string UltFechaVentaResumen { get; set; }
        public string UltFechaVentaResumenProd { get; set; }
        public string UltFechaVentaResumenPago { get; set; }
        public string UltFechaVentaResumenOrigen { get; set; }
        public string UltFechaFormaPago { get; set; }
    }
}
