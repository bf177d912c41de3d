/*
 * Sends sales data for a pharmacy to the database and reads detailed sales back. The five Incluir
 * methods share one pattern: ToXML serializes the list, and the XML is passed with the pharmacy id
 * to a stored procedure whose scalar int is returned as is. The two Obtener methods query detailed
 * sales by a date string or a month number and map the columns onto VentaDetallada. Errors from
 * the database calls are logged and rethrown.
 */
using RestObvaria.Models;
using Helpers;
using Helpers.Data;
using System;
using System.Data.Common;
using System.Collections.Generic;

namespace RestObvaria.Data
{
    public class RepositorioVenta : IDisposable
    {
        private DataBaseFactory _db;
        private Logger _log;

        public RepositorioVenta()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        public int IncluirVentaResumen(List<VentaResumen> ventaRes, long IdFarmacia)
        {
            // The -1 never reaches the caller: the call either assigns a result or throws.
            int returnValue = -1;

            // Serialization runs outside the try, so its failures, including a null list,
            // propagate without being logged.
            string Xml = ToXML(ventaRes);

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLVENTARESUMEN", Xml)
            };

            try
            {
                returnValue = _db.ExecuteScalarReader<int>("USP_CLD_INCVENTARESUMEN",param,30);

                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        public int IncluirVentaResumenProducto(List<VentaResumenProducto> ventaResProd, long IdFarmacia)
        {
            int returnValue = -1;

            // Product summaries go in the @XMLVENTARESUMENPROD parameter. Each Incluir method
            // sends the parameter name its own procedure expects.
            string Xml = ToXML(ventaResProd);

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLVENTARESUMENPROD", Xml)
            };

            try
            {
                returnValue = _db.ExecuteScalarReader<int>("USP_CLD_INCVENTARESUMENPRODUCTO", param, 30);

                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        public int IncluirVentaResumenOrigen(List<VentaResumenOrigen> ventaResOrigen, long IdFarmacia)
        {
            int returnValue = -1;

            string Xml = ToXML(ventaResOrigen);

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLVENTARESUMENORIGEN", Xml)
            };

            try
            {
                returnValue = _db.ExecuteScalarReader<int>("USP_CLD_INCVENTARESUMENORIGEN", param, 30);

                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        public int IncluirVentaResumenPago(List<VentaResumenPago> ventaResPago, long IdFarmacia)
        {
            int returnValue = -1;

            // Payment summaries follow the same path: the list is serialized outside the try, so
            // an unlogged exception comes from here and a logged one comes from the procedure
            // call.
            string Xml = ToXML(ventaResPago);

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLVENTARESUMENPAGO", Xml)
            };

            try
            {
                returnValue = _db.ExecuteScalarReader<int>("USP_CLD_INCVENTARESUMENPAGO", param, 30);

                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        public int IncluirVentaDetallada(List<VentaDetallada> ventaDet, long IdFarmacia)
        {
            int returnValue = -1;

            // Detailed sales use their own parameter, @XMLVENTADET, which differs from the summary
            // methods.
            string Xml = ToXML(ventaDet);

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLVENTADET", Xml)
            };

            try
            {
                returnValue = _db.ExecuteScalarReader<int>("USP_CLD_INCVENTADET", param, 30);

                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        /// <summary>
        /// The date string is passed through unchecked. No eight-digit check like
        /// RepositorioFarmacia.FechaValida runs here.
        /// </summary>
        public List<VentaDetallada> ObtenerVentaDetalladaPorFecha(long IdFarmacia, string _fecha)
        {
            List<VentaDetallada> returnValue = null;

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@FECHA", _fecha)
            };

            // Same mapping as in ObtenerVentaDetalladaPorMes, so both must change together if
            // VentaDetallada changes.
            Dictionary<string, string> columnsMapping = new Dictionary<string, string>
            {
                { "IdFarmacia", "IFARMACIA" },
                { "Fecha", "DFECHA" },
                { "CodigoBarra", "VCODBARRA" },
                { "CodigoNena", "VCODNENA" },
                { "Descripcion", "VDESPROD"},
                { "Precio", "NPRECIO"},
                { "Costo", "NCOSTO"},
                { "Cantidad", "ICANTIDAD"},
                { "FechaRegistro", "DFECHAREGISTRO" }
            };

            try
            {
                returnValue = _db.ExecuteReader<VentaDetallada>("USP_CLD_CONVENTADET", columnsMapping, param, 30);
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
            finally
            {
                returnValue = null;
            }

        }

        /// <summary>
        /// Returns the detailed sales for the given month number. The int is passed as is, with no
        /// 1–12 range check here.
        /// </summary>
        public List<VentaDetallada> ObtenerVentaDetalladaPorMes(long IdFarmacia, int _mes)
        {
            List<VentaDetallada> returnValue = null;

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@MES", _mes)
            };

            Dictionary<string, string> columnsMapping = new Dictionary<string, string>
            {
                { "IdFarmacia", "IFARMACIA" },
                { "Fecha", "DFECHA" },
                { "CodigoBarra", "VCODBARRA" },
                { "CodigoNena", "VCODNENA" },
                { "Descripcion", "VDESPROD"},
                { "Precio", "NPRECIO"},
                { "Costo", "NCOSTO"},
                { "Cantidad", "ICANTIDAD"},
                { "FechaRegistro", "DFECHAREGISTRO" }
            };

            try
            {
                returnValue = _db.ExecuteReader<VentaDetallada>("USP_CLD_CONVENTADET_MES", columnsMapping, param, 30);
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
            finally
            {
                // Clearing the local in finally leaves the list already returned to the caller
                // intact.
                returnValue = null;
            }

        }
        /// <summary>
        /// Only clears the references, so the instance can't be used afterwards.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;
            _log = null;
        }
        /// <summary>
        /// Serializes by runtime type, so a List&lt;VentaResumen&gt; produces that list's XML
        /// shape. The stream is rewound before XmlDocument loads it, and InnerXml returns the
        /// markup as a string.
        /// </summary>
        private string ToXML(Object oObject)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(oObject.GetType());
            using (System.IO.MemoryStream xmlStream = new System.IO.MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, oObject);
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                return xmlDoc.InnerXml;
            }
        }
       
    }
}
