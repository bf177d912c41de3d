/*
 * Holds one detailed purchase line. RepositorioCompra serializes lists of it to XML for inserts
 * and has ExecuteReader fill it from query rows.
 */
using System.Web;

namespace RestObvaria.Models
{
    public class CompraDetallada
    {
        /// <summary>
        /// Fecha is a string, so no date format is enforced here.
        /// </summary>
        public string Fecha { get; set; }
        public string CodigoBarra { get; set; }
        public string CodigoNena { get; set; }
        public string Descripcion { get; set; }
        public decimal Precio { get; set; }
        public decimal Costo { get; set; }
        public int Cantidad { get; set; }
        public int IdProveedor { get; set; }
        public string Factura { get; set; }
        public string Fabricante { get; set; }
        public string Tipo { get; set; }
        public string PrincipioActivo { get; set; }
        public string Presentacion { get; set; }
        public string RifFabricante { get; set; }
        public string RifProveedor { get; set; }
        public string NombreProveedor { get; set; }
        public string CodigoInterno { get; set; }
    }
}
