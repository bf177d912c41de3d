/*
 * Stores and reads a pharmacy's purchase data through stored procedures. The two Incluir methods
 * serialize a list of CompraResumen or CompraDetallada to an XML string and send it with the
 * pharmacy id, returning the procedure's scalar int. The two Obtener methods send the pharmacy id
 * with a date string or a month number, and ExecuteReader builds the CompraDetallada objects using
 * a property-to-column dictionary. Every database call passes any exception to AuditarError and
 * rethrows it. Each instance creates its own DataBaseFactory and Logger, and Dispose only nulls
 * them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RestObvaria.Models;
using System.Data.Common;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Helpers.Data;
using Helpers;


namespace RestObvaria.Data
{
    public class RepositorioCompra : IDisposable
    {
        private DataBaseFactory _db;
        private Logger _log;

        #region Constructor
        public RepositorioCompra()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }
        #endregion

        #region Compra Resumen
        public int IncluirCompraResumen(List<CompraResumen> compraRes, Int64 IdFarmacia)
        {
            int result = -1;
            // ToXML runs outside the try, so a null list (GetType on null) or a serialization
            // error reaches the caller without being logged.
            string xmlCompraResumen = this.ToXML(compraRes);
            DbParameter[] parameters = new DbParameter[] {
                            _db.CreateParameter("@IFARMACIA", IdFarmacia),
                            _db.CreateParameter("@XMLCOMPRARESUMEN", xmlCompraResumen)
                        };

            try
            {
                result = _db.ExecuteScalarReader<int>("USP_CLD_INCCOMPRARESUMEN", parameters);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return result;
        }
        #endregion
        #region Compra Detallada
        public int IncluirCompraDetallada(List<CompraDetallada> compraDet, Int64 IdFarmacia)
        {
            int result = -1;
            // Same flow as IncluirCompraResumen, but it sends the XML as @XMLCOMPRADET to
            // USP_CLD_INCCOMPRADET.
            string xmlCompraDet = this.ToXML(compraDet);
            DbParameter[] parameters = new DbParameter[] {
                            _db.CreateParameter("@IFARMACIA", IdFarmacia),
                            _db.CreateParameter("@XMLCOMPRADET", xmlCompraDet)
                        };

            try
            {
                result = _db.ExecuteScalarReader<int>("USP_CLD_INCCOMPRADET", parameters);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// _fecha is passed through as a string with no parsing here, so its format must be one the
        /// procedure accepts.
        /// </summary>
        public List<CompraDetallada> ObtenerCompraDetalladaPorFecha(Int64 IdFarmacia, string _fecha)
        {
            List<CompraDetallada> lista = null;

            DbParameter[] parameters = new DbParameter[] {
                            _db.CreateParameter("@IFARMACIA", IdFarmacia),
                            _db.CreateParameter("@FECHA", _fecha)
                        };

            // Pairs CompraDetallada property names with upper-case column names for ExecuteReader.
            // ObtenerCompraDetalladaPorMes builds an identical dictionary, so a column change must
            // be made in both.
            var esquema = new Dictionary<string, string>
            {
                {"IdFarmacia","IFARMACIA"},
                {"Fecha","DFECHA"},
                {"CodigoBarra","VCODBARRA"},
                {"CodigoNena","VCODNENA"},
                {"Descripcion","VDESPROD"},
                {"Precio","NPRECIO"},
                {"Costo","NCOSTO"},
                {"Cantidad","ICANTIDAD"},
                {"IdProveedor","IPROVEEDOR"},
                {"FechaRegistro","DFECHAREGISTRO"}
            };
            try
            {
                lista = _db.ExecuteReader<CompraDetallada>("USP_CLD_CONCOMPRADET", esquema, parameters);
                return lista;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// No range check is made on _mes, so values such as 0 or 13 reach USP_CLD_CONCOMPRADET_MES
        /// unchanged.
        /// </summary>
        public List<CompraDetallada> ObtenerCompraDetalladaPorMes(Int64 IdFarmacia, int _mes)
        {
            List<CompraDetallada> lista = null;

            DbParameter[] parameters = new DbParameter[] {
                            _db.CreateParameter("@IFARMACIA", IdFarmacia),
                            _db.CreateParameter("@MES", _mes)
                        };

            var esquema = new Dictionary<string, string>
            {
                {"IdFarmacia","IFARMACIA"},
                {"Fecha","DFECHA"},
                {"CodigoBarra","VCODBARRA"},
                {"CodigoNena","VCODNENA"},
                {"Descripcion","VDESPROD"},
                {"Precio","NPRECIO"},
                {"Costo","NCOSTO"},
                {"Cantidad","ICANTIDAD"},
                {"IdProveedor","IPROVEEDOR"},
                {"FechaRegistro","DFECHAREGISTRO"}
            };
            try
            {
                lista = _db.ExecuteReader<CompraDetallada>("USP_CLD_CONCOMPRADET_MES", esquema, parameters);
                return lista;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// XmlSerializer writes to a MemoryStream, the stream is rewound so XmlDocument.Load reads
        /// from the start, and InnerXml is returned.
        /// </summary>
        private string ToXML(Object oObject)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlSerializer xmlSerializer = new XmlSerializer(oObject.GetType());
            using (MemoryStream memoryStream = new MemoryStream())
            {
                xmlSerializer.Serialize(memoryStream, oObject);
                memoryStream.Position = 0;
                xmlDoc.Load(memoryStream);
                return xmlDoc.InnerXml;
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Nulls both fields only, so a public method called afterwards throws
        /// NullReferenceException at its first _db.CreateParameter.
        /// </summary>
        void IDisposable.Dispose()
        {
            this._db = null;
            this._log = null;
        }
        #endregion
    }
}
