/*
 * Application release record. VersionApp and VersionBD are strings, so any ordering between
 * versions must be worked out by the caller rather than read from these values.
 */
using System;
using System.Web;

namespace RestObvaria.Models.Updater
{
    public class Aplicacion
    {
        public string Nombre { get; set; }
        public string VersionApp { get; set; }
        public string VersionBD { get; set; }
        public DateTime FechaActualizacion { get; set; }
        public bool EsObligatoria { get; set; }
        public string UrlInstaller { get; set; }
        public string UrlScript { get; set; }
    }
}
