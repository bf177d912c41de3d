/*
 * Request models for insurer orders. The creation header carries its lines, which the repository
 * turns into PEDIDOCAB and PEDIDODET XML, and extended header and line types carry ids, status and
 * amounts.
 */
using RestObvaria.Models.General;
using System.Collections.Generic;
using System.Web;

namespace RestObvaria.Models
{
    public class Seguroscab_Creacion
    {
        public string NroSolicitud { get; set; }

        public string Cedula { get; set; }

        public string NomCliente { get; set; }

        public int ifarmacia { get; set; }

        public List<SegurosDet_Creacion> Detalle { get; set; }
    }

    public class Seguroscab_Completo : Seguroscab_Creacion
    {
        public int iseguro { get; set; }

        public long Isolicitud { get; set; }

        public string Dactreg { get; set; }

        public string IFactura { get; set; }

        public int IEstatus { get; set; }

        public bool Bsincronizado { get; set; }

        /// <summary>
        /// Declares a new Detalle of SegurosDet_Completo that hides the inherited list; code
        /// holding the object as Seguroscab_Creacion, such as the XML builder, reads the base
        /// Detalle instead.
        /// </summary>
        public List<SegurosDet_Completo> Detalle { get; set; }
    }

    public class SegurosDet_Creacion
    {
        public int iproducto { get; set; }

        public int cantidad { get; set; }
    }


    public class SegurosDet_Completo : SegurosDet_Creacion
    {
        public int IsolicitudDet { get; set; }
        
        public long Isolicitud { get; set; }

        public int Icantidad_entregada { get; set; }

        public decimal costo { get; set; }

        public decimal precio { get; set; }

        public string mensaje { get; set; }

    }
}
