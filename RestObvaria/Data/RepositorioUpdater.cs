/*
 * Stored-procedure access for the application updater. ConsultarVersion lists the version rows for
 * a pharmacy, and AuditarVersionCliente records which app and database versions a workstation
 * reports. Both log errors through Logger and rethrow.
 */
using Helpers;
using Helpers.Data;
using RestObvaria.Models.Updater;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace RestObvaria.Data
{
    public class RepositorioUpdater : IDisposable
    {
        private DataBaseFactory _db;
        private Logger _log;

        public RepositorioUpdater()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }
        /// <summary>
        /// The application name is fixed to "Obvaria", so only that client's version rows are
        /// returned for the pharmacy.
        /// </summary>
        public List<Aplicacion> ConsultarVersion(long IFarmacia)
        {
            List<Aplicacion> returnValue = new List<Aplicacion>();

            DbParameter[] param = 
            { 
                _db.CreateParameter("@APLICACION", "Obvaria"),
                _db.CreateParameter("@IFARMACIA", IFarmacia)
            };

            // Maps the version columns onto Aplicacion. MANDATORIA feeds EsObligatoria, INSTALADOR
            // feeds UrlInstaller, and VURLSCRIPTBD feeds UrlScript.
            Dictionary<string, string> columnsMapping = new Dictionary<string, string>
            {
                { "Nombre", "APLICACION" },
                { "VersionApp", "VERSIONAPP" },
                { "VersionBD", "VERSIONBD"},
                { "EsObligatoria", "MANDATORIA" },
                { "UrlInstaller", "INSTALADOR" },
                { "UrlScript", "VURLSCRIPTBD" },
                { "FechaActualizacion", "FECHAACTUALIZACION" }
            };

            try
            {
                returnValue = _db.ExecuteReader<Aplicacion>("USP_UPDATER_CONVERSIONAPLICACION", columnsMapping, param, 30);
                return returnValue;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the station's IP, user, client RIF, app version and database version together with
        /// the pharmacy id. It returns 1 when the procedure's scalar result is non-null, otherwise
        /// 0.
        /// </summary>
        public int AuditarVersionCliente(Estacion estacion,long IFarmacia)
        {
            Estacion returnValue = new Estacion();
            int resultado = 0;
            DbParameter[] param = 
            { 
                _db.CreateParameter("@IPESTACION", estacion.IpEstacion),
                _db.CreateParameter("@USUARIO", estacion.Usuario),
                _db.CreateParameter("@CLIENTE", estacion.RifCliente),
                _db.CreateParameter("@VERSIONAPP", estacion.VersionAplicacion),
                _db.CreateParameter("@VERSIONBD", estacion.VersionBD),
                _db.CreateParameter("@IFARMACIA", IFarmacia)
            };
            try
            {
                // The Estacion created above is overwritten here, so only the procedure's result
                // decides resultado.
                returnValue = _db.ExecuteScalarReader<Estacion>("USP_UPDATER_AUDITARVERSIONCLIENTE", param, 30);
                if (returnValue!=null)
                {
                    resultado = 1;
                }
                return resultado;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

        }
        /// <summary>
        /// Releases nothing; it only clears the references.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;
            _log = null;
        }
    }
}
