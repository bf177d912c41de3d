/*
 * Sends integration files to a remote server over SFTP and reads integration data from the
 * database. EnviarArchivo first asks ObtenerDatosEnvio for the host, credentials and local folder
 * registered under a file name. It then uploads each .txt file in that folder to the server's
 * Archivos directory, deletes each local copy after its upload, and finally records the send
 * through AuditarFecha. Every other method runs one stored procedure, which either yields a scalar
 * or has its result columns mapped onto model properties through a property-to-column dictionary.
 * Those methods log and rethrow errors, while EnviarArchivo logs the error and returns its message
 * instead.
 */
using Helpers;
using Helpers.Data;
using Renci.SshNet;
using RestObvaria.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace RestObvaria.Data
{
    public class RepositorioIntegracion : IDisposable
    {
        private DataBaseFactory _db = null;
        private Logger _log = null;

        public RepositorioIntegracion()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        /// <summary>
        /// Returns "Enviado Exitosamente" on success and the exception's message on any failure, so
        /// callers can only tell the two outcomes apart by the returned text.
        /// </summary>
        public string EnviarArchivo(string NombreArchivo)
        {
            // Ftp is declared outside the try so the catch can dispose it. It stays null if the
            // failure happens before the client is built, for example when no integration row
            // matched and datosEnvio is null. That is why the catch uses a null-conditional call.
            SftpClient Ftp = null;
            try
            {
                //Obtener Datos de envio
                Integracion datosEnvio = this.ObtenerDatosEnvio(NombreArchivo);

                //Extraer la ruta a trabajar
                DirectoryInfo dir = new DirectoryInfo(datosEnvio.DireccionLocal + NombreArchivo);
                // The folder path joins DireccionLocal and NombreArchivo with no separator between
                // them, so DireccionLocal must end with one: "datos/" and "lote" give
                // "datos/lote". The port is fixed at 22, and the password from the database is the
                // only authentication method offered.
                PasswordAuthenticationMethod passwordAuthentication = new PasswordAuthenticationMethod(datosEnvio.Usuario, datosEnvio.Contraseña);
                ConnectionInfo connectionInfo = new ConnectionInfo(datosEnvio.Host, 22, datosEnvio.Usuario, passwordAuthentication);
                Ftp = new SftpClient(connectionInfo);
                // Only a server whose public key is listed for this host in the user's known_hosts
                // is trusted.
                string hostsConocidos = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
                // Each known_hosts line is split on spaces. Field 0 is a comma-separated host list
                // that must contain datosEnvio.Host exactly, and field 2 must equal the server's
                // key in Base64. Lines with fewer than three fields never match. If the file is
                // missing, every key is rejected and Connect throws.
                Ftp.HostKeyReceived += (sender, e) => e.CanTrust = File.Exists(hostsConocidos) && File.ReadLines(hostsConocidos)
                    .Select(linea => linea.Split(' '))
                    .Any(campos => campos.Length > 2 && campos[0].Split(',').Contains(datosEnvio.Host) && campos[2] == Convert.ToBase64String(e.HostKey));

                //Realizar la conexion
                Ftp.Connect();
                // The path is relative to the login's starting directory on the server. If
                // Archivos does not exist there, this call throws before any file is uploaded.
                Ftp.ChangeDirectory("Archivos");

                //Extraer los archivos
                foreach (var item in dir.GetFiles("*.txt"))
                {
                    // Only the top level of the folder is scanned. Each path is rebuilt with "/"
                    // from the same prefix that was used for dir.
                    string path = datosEnvio.DireccionLocal + NombreArchivo + "/" + item.Name;
                    using (var fileStream = File.OpenRead(path))
                    {
                        // The third argument allows a remote file with the same name to be
                        // overwritten.
                        Ftp.UploadFile(fileStream, Path.GetFileName(path), true);
                        // Closing the stream before File.Delete releases the read handle so the
                        // local file can be removed. A file is deleted only after its own upload
                        // has returned. If a later upload fails, the files already sent are gone
                        // locally and the audit below is not written.
                        fileStream.Close();
                        File.Delete(path);
                    }
                }

                //Insertar la fecha
                this.AuditarFecha(NombreArchivo);

                //Desconectarse
                Ftp.Disconnect();
                return "Enviado Exitosamente";
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                // On failure the client is disconnected and disposed, and the date audit is skipped.
                Ftp?.Dispose();
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns only the first row, or null when the procedure returns no rows, because of
        /// FirstOrDefault.
        /// </summary>
        public Integracion ObtenerDatosEnvio(string NombreArchivo)
        {
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@VNOMBRE_ARCHIVO", NombreArchivo)
            };

            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"NombreArchivo", "VNOMBRE_ARCHIVO"},
                {"Host", "HOST"}, 
                {"Usuario", "USERNAME"},
                {"Contraseña", "PASSWORD"},
                {"DireccionLocal", "VURLFILE"},
                {"FechaDesde","DFECHA_DESDE"},
                {"FechaHasta","DFECHA_HASTA"}                
            };

            try
            {
                Integracion result = _db.ExecuteReader<Integracion>("USP_CLD_CONDATOSINTEGRACION", propertyMap, param).FirstOrDefault();
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

        }

        /// <summary>
        /// Reads a single string from a procedure that takes no parameters.
        /// </summary>
        public string ObtenerUrlLocal()
        {
            string result = string.Empty;
            try
            {
                result = _db.ExecuteScalarReader<string>("USP_CLD_CONURLINTEGRACION");
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// Works the same way as ObtenerUrlLocal. The dates come back as one string, which is not
        /// parsed here.
        /// </summary>
        public string ObtenerFechas()
        {
            string result = string.Empty;
            try
            {
                result = _db.ExecuteScalarReader<string>("USP_CLD_CONFECHASINTEGRACION");
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes no parameters and returns every row the procedure yields, mapped onto Cadena
        /// through two columns.
        /// </summary>
        public List<Cadena> ObtenerCadena()
        {
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"CodCadena", "CODCADENA"}, 
                {"NombreCadena", "NOMCADENA"}
                
            };

            try
            {
                List<Cadena> result = _db.ExecuteReader<Cadena>("USP_CON_MAECADENA_ATENAS", propertyMap);
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        public List<FarmaciaAtenas> ObtenerFarmacias()
        {
            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"CodFarmacia", "CODFARMACIA"},
                {"NombreFarmacia", "NOMFARMACIA"}, 
                {"Estado", "ESTADO"}, 
                {"Municipio", "MUNICIPIO"},
                {"Ciudad", "CIUDAD"},
                {"Direccion", "DIRECCION"},
                {"Rif", "RIF_FARM"}                
            };

            try
            {
                List<FarmaciaAtenas> result = _db.ExecuteReader<FarmaciaAtenas>("USP_CON_MAEFARMACIA_ATENAS", propertyMap);
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        public List<ProductoAtenas> ObtenerProductoAtenas()
        {
            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"Codigo", "CODIGO"},
                {"Descripcion", "NOMBRE"}, 
                {"CodBarras", "CODBARRA"}
                
            };

            try
            {
                List<ProductoAtenas> result = _db.ExecuteReader<ProductoAtenas>("USP_CON_MAEPRODUCTO_ATENAS", propertyMap);
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        public List<VentaAtenas> ObtenerVentas()
        {
            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"CodFarmacia", "CODFARMACIA"},
                {"CodInterno", "CODINTERNO"}, 
                {"CodBarras", "CODBARRA"},
                {"DescProducto", "DESPROD"}, 
                {"Cantidad", "CANTIDAD"},
                {"Monto", "MONTOPRECIO"},
                {"Tipo", "DESCTIPO"},
                {"CodCadena","CODCADENA"}                
            };

            try
            {
                List<VentaAtenas> result = _db.ExecuteReader<VentaAtenas>("USP_CON_VENTADETALLADA_ATENAS", propertyMap);
                return result;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the procedure returns at least one row for the given key and false
        /// when it returns none. Only whether a row exists matters; the mapped Clave value is never
        /// read.
        /// </summary>
        public bool VerificarClaveAtenas(string Clave)
        {
            bool result = false;
            Integracion resultado = null;
            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@VCLAVE", Clave)
            };
            //Key = Propiedad de tipo string de la clase, Value = Columna en base de datos
            Dictionary<string, string> propertyMap = new Dictionary<string, string>
            {
                {"Clave", "VCLAVE"}                               
            };

            try
            {
                resultado = _db.ExecuteReader<Integracion>("USP_CLD_VERIFICARCLAVEATENAS", propertyMap, param).FirstOrDefault();
                if(resultado != null)
                {
                    result = true;
                }
                
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Insertar fecha de envio de archivo
        /// </summary>
        /// <param name="NombreArchivo"></param>
        /// <returns></returns>
        public int AuditarFecha(string NombreArchivo)
        {
            // The result starts at 0. A failing call is logged and rethrown, so this default is
            // never returned after an error.
            int results = 0;

            DbParameter[] param = new[] 
            {
                _db.CreateParameter("@VNOMBRE_ARCHIVO", NombreArchivo)
            };
            try
            {
                results = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOARCHIVOS", param);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return results;
        }

        #region IDispose

        /// <summary>
        /// This is an explicit implementation, reachable only through IDisposable or a using block.
        /// Afterwards _db and _log are null and any further call fails. It does not close any SFTP
        /// connection, because EnviarArchivo keeps its client in a local variable.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;
            _log = null;
        }
        #endregion
    }
}
