/*
 * Supplier entry carrying a pharmacy id, an Int32 supplier id, a name and a Rif.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class Proveedor
    {
        public Int64 IdFarmacia { get; set; }
        public Int32 IdProveedor { get; set; }
        public string Nombre { get; set; }
        public string Rif { get; set; }
    };
}
