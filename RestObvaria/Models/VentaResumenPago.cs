/*
 * Count of payments for one payment-method name on one date.
 */
using System;
using System.Web;
namespace RestObvaria.Models
{
    public class VentaResumenPago
    {
        public DateTime Fecha { get; set; }
        public string FormaPago { get; set; }
        public int CantidadPagos { get; set; }
    }
}
