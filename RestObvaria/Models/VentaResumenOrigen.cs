/*
 * Units sold for one origin label on one DateTime date.
 */
using System;
using System.Web;
namespace RestObvaria.Models
{
    public class VentaResumenOrigen
    {
        public DateTime Fecha { get; set; }
        public string Origen { get; set; }
        public int CantidadUnidades { get; set; }
    }
}
