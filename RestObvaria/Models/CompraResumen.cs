/*
 * One purchase summary row, serialized in lists by IncluirCompraResumen; XmlSerializer writes
 * Fecha, a DateTime, as an ISO 8601 dateTime.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class CompraResumen
    {
        public DateTime Fecha { get; set; }
        public string Rif { get; set; }
        public string Proveedor { get; set; }
        public string CodigoBarra { get; set; }
        public string Producto { get; set; }
        public double MontoCompra { get; set; }
        public int CantidadUnidades { get; set; }
    }
}
