/*
 * Reads and saves a pharmacy's suppliers through stored procedures. ObtenerProveedor calls a
 * procedure with the pharmacy id and maps three result columns onto Proveedor. IncluirProveedor
 * sends the whole list as one XML string built by ToXML, together with the pharmacy id, and
 * returns the procedure's scalar int. Both methods log database errors through _log and rethrow
 * them.
 */
using Helpers;
using Helpers.Data;
using RestObvaria.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RestObvaria.Data
{
    public class RepositorioProveedor : IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioProveedor()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }
        /// <summary>
        /// IdProveedor is filled from IPROVEEDOR, the pharmacy's own supplier number.
        /// </summary>
        public List<Proveedor> ObtenerProveedor(long IdFarmacia)
        {
            List<Proveedor> result = null;
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IdFarmacia)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"IdFarmacia", "IFARMACIA"},
                {"IdProveedor", "IPROVEEDOR"}, 
                {"Nombre", "VDESCRIPCION"}
                
            };

            try
            {
                result = _db.ExecuteReader<Proveedor>("USP_CLD_CONPROVEEDOR", propertyMap, param);
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
            finally
            {
                result = null;
            }
        }

        public int IncluirProveedor(List<Proveedor> proveedores, long IdFarmacia)
        {
            int results = -1;

            // The list is serialized before the try, so a null list throws without being logged.
            // An empty list still produces an XML root with no items and is sent.
            string XMLProveedor = ToXML(proveedores);
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLPROVEEDOR",XMLProveedor)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCPROVEEDOR", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        /// <summary>
        /// After this runs, _db and _log are null and any later call fails.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;
            _log = null;
        }

        private string ToXML(object oObject)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlSerializer xmlSerializer = new XmlSerializer(oObject.GetType());

            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream,oObject);
                // Rewinding is needed because Serialize leaves the stream at its end, and Load
                // reads from the current position.
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                
                return xmlDoc.InnerXml;
            }
            
        }

    }
}
