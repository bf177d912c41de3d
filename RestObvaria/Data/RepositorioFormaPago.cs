/*
 * Sends a pharmacy's payment methods to the database in a single call. IncluirFormaPago turns the
 * whole list into one XML string with ToXML and passes it, with the pharmacy id, to a stored
 * procedure. It returns that procedure's scalar int, and any database error is logged through _log
 * and rethrown.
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
    public class RepositorioFormaPago:IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioFormaPago()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        public int IncluirFormaPago(List<FormaPago> formaPago, long IdFarmacia)
        {
            int results = -1;

            // The list is serialized before the try block, so a null list throws here and that
            // error is not logged.
            string XMLFormaPago= ToXML(formaPago);

            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLFORMAPAGO",XMLFormaPago)
            };

            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_INCFORMAPAGO", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        

        /// <summary>
        /// This is an explicit interface implementation, so it can only be reached through
        /// IDisposable or a using block. After it runs, _db and _log are null and any later call on
        /// the instance fails.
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
                // Serialize leaves the stream positioned at its end, so the stream is rewound
                // first; otherwise Load would find nothing to read.
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                return xmlDoc.InnerXml;
            }
        }
    }
}
