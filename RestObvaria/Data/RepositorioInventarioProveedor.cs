/*
 * Saves and reads a pharmacy's supplier inventory. IncluirInventarioProveedor serializes the whole
 * list to XML with ToXML and sends it with the pharmacy id in one procedure call, returning the
 * procedure's scalar int. ObtenerInventarioProveedorPorFecha passes the pharmacy id and a date
 * string, then maps the result columns onto InventarioProveedor properties. Database errors are
 * logged and rethrown.
 */
using Helpers;
using Helpers.Data;
using RestObvaria.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RestObvaria.Data
{
    public class RepositorioInventarioProveedor : IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioInventarioProveedor()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        /// <summary>
        /// A null list makes ToXML throw before the try, so that error is not logged. The -1 is
        /// never returned after a database error because the catch rethrows.
        /// </summary>
        public int IncluirInventarioProveedor(List<InventarioProveedor> inventario, long IFarmacia)
        {
            int results = -1;

            string XMLInventario = ToXML(inventario);
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IFarmacia),
                _db.CreateParameter("@XMLINVENTARIOPROVEEDOR",XMLInventario)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCINVENTARIOPROVEEDOR", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        /// <summary>
        /// _fecha goes to the procedure as a string, and its format is not checked here.
        /// CodigoBarra is read from NVCODIGOBARRA and Descripcion from NVNOMBRE, not from the
        /// VCODBARRA and VDESPROD columns used for Inventario.
        /// </summary>
        public List<InventarioProveedor> ObtenerInventarioProveedorPorFecha(long IdFarmacia, string _fecha)
        {
            List<InventarioProveedor> result = null;
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@FECHA", _fecha)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"IProveedorCloud", "IPROVEEDORCLOUD"},
                {"IdFarmacia", "IFARMACIA"}, 
                {"Fecha", "DFECHA"},
                {"CodigoBarra", "NVCODIGOBARRA"}, 
                {"Descripcion", "NVNOMBRE"},
                {"Precio", "NPRECIO"},
                {"Existencia", "IEXISTENCIA"},
                {"FechaRegistro", "DFECHAREGISTRO"}
                
            };

            try
            {
                result = _db.ExecuteReader<InventarioProveedor>("USP_CLD_CONINVENTARIOPROVEEDOR", propertyMap, param);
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
                xmlSerializer.Serialize(xmlStream, oObject);
                // The stream is rewound after Serialize so Load reads the XML from its beginning.
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                return xmlDoc.InnerXml;
            }

        }



    }
}
