/*
 * Stores and reads pharmacy inventory through stored procedures. IncluirInventario turns a list of
 * Inventario items into one XML string with ToXML and sends it along with the pharmacy id. The two
 * readers pass their filters as parameters and map result columns onto Inventario properties
 * through property-to-column dictionaries. Every database call logs its error through _log and
 * rethrows it.
 */
using Helpers;
using Helpers.Data;
using RestObvaria.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RestObvaria.Data
{
    public class RepositorioInventario : IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioInventario()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        /// <summary>
        /// ToXML runs before the try, so a null list throws without being logged. The returned int
        /// is the procedure's scalar, and -1 is only the starting value.
        /// </summary>
        public int IncluirInventario(List<Inventario> inventario, long IFarmacia)
        {
            int results = -1;

            string XMLInventario = ToXML(inventario);
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IFarmacia),
                _db.CreateParameter("@XMLINVENTARIO",XMLInventario)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCINVENTARIO", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        /// <summary>
        /// FechaDesde is passed through as a string, with no parsing or format check here. This
        /// query fills stock limits, CantidadPA, three sales periods and their average.
        /// ObtenerInventarioPorFecha does not map any of those properties.
        /// </summary>
        public List<Inventario> ObtenerInventarioPorFarmacia(long IFarmacia, long ICadena, string FechaDesde)
        {
            List<Inventario> result = null;
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IFarmacia),
                _db.CreateParameter("@ICADENA", ICadena),
                _db.CreateParameter("@FECHADESDE", FechaDesde)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"IFarmacia", "IFARMACIA"}, 
                {"NombreFarmacia", "VDESCRIPCION"}, 
                {"IProductoCloud", "IPRODUCTOCLOUD"},
                {"CodigoBarra", "VCODBARRA"},
                {"Cantidad", "ICANTIDAD"},
                {"Costo", "NCOSTO"},
                {"Precio", "NPRECIO"},
                {"BDetallado", "BDETALLADO"},
                {"FechaActualizacion", "DFECHAREGISTRO"},
                {"Stockmin","ISTOCKMIN"},
                {"Stockmax","ISTOCKMAX"},
                {"CantidadPA","ICANTIDADPA"},
                {"Ventas1", "IVENTAS1"},
                {"Ventas2", "IVENTAS2"},
                {"Ventas3", "IVENTAS3"},
                {"PromedioVentas", "NPROMVENTAS"}
                
                
            };

            try
            {
                result = _db.ExecuteReader<Inventario>("USP_CLD_CONINVENTARIOCADENA", propertyMap, param);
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
        /// This method maps a different subset of Inventario than ObtenerInventarioPorFarmacia,
        /// including CodigoNena and Descripcion. Which properties carry data therefore depends on
        /// which method produced the list.
        /// </summary>
        public List<Inventario> ObtenerInventarioPorFecha(long IdFarmacia, string _fecha)
        {
            List<Inventario> result = null;
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@FECHA", _fecha)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"IdFarmacia", "IFARMACIA"}, 
                {"Fecha", "DFECHA"},
                {"CodigoBarra", "VCODBARRA"}, 
                {"CodigoNena", "VCODNENA"}, 
                {"Descripcion", "VDESPROD"},
                {"Precio", "NPRECIO"},
                {"Costo", "NCOSTO"},
                {"Cantidad", "ICANTIDAD"},
                {"FechaRegistro", "DFECHAREGISTRO"}
                
            };

            try
            {
                result = _db.ExecuteReader<Inventario>("USP_CLD_CONINVENTARIO", propertyMap, param);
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
        /// After this runs, _db and _log are null and any further call on the instance fails.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;
            _log = null;
        }

        private string ToXML(object oObject)
        {

            XmlDocument xmlDoc = new XmlDocument();
            using (var sw = new Utf8StringWriter())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(oObject.GetType());
                var xml = sw.ToString();
                using (MemoryStream xmlStream = new MemoryStream())
                {
                    xmlSerializer.Serialize(xmlStream, oObject);
                    // Serialize leaves the stream at its end, so it is rewound to let Load parse
                    // the XML from the start.
                    xmlStream.Position = 0;
                    xmlDoc.Load(xmlStream);
                    return xmlDoc.InnerXml;
                }
            }
        }

        /// <summary>
        /// Reports UTF-8 as its Encoding instead of StringWriter's default UTF-16. That is the
        /// encoding a writer or serializer writing into it would declare.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

    }
}
