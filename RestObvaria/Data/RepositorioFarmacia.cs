/*
 * Data access for pharmacy records. Each public method builds DbParameter values, calls a stored
 * procedure through DataBaseFactory, and maps the result onto Farmacia, Fechas or a scalar. Errors
 * are logged through Logger; most methods then rethrow, while ObtenerIdFarmacia returns 0 and
 * ObtenerUltimasFechasTransferencia returns null instead. ObtenerIdFarmacia and VerificarKey
 * together check a caller key: the first resolves an id from the key, the second confirms the id
 * and key pair.
 */
using Helpers;
using Helpers.Data;
using RestObvaria.Models;
using System;
using System.Data.Common;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RestObvaria.Data
{
    public class RepositorioFarmacia : IDisposable
    {
        private DataBaseFactory _db;
        private Logger _log;

        public RepositorioFarmacia()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }
        /// <summary>
        /// True only for exactly eight ASCII digits, e.g. "12345678". Seven digits, letters or
        /// separators fail.
        /// </summary>
        private bool FechaValida(string fecha)
        {
            Regex regex = new Regex(@"^[0-9]{8}$");
            return regex.IsMatch(fecha);
        }
        /// <summary>
        /// Returns 0 rather than throwing on any failure. When the procedure yields no row,
        /// FirstOrDefault gives null and reading IdFarmacia from it throws. The catch logs that and
        /// returns 0, so callers can't tell "no match" from a database error.
        /// </summary>
        public long ObtenerIdFarmacia(string Key)
        {
            long returnValue = 0;
            try
            {
                Farmacia temp = new Farmacia();
                DbParameter[] param = 
                { 
                    _db.CreateParameter("@VKEY", Key) 
                };

                // Pairs each Farmacia member with the column it is read from; only the id is
                // mapped here.
                Dictionary<string, string> columnsMapping = new Dictionary<string, string>
                {
                    { "IdFarmacia", "IFARMACIA" }
                };

                temp = _db.ExecuteReader<Farmacia>("USP_CLD_CONFARMACIA", columnsMapping, param, 30).FirstOrDefault();
                returnValue = temp.IdFarmacia;
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return returnValue;
            }

        }

        /// <summary>
        /// The procedure takes no parameters. Errors are logged and rethrown.
        /// </summary>
        public decimal ConsultarTasa()
        {
            decimal returnValue = new decimal();

            try
            {
                returnValue = _db.ExecuteScalarReader<decimal>("USP_CLD_CONTASA", null, 30);
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

        }

        /// <summary>
        /// Returns the first matching row, or null when none matches. Database errors are logged
        /// and rethrown.
        /// </summary>
        public Farmacia ObtenerFarmacia(long IdFarmacia)
        {
            Farmacia returnValue = null;
            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia)
            };

            Dictionary<string, string> columnsMapping = new Dictionary<string, string>
            {
                { "IdFarmacia", "IFARMACIA" },
                { "Descripcion", "VDESCRIPCION" },
                { "Rif", "VRIF" },
                { "Direccion", "VDIRECCION" },
                { "Correo", "VCORREO" },
                { "Telefono", "VTELEFONO" },
                { "FechaRegistro", "DFECHAREGISTRO" },
                { "ICadena", "ICADENA" }
            };

            try
            {
                returnValue = _db.ExecuteReader<Farmacia>("USP_CLD_CONDETALLEFARMACIA", columnsMapping, param, 30).FirstOrDefault();
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
            finally
            {
                // Clearing the local in finally doesn't affect the caller, because the return
                // value has already been evaluated.
                returnValue = null;
            }

        }

        /// <summary>
        /// Returns every pharmacy of the given chain, with chain, corporation, location and
        /// subscriber columns. Unlike ObtenerFarmacia, this mapping includes VCODNENA.
        /// </summary>
        public List<Farmacia> ObtenerFarmaciasPorCadena(long ICadena)
        {
            List<Farmacia> returnValue = null;

            DbParameter[] param = 
            { 
                _db.CreateParameter("@ICADENA", ICadena)
            };

            Dictionary<string, string> columnsMapping = new Dictionary<string, string>
            {
                { "IdFarmacia", "IFARMACIA" },
                { "Descripcion", "VDESCRIPCION" },
                { "Rif", "VRIF" },
                { "CodigoNena", "VCODNENA"},
                { "Direccion", "VDIRECCION" },
                { "Correo", "VCORREO" },
                { "Telefono", "VTELEFONO" },
                { "FechaRegistro", "DFECHAREGISTRO" },
                { "ICadena", "ICADENA" },
                { "DescripcionCadena", "VDESCRIPCIONCADENA" },
                { "ICorporacion", "ICORPORACION" },
                { "DescripcionCorporacion", "VDESCRIPCIONCORPORACION" },
                { "VEstado", "VESTADO" },
                { "VCiudad", "VCIUDAD" },
                { "_bfarmaciasuscriptor", "BFARMACIASUSCRIPTOR" }
            };

            try
            {
                returnValue = _db.ExecuteReader<Farmacia>("USP_CLD_CONFARMACIASCADENA", columnsMapping, param, 30);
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
        /// Gives the most recent date for each transfer type as one Fechas row. It returns null
        /// both when no row exists and when the query fails, because errors are logged and
        /// swallowed.
        /// </summary>
        public Fechas ObtenerUltimasFechasTransferencia(long IdFarmacia)
        {
            try
            {
                Fechas returnValue = new Fechas();
                DbParameter[] param = 
                { 
                    _db.CreateParameter("@IFARMACIA", IdFarmacia)
                };

                Dictionary<string, string> columnsMapping = new Dictionary<string, string>
                {
                    { "UltFechaCompraResumen", "ULTSINCOMPRARESUMEN" },
                    { "UltFechaCompraDet", "ULTSINCOMPRADET" },
                    { "UltFechaVentaResumen", "ULTSINVENTARESUMEN" },
                    { "UltFechaVentaDet", "ULTSINVENTADET" },
                    { "UltFechaInventario", "ULTSININVENTARIO" },
                    { "UltFechaInventarioProveedor", "ULTSININVENTARIOPROVEEDOR" },
                    { "UltFechaVentaResumenProd", "ULTSINVENTARESUMENPROD" },
                    { "UltFechaVentaResumenPago", "ULTSINVENTARESUMENPAGO" },
                    { "UltFechaVentaResumenOrigen", "ULTSINVENTARESUMENORIGEN" },
                    { "UltFechaFormaPago", "ULTSINFORMAPAGO" }
                };
                returnValue = _db.ExecuteReader<Fechas>("USP_CLD_CONULTFECHAS", columnsMapping, param, 30).FirstOrDefault();
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the subscriber flag for the pharmacy and returns the procedure's scalar int
        /// unchanged; the method doesn't interpret it.
        /// </summary>
        public int ActualizarDatosFarmacia(long IdFarmacia, bool _bfarmaciasuscriptor)
        {
            int returnValue;

            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia) ,
                _db.CreateParameter("@BFARMACIASUSCRIPTOR", _bfarmaciasuscriptor) 
            };

            try
            {
                returnValue = _db.ExecuteScalarReader<int>("USP_CLD_ACTFARMACIA", param, 30);
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// True when the procedure returns at least one row for the id and key pair, and false for
        /// none. Errors are logged and rethrown, so a failed check throws rather than returning
        /// false.
        /// </summary>
        public bool VerificarKey(long IdFarmacia, string Key)
        {
            bool returnValue = false;
            Farmacia temp = null;
            DbParameter[] param = 
            { 
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@KEY", Key) 
            };

            Dictionary<string, string> columnsMapping = new Dictionary<string, string>
            {
                { "IdFarmacia", "IFARMACIA" },
                { "Key", "VKEY" }
            };

            try
            {
                temp = _db.ExecuteReader<Farmacia>("USP_CLD_CHEQUEARKEY", columnsMapping, param, 30).FirstOrDefault();
                if (temp !=null)
                {
                    returnValue = true;
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        /// <summary>
        /// Only drops the references, so the instance can't be used afterwards.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;
            _log = null;
        }
        /// <summary>
        /// Serializes the object by its runtime type into memory, rewinds the stream so XmlDocument
        /// reads from the start, and returns the document's markup as a string. A null argument
        /// throws at GetType.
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
