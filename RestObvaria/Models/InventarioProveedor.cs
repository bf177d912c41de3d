/*
 * Data holder for one inventory row: a product's barcode, description, price and stock count tied
 * to an IdFarmacia.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class InventarioProveedor
    {
        public long IProveedorCloud { get; set; }
        public Int64 IdFarmacia { get; set; }
        /// <summary>
        /// Fecha stays plain text while FechaRegistro is a DateTime; nothing here converts between
        /// them.
        /// </summary>
        public string Fecha { get; set; }
        public string CodigoBarra { get; set; }
        public string Descripcion { get; set; }
        public decimal Precio { get; set; }
        public Int64 Existencia { get; set; }
        public DateTime FechaRegistro { get; set; }
    }
}
