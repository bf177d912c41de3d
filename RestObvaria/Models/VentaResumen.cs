/*
 * Sales summary for one Fecha string. Counts are int, while money amounts and the three averages
 * are double, and nothing here computes those averages from the other fields.
 */
using System.Web;
namespace RestObvaria.Models
{
    public class VentaResumen
    {
        public string Fecha { get; set; }
        public int CantidadClientes { get; set; }
        public int CantidadFacturas { get; set; }
        public int CantidadUnidades { get; set; }
        public double MontoVenta { get; set; }
        public double MontoCosto { get; set; }
        public double PromedioMontoFacturas { get; set; }
        public double PromedioProductosFacturados { get; set; }
        public double PromedioUnidadesFacturadas { get; set; }

    }
}
