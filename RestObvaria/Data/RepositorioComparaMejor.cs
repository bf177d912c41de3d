/*
 * Sends a pharmacy's list of TransferenciaCloud records to the database in one call. The list is
 * serialized to an XML string and passed with the pharmacy id to a stored procedure, and the
 * procedure's scalar int is returned. The DataBaseFactory and Logger are created in the
 * constructor and shared by every call. Explicit IDisposable.Dispose only drops both references,
 * so the instance cannot be used afterwards.
 */
using Helpers;
using Helpers.Data;
using RestObvaria.Models;
using RestObvaria.Models.Updater;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RestObvaria.Data
{
    public class RepositorioComparaMejor : IDisposable
    {
        private DataBaseFactory _db;
        private Logger _log;

        #region Diccionario

        /// <summary>
        /// Pairs six of TransferenciaCloud's eight property names (all but FechaRegistro and
        /// IFarmaciaDestino) with upper-case names. It has the same shape as the esquema
        /// dictionaries RepositorioCompra hands to ExecuteReader.
        /// </summary>
        private Dictionary<string, string> esquema_transferencias = new Dictionary<string, string>
        {
                {"ITransferencia","ITRANSFERENCIA"},
                {"Tabla","VTABLA"},
                {"xmlDatos","XDATOS"},
                {"Tipo","VTIPO"},
                {"Procesado","BPROCESADO"},
                {"IFarmaciaOrigen","IFARMACIAORIGEN"}
            };
        #endregion

        #region Constructor
        public RepositorioComparaMejor()
        {
            this._db = new DataBaseFactory();
            this._log = new Logger();
        }
        #endregion
        public int IncluirTransferencias_ComparaMejor(List<TransferenciaCloud> _ListaTransferencias, Int64 IdFarmacia)
        {
            int result = 0;
            // Serialization runs before the try, so its errors reach the caller without being
            // logged; a null list, for example, throws from GetType. An empty list still yields an
            // empty ArrayOfTransferenciaCloud root element.
            string XMLtransferencias = this.ToXML(_ListaTransferencias);
            DbParameter[] parameters = new DbParameter[] {
                            _db.CreateParameter("@IFARMACIA", IdFarmacia),
                            _db.CreateParameter("@XMLTRANSFERENCIACLOUD", XMLtransferencias)
                        };

            try
            {
                result = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_COMPARAMEJOR", parameters);
            }
            catch (Exception ex)
            {
                this._log.AuditarError(ex);
                // The bare throw rethrows the original exception, with its stack trace, after it
                // has been passed to AuditarError.
                throw;
            }

            return result;
        }
        #region Private Methods
        /// <summary>
        /// Serializes by the object's runtime type into a MemoryStream, loads those bytes into an
        /// XmlDocument and returns its InnerXml as the string.
        /// </summary>
        private string ToXML(Object oObject)
        {
            XmlDocument xmlDoc = new XmlDocument();
            string strXmlText;
            StringWriter strWriter = new Utf8StringWriter();

            try
            {
                var xmlSerializer = new XmlSerializer(oObject.GetType());
                strXmlText = strWriter.ToString();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    xmlSerializer.Serialize(memoryStream, oObject);
                    // Serialize leaves the stream at its end, so it must be rewound; otherwise
                    // Load would find no content and fail.
                    memoryStream.Position = 0;
                    xmlDoc.Load(memoryStream);
                    return xmlDoc.InnerXml;
                }
            }
            finally
            {
                if (strWriter != null)
                    strWriter.Dispose();
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Only clears the fields, so a later IncluirTransferencias_ComparaMejor call throws
        /// NullReferenceException at _db.CreateParameter.
        /// </summary>
        void IDisposable.Dispose()
        {
            this._db = null;
            this._log = null;
        }
        #endregion

        #region Nested Type
        /// <summary>
        /// Reports UTF-8 instead of StringWriter's default UTF-16, so an XmlWriter or XmlSerializer
        /// writing through it declares utf-8 in the XML header.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
        #endregion
    }
}
