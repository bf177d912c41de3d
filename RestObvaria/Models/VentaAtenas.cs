/*
 * Five flat data classes for sales, pharmacies, products and chains, which use long CodFarmacia
 * and CodCadena values, plus an employee-to-ally link. Nothing here checks that a sale's codes
 * match an existing FarmaciaAtenas or Cadena.
 */
using System.Web;
namespace RestObvaria.Models
{
    /// <summary>
    /// IdFarmacia is long while IdEmpleado and IdAliado are int.
    /// </summary>
    public class EmpleadoComercial 
    {
        public long IdFarmacia { get; set; }
        public int IdEmpleado { get; set; }
        public string Referencia { get; set; }
        public int IdAliado { get; set; }
    };
    public class VentaAtenas
    {
        public long CodFarmacia { get; set; }
        public string CodInterno { get; set; }
        public string CodBarras { get; set; }
        public string DescProducto { get; set; }
        public int Cantidad { get; set; }
        /// <summary>
        /// Monto is decimal and Cantidad an int. Tipo is free text with no set of allowed values
        /// defined here.
        /// </summary>
        public decimal Monto { get; set; }
        public string Tipo { get; set; }
        public long CodCadena { get; set; }
    };
    public class FarmaciaAtenas
    {
        public long CodFarmacia { get; set; }
        public string NombreFarmacia { get; set; }
        public string Estado { get; set; }
        public string Municipio { get; set; }
        public string Ciudad { get; set; }
        public string Direccion { get; set; }
        public string Rif { get; set; }
    };
    public class ProductoAtenas
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string CodBarras { get; set; }
    };
    public class Cadena
    {
        public long CodCadena { get; set; }
        public string NombreCadena { get; set; }
    };
}
