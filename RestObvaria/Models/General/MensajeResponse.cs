/*
 * Response envelope: a numeric Codigo and Estatus text, plus a Detalle list of origin and
 * description pairs, which stays null unless assigned.
 */
using System.Collections.Generic;
using System.Web;

namespace RestObvaria.Models.General
{
    public class MensajeResponse
    {
        public int Codigo { get; set; }
        public string Estatus { get; set; }
        public List<DetalleMensajeResponse> Detalle { get; set; }
    }
    public class DetalleMensajeResponse
    {
        public string Origen { get; set; }
        public string Descripcion { get; set; }
    }
}
