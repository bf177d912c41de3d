/*
 * Per-product sales on one date: barcode, description, double sale and cost amounts, and an int
 * unit count.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class VentaResumenProducto
    {
        public DateTime Fecha { get; set; }
        public string CodigoBarra { get; set; }
        public string DescripcionProducto { get; set; }
        public double MontoVenta { get; set; }
        public double MontoCosto { get; set; }
        public int CantidadUnidades { get; set; }
    }
}
