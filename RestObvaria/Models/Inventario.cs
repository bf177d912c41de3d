/*
 * One inventory row per product and pharmacy. Fecha and UltFechaCompra are strings while
 * FechaActualizacion is a DateTime, so only the latter is parsed as a date by a serializer.
 * Cantidad is Int64, but the stock limits and the three Ventas counters are Int32. PromedioVentas
 * is a decimal that is set on its own, since nothing here computes it from those counters.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class Inventario
    {
        public string Fecha { get; set; }
        public string CodigoBarra { get; set; }
        public string CodigoNena { get; set; }
        public string Descripcion { get; set; }
        public decimal Precio { get; set; }
        public decimal Costo { get; set; }
        public Int64 Cantidad { get; set; }
        public string Fabricante { get; set; }
        public string Tipo { get; set; }
        public string PrincipioActivo { get; set; }
        public string Presentacion { get; set; }
        public Int64 IProductoCloud { get; set; }
        public bool BDetallado { get; set; }
        public Int32 Stockmin { get; set; }
        public Int32 Stockmax { get; set; }
        public Int32 CantidadPA { get; set; }
        public Int32 Ventas1 { get; set; }
        public Int32 Ventas2 { get; set; }
        public Int32 Ventas3 { get; set; }
        public decimal PromedioVentas { get; set; }
        public Int64 IFarmacia { get; set; }
        public string NombreFarmacia { get; set; }
        public DateTime FechaActualizacion { get; set; }
        public string UltFechaCompra { get; set; }
        public string CodigoInterno { get; set; }
    }
}
