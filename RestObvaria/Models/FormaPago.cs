/*
 * Payment-method amount row. monto and montoDolar keep their lower-case names in serialized
 * output, and both amounts are double, not decimal.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class FormaPago
    {
        public long IFormaPago { get; set; }
        public string Fecha { get; set; }
        public string Nombre { get; set; }
        public double monto { get; set; }
        public double montoDolar { get; set; }
        public long Cantidad { get; set; }
        public string NumeroFactura { get; set; }
    }
}
