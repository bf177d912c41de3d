/*
 * One detailed sale line. Fecha is a string and Precio and Costo are decimal, while FacturaCliente
 * and CodigoCliente are int, unlike the string Factura on CompraDetallada.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class VentaDetallada
    {
        public string Fecha { get; set; }
        public string CodigoBarra { get; set; }
        public string CodigoNena { get; set; }
        public string Descripcion { get; set; }
        public decimal Precio { get; set; }
        public decimal Costo { get; set; }
        public int Cantidad { get; set; }
        public int FacturaCliente { get; set; }
        public int CodigoCliente { get; set; }
        public string Fabricante { get; set; }
        public string Tipo { get; set; }
        public string PrincipioActivo { get; set; }
        public string Presentacion { get; set; }
        /// <summary>
        /// TipoDocumento is free text, and no allowed values are defined here.
        /// </summary>
        public string TipoDocumento { get; set; }
        public string RifFabricante { get; set; }
        public string CodigoInterno { get; set; }
    }
}
