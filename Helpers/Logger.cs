/*
 * Writes error reports to one text file whose path comes from LoggerSettings. Both public audit
 * methods first call GestionarDirectorio, which creates the folder and file and rotates the file
 * once it grows past about 5 MB. They then rewrite the whole file with the new entry at the top,
 * so the newest entries come first. Each public audit method catches and discards its own
 * exceptions, so a logging failure never reaches the caller.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Helpers
{
    public class Logger
    {
        /// <summary>
        /// Path of the log file, read once in the constructor.
        /// </summary>
        string _archivo = string.Empty;
        string _Origen_Excepcion = string.Empty;

        /// <summary>
        /// If the LoggerSettings section is missing, Settings is null and this line throws
        /// NullReferenceException.
        /// </summary>
        public Logger()
        {
            _archivo = LoggerSettings.Settings.Archivo;
        }

        private bool ChequearRuta(string ruta)
        {
            if (string.IsNullOrEmpty(_archivo)) { return false; }
            DirectoryInfo di = new DirectoryInfo(ruta);
            return di.Exists;
        }

        /// <summary>
        /// Reads explicit and inherited ACL rules and keeps only those for the current user's SID
        /// or one of its groups. Only rules that include AppendData count. An Allow rule sets the
        /// result to true; a Deny rule sets it to false and stops the loop. With no matching rule
        /// the result is false.
        /// </summary>
        public bool ChequearPermisosAcceso(string ruta)
        {
            DirectoryInfo di = new DirectoryInfo(ruta);
            DirectorySecurity acl = di.GetAccessControl();
            AuthorizationRuleCollection rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            WindowsIdentity usuario = WindowsIdentity.GetCurrent();
            bool permisoDisponible = false;
            foreach (FileSystemAccessRule rule in rules)
            {
                // Solo cuentan las reglas del usuario actual y de sus grupos; una denegación prevalece.
                if (!rule.IdentityReference.Equals(usuario.User) && !usuario.Groups.Contains(rule.IdentityReference)) { continue; }
                if (rule.FileSystemRights.HasFlag(FileSystemRights.AppendData))
                {
                    permisoDisponible = rule.AccessControlType == AccessControlType.Allow;
                    if (!permisoDisponible) { break; }
                }
            }
            return permisoDisponible;
        }

        /// <summary>
        /// Creates each missing level of a backslash-separated path. Example: C:\logs\app checks
        /// C:\, then C:\logs\, then C:\logs\app\.
        /// </summary>
        private void CrearRuta(string ruta)
        {
            if (string.IsNullOrEmpty(_archivo)) { return; }
            string[] partesRuta = ruta.Split('\\');
            string rutaIterada = string.Empty;
            foreach (string rutaParte in partesRuta)
            {
                rutaIterada = rutaIterada + rutaParte + "\\";
                DirectoryInfo DI = new DirectoryInfo(rutaIterada);
                if (!DI.Exists)
                {
                    DI.Create();
                }
            }
        }

        /// <summary>
        /// Produces one line per frame with the method name and source file. The file name is empty
        /// when no symbol file is available.
        /// </summary>
        private static string GetFullStackTrace(Exception ex)
        {
            var st = new System.Diagnostics.StackTrace(ex, true);
            var frames = st.GetFrames();
            string trace = string.Empty;
            if (frames != null)
            {
                foreach (var frame in frames)
                {
                    var method = frame.GetMethod();
                    var filename = frame.GetFileName();
                    trace += "METODO: " + method?.Name +
                             ", File: " + filename +
                             "\n";
                }
            }
            return trace;
        }

        public void AuditarError(Exception ex)
        {
            try
            {
                GestionarDirectorio();
                string stackTrace = GetFullStackTrace(ex);
                AuditarExcepcion(ex.Message, stackTrace);
            }
            catch { }//no puede haber cabida a una nueva ecepción por el mismo medio que las obtiene.
        }

        public void AuditarErrorEnConexion(Exception ex, string Procedure, DbParameter[] Parametros = null)
        {
            try
            {
                GestionarDirectorio();
                AuditarSQLExcepcion(ex.Message, Procedure, Parametros);
            }
            catch { }//no puede haber cabida a una nueva ecepción por el mismo medio que las obtiene.
        }

        private void Crear_Archivo()
        {
            if (!File.Exists(_archivo))
            {
                File.Create(_archivo).Close();
            }
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing for folders that already exist, so this is called
        /// before every entry.
        /// </summary>
        private void GestionarDirectorio()
        {
            string path = System.IO.Path.GetDirectoryName(_archivo);
            if (path != null) Directory.CreateDirectory(path);
            Crear_Archivo();
            FileInfo f = new FileInfo(_archivo);
            // Past 5243000 bytes the file is renamed with a suffix of day, month, year, hours,
            // minutes and seconds, and an empty file replaces it. Two rotations in the same second
            // would hit an existing name. MoveTo then throws, and the caller's catch drops that
            // entry.
            if (f.Length > 5243000)
            {
                f.MoveTo(_archivo + "_" + DateTime.Now.ToString("ddMMyyyyHHmmss"));
                Crear_Archivo();
            }
        }

        /// <summary>
        /// Writes the message as ASCII bytes, so non-ASCII characters become '?'. Past the same
        /// size limit, Create empties the file instead of rotating it.
        /// </summary>
        private void Auditar(string mensaje)
        {
            if (string.IsNullOrEmpty(_archivo)) { return; }
            FileInfo f = new FileInfo(_archivo);
            FileStream sw = null;
            Byte[] mensajeBytes = System.Text.Encoding.ASCII.GetBytes(mensaje);

            try
            {
                if (!f.Directory.Exists)
                {
                    CrearRuta(f.Directory.FullName);
                }

                if (f.Exists)
                {
                    if (f.Length > 5243000)
                    {
                        sw = f.Create();
                    }
                    else
                    {
                        sw = f.Open(FileMode.Append, FileAccess.Write);
                    }
                }
                else
                {
                    sw = f.Create();
                }
                sw.Write(mensajeBytes, 0, mensajeBytes.Length);
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (sw != null) { sw.Close(); }
            }
        }

        /// <summary>
        /// The whole file is read into memory and written back after the new entry, so each write
        /// costs time in proportion to the file's size. Rotation keeps that size near 5 MB.
        /// </summary>
        private void AuditarExcepcion(string Mensaje, string Traza)
        {
            try
            {
                string actual;
                using (StreamReader streamActual = new StreamReader(@_archivo))
                {
                    actual = streamActual.ReadToEnd();
                }
                // The second argument, false, overwrites the file. The old text is appended last,
                // which keeps the newest entry on top.
                using (StreamWriter stream = new StreamWriter(@_archivo, false))
                {
                    stream.WriteLine(nameof(AuditarExcepcion));
                    stream.WriteLine($"{"FECHA : "}{DateTime.Now}");
                    stream.WriteLine($"{Traza}");
                    stream.WriteLine($"{"ERROR : "}{Mensaje}");
                    stream.WriteLine($"===========================================================================================================================");
                    stream.WriteLine($"{actual}");
                }
            }
            catch { }//no puede haber cabida a una nueva ecepción por el mismo medio que las obtiene.
        }

        /// <summary>
        /// Same prepend scheme as AuditarExcepcion, with the procedure name and parameter values
        /// added.
        /// </summary>
        private void AuditarSQLExcepcion(string Mensaje, string Proc = "", DbParameter[] sParametros = null)
        {
            try
            {
                string actual;
                using (StreamReader streamActual = new StreamReader(@_archivo))
                {
                    actual = streamActual.ReadToEnd();
                }
                using (StreamWriter stream = new StreamWriter(@_archivo, false))
                {
                    stream.WriteLine(nameof(AuditarSQLExcepcion));
                    stream.WriteLine($"{"FECHA : "}{DateTime.Now}");
                    // The parameters are listed only when a procedure name is given. An empty Proc
                    // skips both the procedure line and the parameters.
                    if (Proc != "")
                    {
                        stream.WriteLine($"{"PROCEDURE: "}{Proc}");
                        if (sParametros != null && sParametros.Count() > 0)
                        {
                            stream.WriteLine($"{"PARAMETROS: "}");
                            foreach (var param in sParametros)
                            {
                                stream.WriteLine($"{param.ParameterName}{": "}{param.Value} ");
                            }
                        }
                    }
                    stream.WriteLine($"{"ERROR : "}{Mensaje}");
                    stream.WriteLine($"===========================================================================================================================");
                    stream.WriteLine($"{actual}");
                }
            }
            catch { }//no puede haber cabida a una nueva ecepción por el mismo medio que las obtiene.
        }
    }
}
