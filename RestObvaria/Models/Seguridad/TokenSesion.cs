/*
 * Pairs a pharmacy id with a Key string; both are plain settable properties.
 */
using System;
using System.Web;

namespace RestObvaria.Models.Seguridad
{
    public class TokenSesion
    {
        public Int64 IdFarmacia { get; set; }
        public string Key { get; set; }
    }
}
