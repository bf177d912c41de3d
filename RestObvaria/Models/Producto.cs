/*
 * Plain data holder pairing a barcode with an IProductoCloud identifier and a BDetallado flag.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class Producto
    {
        public string CodigoBarra { get; set; }
        public Int64 IProductoCloud { get; set; }
        public bool BDetallado { get; set; }
    }
}
