/*
 * Row shape for the insurer inventory query, filled through Esquema_Inventarios and returned as
 * the ConInventarioFarmacia reply body.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class InventarioSeguros
    {
        public string CodigoBarra { get; set; }

        public string Descripcion { get; set; }

        public decimal Precio { get; set; }

        public decimal Costo { get; set; }

        public long Cantidad { get; set; }

        public long IPrincipioActivo { get; set; }

        public long IProductoCloud { get; set; }

        public long IFarmacia { get; set; }
    }
}
