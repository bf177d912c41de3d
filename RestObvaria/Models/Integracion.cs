/*
 * File integration settings. JsonIgnore keeps Host, Usuario, Contraseña and Clave out of Json.NET
 * input and output, while the file name, local path and string date range are exchanged.
 */
using Newtonsoft.Json;
using System.Web;

namespace RestObvaria.Models
{
    public class Integracion
    {
        public string NombreArchivo { get; set; }
        [JsonIgnore]
        public string Host { get; set; }
        [JsonIgnore]
        public string Usuario { get; set; }
        [JsonIgnore]
        public string Contraseña { get; set; }
        public string DireccionLocal { get; set; }
        [JsonIgnore]
        public string Clave { get; set; }
        public string FechaDesde { get; set; }
        public string FechaHasta { get; set; }
    }
}
