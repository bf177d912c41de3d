/*
 * Row shape for the insurer pharmacy list, filled from the columns named in Esquema_Farmacias.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class Farmacias_Seguro
    {   public long IdFarmacia { get ; set; }

        public string Rif { get; set; }

        public string Descripcion { get; set; }

        public string Correo { get; set; }

        public string Telefono { get; set; }
    }
}
