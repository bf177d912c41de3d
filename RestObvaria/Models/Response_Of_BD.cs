/*
 * Procedure result row; the controller uses StatusCode as the HTTP status when Estatus isn't "OK".
 */
using System.Web;

namespace RestObvaria.Models
{
    public class Response_Of_BD
    {
        public int StatusCode { get; set; }

        public int Codigo { get; set; }

        public string Estatus { get; set; }

        public string Detalle { get; set; }
    }
}
