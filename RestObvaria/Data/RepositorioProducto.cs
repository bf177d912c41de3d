/*
 * Sends a chain's product list to the database and asks which of those products are registered.
 * Both public methods serialize the whole list to one XML string with ToXML. IncluirProductos
 * returns the insert procedure's scalar int. ConsultarProductosRegistrados maps the returned
 * barcode, cloud id and detail flag onto Producto objects. Errors are logged through _log and
 * rethrown.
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
    public class RepositorioProducto : IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioProducto()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        /// <summary>
        /// Incluir Producto registrados en Inventario
        /// </summary>
        /// <param name="_listProductos"></param>
        /// <param name="ICadena"></param>
        /// <returns></returns>
        public int IncluirProductos(List<Producto> _listProductos, long ICadena)
        {
            // -1 is only the starting value, because an error rethrows instead of returning it. A
            // null list fails inside ToXML before the try and is not logged.
            int results = -1;
            string XMLProductos = ToXML(_listProductos);
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@ICADENA", ICadena),
                _db.CreateParameter("@XMLPRODUCTOS",XMLProductos)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCPRODUCTOS", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        /// <summary>
        /// Consultar Productos registrados
        /// </summary>
        /// <param name="_listProductos"></param>
        /// <param name="ICadena"></param>
        /// <returns></returns>
        public List<Producto> ConsultarProductosRegistrados(List<Producto> _listProductos, long ICadena)
        {
            List<Producto> result;
            // The list is sent in the same XML shape as in IncluirProductos. The map below fills
            // only CodigoBarra, IProductoCloud and BDetallado on the returned items.
            string XMLProductos = ToXML(_listProductos);

            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@XMLPRODUCTOS", XMLProductos),
                _db.CreateParameter("@ICADENA", ICadena)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"CodigoBarra", "VCODBARRA"},
                {"IProductoCloud", "IPRODUCTOCLOUD"},
                {"BDetallado", "BDETALLADO"}                
            };

            try
            {
                result = _db.ExecuteReader<Producto>("USP_CONPRODNUEVOS", propertyMap, param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return result;
        }


        /// <summary>
        /// After this runs, _db and _log are null and further calls on the instance fail.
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
                    // Serialize leaves the stream at its end, so it is rewound before Load.
                    xmlStream.Position = 0;
                    xmlDoc.Load(xmlStream);
                    return xmlDoc.InnerXml;
                }
            }
        }

        /// <summary>
        /// Reports UTF-8 as its Encoding rather than StringWriter's default UTF-16, so XML written
        /// through it would declare utf-8.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

    }
}
