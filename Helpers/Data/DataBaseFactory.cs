using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.Linq;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;

namespace Helpers.Data
{
    /// <summary>
    /// Connection, command and reader live in fields that every call replaces, so one instance must
    /// not run two calls at once.
    /// </summary>
    public class DataBaseFactory
    {
        protected IDbConnection _connection;
        protected IDbCommand _command;
        protected IDataReader _reader;
        Logger _log;
        protected string _stringConnection = string.Empty;
        protected string _provider = string.Empty;

        /// <summary>
        /// Constructor de la clase,
        /// Obtiene las conexiones en los elementos de configuracion del proyecto y establece quien será el gestor
        /// de datos. (por defecto, se obtiene la primera conexión definida en el archivo de configuración del proyecto)
        /// </summary>
        public DataBaseFactory()
        {
            // Las conexiones heredadas de machine.config no están presentes en el archivo del proyecto.
            ConnectionStringSettings conexion = ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>().First(c => c.ElementInformation.IsPresent);
            // First above throws InvalidOperationException when the project's own file defines no
            // connection string.
            _stringConnection = conexion.ConnectionString;
            _provider = conexion.ProviderName;
            _log = new Logger();
            if (string.IsNullOrEmpty(_provider)) { throw new Exception("Debe establecer el providerName en la cadena de conexión"); }
        }

        /// <summary>
        /// Constructor de la clase que permite especificar de forma particular la conexión que se desea obtener.
        /// </summary>
        /// <param name="nombre">El nombre de la conexión que desea obtener</param>
        public DataBaseFactory(string nombre)
        {
            // An unknown name makes the indexer return null, so this line throws
            // NullReferenceException.
            _stringConnection = ConfigurationManager.ConnectionStrings[nombre].ConnectionString;
            _provider = ConfigurationManager.ConnectionStrings[nombre].ProviderName;
            _log = new Logger();
            if (string.IsNullOrEmpty(_provider)) { throw new Exception("Debe establecer el providerName en la cadena de conexión"); }
        }

        /// <summary>
        /// Establece el proveedor de datos para gestionar dinamicamente la conexion.
        /// </summary>
        private void SetProviderConnection()
        {
            // Names are matched exactly. Any other provider, including a differently cased name,
            // falls back to SqlConnection.
            switch (_provider)
            {
                case "System.Data.SqlClient":
                    _connection = new SqlConnection(_stringConnection);
                    break;
                case "System.Data.Odbc":
                    _connection = new OdbcConnection(_stringConnection);
                    break;
                case "System.Data.OleDb":
                    _connection = new OleDbConnection(_stringConnection);
                    break;
                case "System.Data.OracleClient":
                    _connection = new OracleConnection(_stringConnection);
                    break;
                default:
                    _connection = new SqlConnection(_stringConnection);
                    break;
            }
        }

        /// <summary>
        /// Abre la conexión dependiendo del proveedor de datos definido.
        /// </summary>
        protected void OpenConnection()
        {
            // A new connection is built on every call, so each command runs on its own connection
            // object.
            SetProviderConnection();
            if (_connection == null || _connection.State == ConnectionState.Broken || _connection.State == ConnectionState.Closed)
                _connection.Open();

        }

        /// <summary>
        /// Cierra la conexión dependiendo del proveedor de datos definido.
        /// </summary>
        protected void closeConnection()
        {
            if (_connection != null && _connection.State == ConnectionState.Open)
                _connection.Close();
            _connection = null;
        }

        /// <summary>
        /// Ejecuta un comando mutante para Insert/Update/Delete
        /// </summary>
        /// <param name="command">El comando SQL que desea ejecutar</param>
        /// <param name="parameters">El arreglo de parámetros que va a recibir el procedimiento</param>
        /// <returns>Retorna el valor devuelto por el procedimiento (typicamente 0 o -1)</returns>
        public int ExecuteNonQuery(string command, DbParameter[] parameters, int timeOut = 30)
        {
            int ret;
            try
            {
                OpenConnection();

                _command = _connection.CreateCommand();
                _command.CommandText = command;
                _command.CommandTimeout = timeOut;
                _command.CommandType = CommandType.StoredProcedure;
                // Added before the caller's parameters. The -1 placeholder is replaced when the
                // procedure returns.
                _command.Parameters.Add(CreateParameter("RETURN", -1, ParameterDirection.ReturnValue, DbType.Int32, 8));
                if (parameters != null && parameters.Count() > 0)
                {
                    foreach (var param in parameters)
                    {
                        // SqlClient throws ArgumentException when a parameter already belongs to
                        // another command, so each call needs fresh parameter objects.
                        _command.Parameters.Add(param);
                    }
                }
                _command.ExecuteNonQuery();
                // Output and return values are only filled after execution ends. A DBNull return
                // makes the int cast throw.
                ret = (int)ObtenerValorParametro("RETURN");
            }
            catch (Exception ex)
            {
                if (_log != null) _log.AuditarError(ex);
                throw;
            }
            finally
            {
                _connection.Close();
            }
            return ret;
        }

        /// <summary>
        /// Llama un procedimiento que ejecuta una consulta para retirar información según el schema generico definido,
        /// si ocurre un error asegurar de que los tipos de dato de la clase coincidan con los obtenidos en la consulta
        /// </summary>
        /// <typeparam name="T">El tipo de la lista de datos a retornar. Debe estar mapeado con las columnas retornadas
        /// en el procedimiento</typeparam>
        /// <param name="command">El comando sql (Procedimiento almacenado) que abre la conexión a los datos</param>
        /// <param name="schema">El mapeado de las columnas retronadas en la consulta que deben coincidir con los
        /// nombres de las propiedades de la clase.</param>
        /// <param name="parameters">Lista de parámetros que requiere el procedimiento para realizar la consulta</param>
        /// <returns>Retorna la colección de datos dentro de un bloque del mismo tipo que T</returns>
        public List<T> ExecuteReader<T>(string command, Dictionary<string, string> schema = null, DbParameter[] parameters = null, int timeOut = 30)
        {
            List<T> datosRetornados = (List<T>)Activator.CreateInstance(typeof(List<T>));
            try
            {
                OpenConnection();
                _command = _connection.CreateCommand();
                _command.CommandText = ComandoProcedimiento(command, parameters);
                _command.CommandTimeout = timeOut;
                _command.CommandType = CommandType.StoredProcedure;
                // ODBC gets no return parameter because the {call} text has one marker per caller
                // parameter and binding is by position. An extra parameter would shift them all.
                if (_provider != "System.Data.Odbc") _command.Parameters.Add(CreateParameter("RETURN", -1, ParameterDirection.ReturnValue, DbType.Int32, 8));
                if (parameters != null && parameters.Count() > 0)
                {
                    foreach (var param in parameters) { _command.Parameters.Add(param); }
                }
                _reader = _command.ExecuteReader();
                if (_reader != null)
                {
                    while (_reader.Read()) { datosRetornados.Add(FillData<T>(schema)); }
                }
            }
            catch (DbException dbexc)
            {
                if (_log != null) _log.AuditarErrorEnConexion(dbexc, command, parameters);
                // The DbException is wrapped in a plain Exception, with the original as
                // InnerException. Callers catching DbException will not see it.
                throw new Exception(dbexc.Message, dbexc);
            }
            catch (Exception ex)
            {
                if (_log != null) _log.AuditarError(ex);
                throw;
            }
            finally
            {
                if (_reader != null) _reader.Close();
                _connection.Close();
            }
            return datosRetornados;
        }

        /// <summary>
        /// Ejecuta una consulta para macar una determinada columna en la primera fila del bloque de datos obtenido.
        /// </summary>
        /// <typeparam name="T">Tipo de la columna obtenida</typeparam>
        /// <param name="command">El comando sql (Procedimiento almacenado) que abre la conexión a los datos</param>
        /// <param name="parameters">Lista de parámetros que requiere el procedimiento para realizar la consulta</param>
        /// <returns>Retorna el valor contenido en la columna obtenida</returns>
        public T ExecuteScalarReader<T>(string command, DbParameter[] parameters = null, int timeOut = 30)
        {
            Type type = typeof(T);
            object scalarObject = null;
            if (type != typeof(string))
            {
                scalarObject = (T)Activator.CreateInstance(type);
            }
            else
            {
                scalarObject = string.Empty;
            }
            T returned = (T)scalarObject;
            try
            {
                OpenConnection();
                _command = _connection.CreateCommand();
                _command.CommandText = ComandoProcedimiento(command, parameters);
                _command.CommandTimeout = timeOut;
                _command.CommandType = CommandType.StoredProcedure;
                if (_provider != "System.Data.Odbc") _command.Parameters.Add(CreateParameter("RETURN", -1, ParameterDirection.ReturnValue, DbType.Object, 8));
                if (parameters != null && parameters.Count() > 0)
                {
                    foreach (var param in parameters) { _command.Parameters.Add(param); }
                }
                _reader = _command.ExecuteReader();
                if (_reader != null)
                {
                    if (_reader.Read())
                    {
                        // Unboxing needs the column's exact type. An int column read as long, or a
                        // DBNull value, throws InvalidCastException.
                        returned = (T)_reader[0];
                    }
                }
            }
            catch (DbException dbexc)
            {
                if (_log != null) _log.AuditarErrorEnConexion(dbexc, command, parameters);
                throw new Exception(dbexc.Message, dbexc);
            }
            catch (Exception ex)
            {
                if (_log != null) _log.AuditarError(ex);
                throw;
            }
            finally
            {
                if (_reader != null) _reader.Close();
                _connection.Close();
            }
            return returned;
        }

        /// <summary>
        /// ODBC solo ejecuta un procedimiento mediante la secuencia de escape {call NOMBRE(?, ...)},
        /// con un marcador por parámetro; los demás proveedores reciben el nombre tal cual.
        /// </summary>
        private string ComandoProcedimiento(string command, DbParameter[] parameters)
        {
            // Example: "spX" with two parameters becomes "{call spX(?, ?)}", and with none "{call
            // spX()}". Markers bind by position, so the array order must match the procedure's.
            if (_provider != "System.Data.Odbc") { return command; }
            int cantidad = parameters == null ? 0 : parameters.Length;
            return "{call " + command + "(" + string.Join(", ", Enumerable.Repeat("?", cantidad)) + ")}";
        }

        /// <summary>
        /// Crea un un objeto del tipo de gestor de datos utilizado.
        /// </summary>
        /// <param name="Name">El nombre del parámetro definido dentro del procedimiento sql</param>
        /// <param name="Value">El valor del parámetro definido dentro del procedimiento sql</param>
        /// <param name="Direction">La dirección del parametro [Input, Output, ReturnValue]</param>
        /// <param name="Type">El tipo de dato correspondiente al parámetro [Int32, DateTime, Decimal, String, etc]</param>
        /// <param name="Size">El tamaño establecido para el parametro. Tiene que coincidir o estar dentro del rango https://msdn.microsoft.com/es-es/library/bb522444.aspx </param>
        /// <returns>Retorna un objeto de tipo DbParameter para pasar como parámetro a cualquier método de la clase.</returns>
        public DbParameter CreateParameter(string name, object value, ParameterDirection direction, DbType type, int size)
        {
            DbParameter out_param = null;
            switch (_provider)
            {
                case "System.Data.SqlClient":
                    out_param = new SqlParameter();
                    break;
                case "System.Data.Odbc":
                    out_param = new OdbcParameter();
                    break;
                case "System.Data.OleDb":
                    out_param = new OleDbParameter();
                    break;
                case "System.Data.OracleClient":
                    out_param = new OracleParameter();
                    break;
                default:
                    out_param = new SqlParameter();
                    break;
            }
            out_param.ParameterName = name;
            out_param.Direction = direction;
            out_param.Value = value;
            out_param.DbType = type;
            out_param.Size = size;
            return out_param;
        }

        /// <summary>
        /// Crea un un objeto del tipo de gestor de datos utilizado.
        /// </summary>
        /// <param name="Name">El nombre del parámetro definido dentro del procedimiento sql</param>
        /// <param name="Value">El valor del parámetro definido dentro del procedimiento sql</param>
        /// <returns>Retorna un objeto de tipo DbParameter para pasar como parámetro a cualquier método de la clase.</returns>
        public DbParameter CreateParameter(string name, object value)
        {
            DbParameter out_param = null;
            switch (_provider)
            {
                case "System.Data.SqlClient":
                    out_param = new SqlParameter();
                    break;
                case "System.Data.Odbc":
                    out_param = new OdbcParameter();
                    break;
                case "System.Data.OleDb":
                    out_param = new OleDbParameter();
                    break;
                case "System.Data.OracleClient":
                    out_param = new OracleParameter();
                    break;
                default:
                    out_param = new SqlParameter();
                    break;
            }
            out_param.ParameterName = name;
            out_param.Value = value;
            return out_param;
        }

        /// <summary>
        /// Retorna el valor establecido en un parámetro específico del comando que fue ejecutado.
        /// </summary>
        /// <param name="nombre">El nombre del parámetro definido dentro del procedimiento sql</param>
        /// <returns>Retorna el valor del parámetro solicitado</returns>
        public object ObtenerValorParametro(string nombre)
        {
            object valorRetorno = null;
            switch (_provider)
            {
                case "System.Data.SqlClient":
                    valorRetorno = (_command as SqlCommand).Parameters[nombre].Value;
                    break;
                case "System.Data.Odbc":
                    valorRetorno = (_command as OdbcCommand).Parameters[nombre].Value;
                    break;
                case "System.Data.OleDb":
                    valorRetorno = (_command as OleDbCommand).Parameters[nombre].Value;
                    break;
                case "System.Data.OracleClient":
                    valorRetorno = (_command as OracleCommand).Parameters[nombre].Value;
                    break;
                default:
                    valorRetorno = (_command as SqlCommand).Parameters[nombre].Value;
                    break;
            }
            return valorRetorno;
        }

        /// <summary>
        /// Llena las propiedades de la clase generica de forma dinamica.
        /// </summary>
        /// <typeparam name="T">El tipo que agrupará los datos</typeparam>
        /// <param name="schema">El key tiene que coincidir con el nombre de alguna de las propiedades de la clase y
        /// el value tiene que coincidir con el nombre de alguna de las columnas retornadas por el procedimiento.</param>
        /// <returns>Retorna un objeto de la clase con las propiedades pobladas según el esquema establecido.</returns>
        private T FillData<T>(Dictionary<string, string> schema)
        {
            T dato = (T)Activator.CreateInstance(typeof(T));
            if (dato != null)
            {
                foreach (var elemento in schema)
                {
                    PropertyInfo prop = dato.GetType().GetProperty(elemento.Key);
                    object dbList = _reader[elemento.Value];
                    // Compared by type name, so only DBNull values are skipped.
                    if (dbList.GetType().ToString() != "System.DBNull")
                    {
                        if (prop != null) prop.SetValue(dato, dbList);
                    }
                }
            }
            return dato;
        }
    }
}
