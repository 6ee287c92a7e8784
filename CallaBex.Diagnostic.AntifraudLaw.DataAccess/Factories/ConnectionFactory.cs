/*
 * Opens SQL Server connections and keeps one open connection per set of connection settings, for
 * reuse across calls. GetDbConnection first looks in the static pool. If it finds nothing, it asks
 * CheckValidDatabase, which queries master.sys.databases over a separate master connection, and
 * only then opens and stores a new connection. Both caches and the master connection are shared
 * static state, and CloseConnectionPool is the only place that empties them. After that, every
 * database is checked again on its next use.
 */
using CallaBex.Diagnostic.AntifraudLaw.LogWriterHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories
{
    /// <summary>
    /// Connection settings that also serve as the key of both dictionaries, so two values with
    /// equal fields map to the same pooled connection.
    /// </summary>
    public struct SqlConnectionData
    {
        public string serverInstance;
        public string database;
        public string userName;
        public string userPassword;

        /// <summary>
        /// Builds the hash from the four fields joined together. Dictionary lookups still compare
        /// the fields themselves, through the default struct Equals, so settings such as ("ab","c")
        /// and ("a","bc") share a hash but remain separate keys.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.serverInstance + this.database + this.userName + this.userPassword).GetHashCode();
        }
    }

    static internal class ConnectionFactory
    {
        // Se mantiene un pool de conexiones, para facilitar el trabajo con SQLite, que no tiene pool de conexiones propio
        // y solo permite una conexion al fichero de una vez... No es thread safe pero no nos preocupa, pensado para
        // ser utilizado desde Caps y Powershell, que no son multithreads... Atencion!
        private static Dictionary<SqlConnectionData, IDbConnection> _connectionPool = new Dictionary<SqlConnectionData, IDbConnection>();
        /// <summary>
        /// Remembers, per settings value, whether the database was found to exist, so the lookup
        /// against master runs once per key until CloseConnectionPool.
        /// </summary>
        private static Dictionary<SqlConnectionData, bool> _validDatabasesCache = new Dictionary<SqlConnectionData, bool>();
        /// <summary>
        /// Single connection to the master database, replaced whenever CheckValidDatabase decides
        /// to reopen it.
        /// </summary>
        private static IDbConnection _connectionMaster = null;
        /// <summary>
        /// Both templates are filled by string.Format in the field order server, database, then
        /// user and password.
        /// </summary>
        private static readonly string baseConnectionString = "Server={0};Database={1};User Id={2};Password={3};";
        private static readonly string baseConnectionStringWindowsAuth = "Server={0};Database={1};Integrated Security=SSPI;";

        private static string GetConnectionString(SqlConnectionData sqlConnectionData)
        {
            // When either the user or the password is empty, integrated Windows authentication is
            // used. For example, user "app" with an empty password gives
            // "Server=S;Database=D;Integrated Security=SSPI;".
            if (string.IsNullOrEmpty(sqlConnectionData.userName) || string.IsNullOrEmpty(sqlConnectionData.userPassword))
            {
                return string.Format(baseConnectionStringWindowsAuth, sqlConnectionData.serverInstance, sqlConnectionData.database);
            }

            return string.Format(baseConnectionString, sqlConnectionData.serverInstance, sqlConnectionData.database, sqlConnectionData.userName, sqlConnectionData.userPassword);
        }

        /// <summary>
        /// Same choice of authentication as GetConnectionString, but always targets the master
        /// database.
        /// </summary>
        private static string GetConnectionStringMaster(SqlConnectionData sqlConnectionData)
        {
            if (string.IsNullOrEmpty(sqlConnectionData.userName) || string.IsNullOrEmpty(sqlConnectionData.userPassword))
            {
                return string.Format(baseConnectionStringWindowsAuth, sqlConnectionData.serverInstance, "master");
            }

            return string.Format(baseConnectionString, sqlConnectionData.serverInstance, "master", sqlConnectionData.userName, sqlConnectionData.userPassword);
        }

        /// <summary>
        /// Leaves out the credentials, so the text can go to the debug log.
        /// </summary>
        private static string DescribeConnection(SqlConnectionData sqlConnectionData, string database)
        {
            return "Server=" + sqlConnectionData.serverInstance + ";Database=" + database + ";";
        }

        /// <summary>
        /// Returns an open connection for the settings. It reuses or reopens a pooled one, or else
        /// checks that the database exists before opening and storing a new one. Every failure
        /// reaches the caller as a plain Exception whose message includes the underlying message.
        /// </summary>
        internal static IDbConnection GetDbConnection(SqlConnectionData sqlConnectionData)
        {
            if (_connectionPool.ContainsKey(sqlConnectionData))
            {
                if (_connectionPool[sqlConnectionData].State == ConnectionState.Open)
                {
                    return _connectionPool[sqlConnectionData];
                }
                else if (_connectionPool[sqlConnectionData].State == ConnectionState.Closed)
                {
                    try
                    {
                        // Sets the connection string again before Open, since a closed pooled
                        // connection is reopened in place.
                        _connectionPool[sqlConnectionData].ConnectionString = GetConnectionString(sqlConnectionData);
                        LogWriterHelper.LogWriterHelper.WriteDebugLine("GetDbConnection: Intentando abrir conexion al servidor. String -> " + DescribeConnection(sqlConnectionData, sqlConnectionData.database));
                        _connectionPool[sqlConnectionData].Open();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("No se pudo obtener una conexión abierta a la base de datos especificada. Motivo: " + ex.Message);
                    }
                    return _connectionPool[sqlConnectionData];
                }

                // Reached for any pooled connection state other than Open or Closed. The entry
                // stays in the pool, so later calls with the same settings end here too until
                // CloseConnectionPool.
                throw new Exception("No se pudo obtener una conexión abierta a la base de datos especificada. Motivo: Conexión perdida");
            }

            try
            {
                if (CheckValidDatabase(sqlConnectionData))
                {
                    IDbConnection newConnection = new SqlConnection(GetConnectionString(sqlConnectionData));
                    LogWriterHelper.LogWriterHelper.WriteDebugLine("GetDbConnection: Intentando abrir conexion al servidor. String -> " + DescribeConnection(sqlConnectionData, sqlConnectionData.database));
                    newConnection.Open();
                    // Added only after Open succeeds, so a failed open leaves no entry and the
                    // next call tries again from the start.
                    _connectionPool.Add(sqlConnectionData, newConnection);
                }
                else
                {
                    throw new Exception("La base de datos especificada " + sqlConnectionData.database + " no existe en la instancia de SQL " + sqlConnectionData.serverInstance);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("No se pudo abrir unar conexión a la base de datos especificada. Motivo: " + ex.Message);
            }

            return _connectionPool[sqlConnectionData];
        }

        /// <summary>
        /// Returns whether the database exists on the server, caching the answer per settings
        /// value. A permissions failure on master counts as valid, which lets GetDbConnection find
        /// out by opening the database itself.
        /// </summary>
        private static bool CheckValidDatabase(SqlConnectionData sqlConnectionData)
        {
            if (_validDatabasesCache.ContainsKey(sqlConnectionData))
            {
                return _validDatabasesCache[sqlConnectionData];
            }

            // Stays true unless the query shows the database is missing, which is also the value
            // cached in the permissions case.
            bool validDatabase = true;

            try
            {
                // Disposes and reopens the master connection unless it is open and its connection
                // string matches the string built for these settings.
                if (_connectionMaster == null || _connectionMaster.State != ConnectionState.Open || _connectionMaster.ConnectionString != GetConnectionString(sqlConnectionData))
                {
                    if (_connectionMaster != null)
                    {
                        _connectionMaster.Dispose();
                    }

                    _connectionMaster = new SqlConnection(GetConnectionStringMaster(sqlConnectionData));
                    LogWriterHelper.LogWriterHelper.WriteDebugLine("CheckValidDatabase: Intentando abrir conexion al servidor. String -> " + DescribeConnection(sqlConnectionData, "master"));
                    _connectionMaster.Open();
                }

                using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM master.sys.databases WHERE name = @databaseName", _connectionMaster as SqlConnection))
                {
                    SqlParameter sqlParameter = command.CreateParameter();
                    sqlParameter.ParameterName = "@databaseName";
                    sqlParameter.Value = sqlConnectionData.database;
                    command.Parameters.Add(sqlParameter);

                    object countResult = command.ExecuteScalar();
                    // COUNT(*) gives 0 when no database has that name. For example, a missing
                    // "Ventas" gives 0, and false is cached, so later calls throw without querying
                    // again.
                    if (countResult == null || countResult == DBNull.Value || Convert.ToInt32(countResult) == 0)
                    {
                        validDatabase = false;
                    }
                }

                // Caches only after the query succeeds. Other errors are rethrown below and leave
                // nothing cached, so the check runs again next time.
                _validDatabasesCache.Add(sqlConnectionData, validDatabase);
            }
            catch (Exception ex)
            {
                //Se ha producido un error de conexion
                //Comprobar si viene por insuficientes permisos para acceder a la base master, pq la database en concreto no existe o por otro error
                //Solo si la base de datos no es la master y el usuario tiene acceso al metadata de las bases de datos, podemos comprobar
                //si existe la base de datos, sino tendremos que probar abrir conexion a la base de datos y ver si esta acessible, 
                string permissonsErrorMessage = "The server principal \"" + sqlConnectionData.userName + "\" " +
                                                "is not able to access the database \"master\" under the current security context." +
                                                "Cannot open database \"master\" requested by the login. The login failed." +
                                                "Login failed for user '" + sqlConnectionData.userName + "'.";
                // Removes line breaks so that the server's multi-line message can match the
                // expected text, which is written as one continuous string.
                string innerExceptionMessage = ex.Message.Replace(System.Environment.NewLine, "");

                // Only this HResult together with the login-failure text for this user is treated
                // as missing rights on master rather than a real failure.
                if (ex.HResult == -2146232060 && innerExceptionMessage.IndexOf(permissonsErrorMessage) >= 0)
                {
                    _validDatabasesCache.Add(sqlConnectionData, validDatabase);
                }
                else
                {
                    // Any other error reaches GetDbConnection, which wraps it in its own message.
                    validDatabase = false;
                    throw;
                }
            }

            return validDatabase;
        }


        /// <summary>
        /// Closes every pooled connection, clears both caches and disposes the master connection,
        /// returning the class to its starting state.
        /// </summary>
        internal static void CloseConnectionPool()
        {
            foreach (IDbConnection con in _connectionPool.Values)
            {
                // A failure to close one connection is ignored, so the others still get closed and
                // the caches still get cleared.
                try
                {
                    if (con.State != ConnectionState.Closed)
                    {
                        con.Close();
                    }
                }
                catch
                {
                }
            }

            // Both caches are cleared together, with the master connection, so the next
            // GetDbConnection checks again that the database exists and opens a new connection.
            _connectionPool.Clear();
            _validDatabasesCache.Clear();
            _connectionMaster?.Dispose();
            _connectionMaster = null;
        }

    }

}
