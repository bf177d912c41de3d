/*
 * Active-ingredient row, filled through Esquema_PA with a numeric id and description.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class PrincipioActivo
    {
        public long IPrincipioActivo { get; set; }

        public string Descripcion { get; set; }
     }
}
