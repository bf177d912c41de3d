/*
 * Handles suppliers in two record types: ProveedorCadena, keyed by chain and pharmacy, and
 * ProveedorCloud, keyed only by ICadena. Three methods serialize the list they are given into one
 * XML string with ToXML and send it to a stored procedure. The two include methods return that
 * procedure's scalar int, while ConsultarProveedoresRegistrados maps the rows it returns.
 * ObtenerProveedoresPorFarmacia reads records filtered by pharmacy and chain ids. Every database
 * error is logged through _log and rethrown.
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
    public class RepositorioProveedorCadena : IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioProveedorCadena()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        /// <summary>
        /// Takes both the chain id and the pharmacy id, unlike IncluirProveedorCloud, which takes
        /// only the chain id. All three values go to a single procedure call.
        /// </summary>
        public int IncluirProveedorCadena(List<ProveedorCadena> _listProveedorCadena, long ICadena, long IFarmacia)
        {
            int results = -1;

            string XMLProveedores = ToXML(_listProveedorCadena);
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@ICADENA", ICadena),
                _db.CreateParameter("@IFARMACIA", IFarmacia),
                _db.CreateParameter("@XMLPROVEEDOR",XMLProveedores)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCPROVEEDORCADENA", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        /// <summary>
        /// Incluir Proveedor Cloud
        /// </summary>
        /// <param name="_listProveedorCloud"></param>
        /// <param name="ICadena"></param>
        /// <returns></returns>
        public int IncluirProveedorCloud(List<ProveedorCloud> _listProveedorCloud, long ICadena)
        {
            int results = -1;
            // A null list throws inside ToXML before the try and is not logged. -1 is never
            // returned after an error, because the catch rethrows.
            string XMLProveedores = ToXML(_listProveedorCloud);
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@ICADENA", ICadena),
                _db.CreateParameter("@XMLPROVEEDOR",XMLProveedores)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCPROVEEDORCLOUD", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        /// <summary>
        /// Consultar Prveedores registrados
        /// </summary>
        /// <param name="_listProveedores"></param>
        /// <param name="ICadena"></param>
        /// <returns></returns>
        public List<ProveedorCloud> ConsultarProveedoresRegistrados(List<ProveedorCloud> _listProveedores, long ICadena)
        {
           
            // The submitted list and the result share the type ProveedorCloud, but the map fills
            // only IProveedorCloud, Nombre and Rif on the returned items.
            List<ProveedorCloud> result;
            string XMLProveedores = ToXML(_listProveedores);

            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@XMLPROVEEDOR", XMLProveedores),
                _db.CreateParameter("@ICADENA", ICadena)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"IProveedorCloud", "IPROVEEDORCLOUD"},
                {"Nombre", "VDESCRIPCION"}, 
                {"Rif", "VRIF"}
                
            };

            try
            {
                result = _db.ExecuteReader<ProveedorCloud>("USP_CONPROVEEDORESNUEVOS", propertyMap, param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return result;
        }


        /// <summary>
        /// The mapped columns include web and FTP logins and passwords, so each returned item
        /// carries those credentials exactly as the procedure returns them.
        /// </summary>
        public List<ProveedorCadena> ObtenerProveedoresPorFarmacia(long IFarmacia, long ICadena )
        {
            List<ProveedorCadena> result = null;
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IFarmacia),
                _db.CreateParameter("@ICADENA", ICadena)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"IProveedorCloud", "IPROVEEDORCLOUD"},
                {"IFarmacia", "IFARMACIA"},
                {"NombreFarmacia", "NOMBREFARMACIA"}, 
                {"Nombre", "VDESCRIPCION"},
                {"Rif", "VRIF"},
                {"LoginWeb", "VLOGIN"},
                {"PasswordWeb", "VPASSWORD"},
                {"UrlWeb", "VURL"},
                {"ConexionCliente", "VCONEXIONCLI"},
                {"ConexionProveedor", "VCONEXIONPROV"},
                {"Comportamiento", "VCOMPORTAMIENTO"},
                {"UrlServidorFtp", "VURLSERVIDORFTP"},
                {"LoginFtp", "VLOGINFTP"},
                {"PasswordFtp", "VPASSWORDFTP"},
                {"DestinoFTP", "VDIRDESTINOFTP"},
                {"ArchivoFtp", "VNOMBREARCHIVOFTP"},
                {"CodClienteFtp", "VCODCLIENTEFTP"},
                {"SucursalFtp", "VSUCURSALFTP"},
                {"FechaRegistro", "DFECHAREGISTRO"}
                
            };

            try
            {
                result = _db.ExecuteReader<ProveedorCadena>("USP_CLD_CONPROVEEDORCADENA", propertyMap, param);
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
            XmlSerializer xmlSerializer = new XmlSerializer(oObject.GetType());

            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, oObject);
                // Serialize leaves the stream at its end, so it is rewound to let Load read from
                // the start.
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                return xmlDoc.InnerXml;
            }

        }



    }
}
