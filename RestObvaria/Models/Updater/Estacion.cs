/*
 * Workstation report: IP, user, client Rif, application and database version strings, and a long
 * pharmacy id.
 */
using System.Web;

namespace RestObvaria.Models.Updater
{
    public class Estacion
    {
        public string IpEstacion { get; set; }
        public string Usuario { get; set; }
        public string RifCliente { get; set; }
        public string VersionAplicacion { get; set; }
        public string VersionBD { get; set; }
        public long IFarmacia { get; set; }  
    }
}
