/*
 * Reads GRUPOSEMP, EJERCICI, EMPRESA, FWORK, USUARIOS, module and add-on records from SQL Server
 * databases, and sets the LAF_DIAG column of one company. Each method takes the connection data
 * for the database it queries, gets its own connection from ConnectionFactory and its commands
 * from CommandFactory, and disposes them before returning, so no state is shared between calls
 * except the fixed SageModules list. Table reads load the source schema and then the rows into a
 * new DataSet and return its first table, while yes/no checks run scalar COUNT or flag queries.
 * Error handling differs by method: some let exceptions reach the caller, some turn any error into
 * null or an empty string, and two turn only SqlException number 207 into false.
 */
using System;
using System.Data;
using System.Linq;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    /// <summary>
    /// The methods use no per-instance data other than SageModules, so one instance can serve any
    /// number of calls with different connection data.
    /// </summary>
    public class ConsultasEmpresaS50
    {
        /// <summary>
        /// Returns every row of GRUPOSEMP, or a filtered set when lcWhere is given. lcWhere is
        /// appended verbatim after the table name, so it must carry its own WHERE keyword, for
        /// example "WHERE codigo = '0001'", and the default empty string yields the whole table.
        /// Errors from the connection or the query reach the caller.
        /// </summary>
        public DataTable GetGruposEmpresasS50(SqlConnectionData connectionDataEurowinsys, string lcWhere = "")
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEurowinsys))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT * FROM GRUPOSEMP " + lcWhere, connection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    // Loading the source schema first gives the table its columns, types and
                    // primary key before rows arrive, so an empty result still comes back as a
                    // table with the right columns.
                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }
            }

            // The result sits in the DataSet's first table; with zero rows this is still a valid,
            // empty table rather than null.
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Returns every row of EJERCICI from the given database. Unlike GetGruposEmpresasS50, any
        /// exception, including a failed connection or a missing table, is caught and reported as
        /// null, so callers must check for null before reading rows.
        /// </summary>
        public DataTable GetEjerciciosEmpresasS50(SqlConnectionData connectionDataComunes)
        {
            try
            {
                var dataSet = new DataSet();

                using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataComunes))
                {
                    using (IDbCommand command = CommandFactory.GetDbCommand("SELECT * FROM EJERCICI", connection))
                    {
                        var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                        dataAdapter.FillSchema(dataSet, SchemaType.Source);
                        dataAdapter.Fill(dataSet);
                    }
                }

                return dataSet.Tables[0];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every row of EMPRESA from the given database, or null on any error, with the
        /// same pattern as GetEjerciciosEmpresasS50.
        /// </summary>
        public DataTable GetEmpresasDeEjercicioS50(SqlConnectionData connectionDataEjercicio)
        {
            try
            {
                var dataSet = new DataSet();

                using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
                {
                    using (IDbCommand command = CommandFactory.GetDbCommand("SELECT * FROM EMPRESA", connection))
                    {
                        var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                        dataAdapter.FillSchema(dataSet, SchemaType.Source);
                        dataAdapter.Fill(dataSet);
                    }
                }

                return dataSet.Tables[0];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up the nombre of the group whose codigo equals codigoGrupo, passing the code as a
        /// parameter rather than splicing it into the SQL text. There is no try/catch here: when no
        /// group matches, the empty table makes Rows[0] throw IndexOutOfRangeException to the
        /// caller.
        /// </summary>
        public string GetNombreGrupoS50(string codigoGrupo, SqlConnectionData connectionDataEurowinsys)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEurowinsys))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT nombre FROM GRUPOSEMP WHERE codigo = @codigo", connection))
                {
                    IDbDataParameter parameterCodigo = command.CreateParameter();
                    parameterCodigo.ParameterName = "@codigo";
                    parameterCodigo.Value = codigoGrupo;
                    command.Parameters.Add(parameterCodigo);

                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }
            }

            // Rows[0][0] is the only selected column of the first row; a NULL nombre arrives as
            // DBNull, whose ToString gives an empty string.
            return dataSet.Tables[0].Rows[0][0].ToString();
        }

        /// <summary>
        /// Reports whether exactly one GRUPOSEMP row has the given code; a count of 0, or of 2 or
        /// more, gives false.
        /// </summary>
        public bool ExisteGrupoEurowinSys(string codigoGrupo, SqlConnectionData connectionDataEurowinsys)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEurowinsys))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT COUNT(*) FROM GRUPOSEMP WHERE codigo = @codigo", connection))
                {
                    IDbDataParameter parameterCodigo = command.CreateParameter();
                    parameterCodigo.ParameterName = "@codigo";
                    // Only the last four characters of codigoGrupo are compared, so "GR0012" is
                    // looked up as "0012". A value shorter than four characters makes Substring
                    // throw ArgumentOutOfRangeException, and a null value throws before the query
                    // runs.
                    parameterCodigo.Value = codigoGrupo.Substring(codigoGrupo.Length - 4);
                    command.Parameters.Add(parameterCodigo);

                    // Unlike a data adapter's Fill, ExecuteScalar does not open a closed
                    // connection, so this call relies on the connection from ConnectionFactory
                    // being open.
                    object result = command.ExecuteScalar();

                    // COUNT(*) always yields one row, so the null and DBNull tests only guard the
                    // conversion; the count is then compared against exactly 1.
                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) == 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the nombre of the company with the given codigo. It returns an empty string when
        /// no company matches (Rows[0] throws and the exception is caught), when the query fails
        /// for any reason, or when nombre is NULL.
        /// </summary>
        public string GetNombreEmpresaS50(string codigoEmpresa, SqlConnectionData connectionDataEjercicio)
        {
            try
            {
                var dataSet = new DataSet();

                using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
                {
                    using (IDbCommand command = CommandFactory.GetDbCommand("SELECT nombre FROM EMPRESA WHERE codigo = @codigo", connection))
                    {
                        IDbDataParameter parameterCodigo = command.CreateParameter();
                        parameterCodigo.ParameterName = "@codigo";
                        parameterCodigo.Value = codigoEmpresa;
                        command.Parameters.Add(parameterCodigo);

                        var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                        dataAdapter.FillSchema(dataSet, SchemaType.Source);
                        dataAdapter.Fill(dataSet);
                    }
                }

                return dataSet.Tables[0].Rows[0][0].ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns all rows of FWORK from the given database; errors reach the caller.
        /// </summary>
        public DataTable GetTerminales(SqlConnectionData connectionDataEurowinsys)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEurowinsys))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT * FROM FWORK", connection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Returns the USUARIOS rows whose terminal equals lcTerminal and whose ult_fecha is set.
        /// Rows with a NULL ult_fecha are left out, and an unknown terminal gives an empty table.
        /// </summary>
        public DataTable GetUsuarios(string lcTerminal, SqlConnectionData connectionDataComunes)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT * FROM USUARIOS WHERE terminal = @terminal and ult_fecha IS NOT NULL", connection))
                {
                    IDbDataParameter parameterCodigo = command.CreateParameter();
                    parameterCodigo.ParameterName = "@terminal";
                    parameterCodigo.Value = lcTerminal;
                    command.Parameters.Add(parameterCodigo);

                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Groups the listed companies by their cif and nombre pair and counts in occurences how
        /// many companies share each pair. For three companies where two share both cif and name,
        /// the result has two rows with counts 2 and 1. Companies with an empty cif or nombre are
        /// excluded, and NULL values also fail the != test.
        /// </summary>
        public DataTable GetNIFEmpresasCountedS50(SqlConnectionData connectionDataEjercicio, string empresas)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // empresas is placed verbatim inside IN (...), so it must be a non-empty,
                // comma-separated list of SQL literals such as "'001','002'"; an empty string
                // leaves IN () and the query fails.
                using (IDbCommand command = CommandFactory.GetDbCommand(@"SELECT cif, nombre, count(*) as occurences 
                                     FROM EMPRESA 
                                     WHERE cif != '' and nombre != '' and codigo IN (" + empresas + @") 
                                     GROUP BY cif, nombre
                                     HAVING COUNT(*) > 0", connection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    // Only Fill runs here, and it builds the columns, including the computed
                    // occurences, straight from the result set.
                    dataAdapter.Fill(dataSet);
                }
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Sets LAF_DIAG to 1 for the company with the given codigo and returns true. It returns
        /// true even when no row matches, because the affected-row count from ExecuteNonQuery is
        /// not checked.
        /// </summary>
        public bool SetCompanyAsDiagnosed(SqlConnectionData connectionDataEjercicio, string codEmpresa)
        {
            try
            {
                using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
                {
                    using (IDbCommand command = CommandFactory.GetDbCommand("UPDATE EMPRESA SET LAF_DIAG = 1 WHERE codigo = @codEmp", connection))
                    {
                        IDbDataParameter parameterEmp = command.CreateParameter();
                        parameterEmp.ParameterName = "@codEmp";
                        parameterEmp.Value = codEmpresa;
                        command.Parameters.Add(parameterEmp);

                        command.ExecuteNonQuery();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Only a SqlException with Number 207 becomes false. Every other exception,
                // including other SqlException numbers, is rethrown with a bare throw, which keeps
                // its original stack trace.
                if (ex is System.Data.SqlClient.SqlException && ((System.Data.SqlClient.SqlException)ex).Number == 207)
                {
                    return false;
                }

                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads LAF_DIAG for one company and converts it to bool. When no row matches,
        /// ExecuteScalar returns null, which passes the DBNull test, and Convert.ToBoolean(null)
        /// then gives false. A NULL column gives DBNull and so false, and a stored 1 gives true.
        /// </summary>
        public bool GetCompanyIsDiagnosed(SqlConnectionData connectionDataEjercicio, string codEmpresa)
        {
            try
            {
                using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
                {
                    using (IDbCommand command = CommandFactory.GetDbCommand("SELECT LAF_DIAG FROM EMPRESA WHERE codigo = @codEmp", connection))
                    {
                        IDbDataParameter parameterEmp = command.CreateParameter();
                        parameterEmp.ParameterName = "@codEmp";
                        parameterEmp.Value = codEmpresa;
                        command.Parameters.Add(parameterEmp);

                        object diagnosed = command.ExecuteScalar();
                        return diagnosed != DBNull.Value && Convert.ToBoolean(diagnosed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Same filter as in SetCompanyAsDiagnosed: SqlException number 207 reads as false,
                // and anything else is rethrown.
                if (ex is System.Data.SqlClient.SqlException && ((System.Data.SqlClient.SqlException)ex).Number == 207)
                {
                    return false;
                }

                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Works in two steps across two databases. It first reads, from the modulos table of the
        /// given database, the NOM_CONEX value of a FACTUCERT row that is both visible and
        /// installed. It then connects to the database named by that value and checks whether
        /// cfg_addon marks the company active. Returns false when the module row is missing or
        /// empty, or when the company has no row or its ACTIVAR is not 1.
        /// </summary>
        public bool GetCompanyFactucertActive(SqlConnectionData connectionDataComunes, string codEmpresa)
        {
            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                object result;

                // ExecuteScalar returns only the first column of the first row, so when several
                // module rows match, the first one the server returns is used.
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT NOM_CONEX FROM modulos WHERE NOMBRE = 'FACTUCERT' AND VISIBLE = 1 AND INSTALADO = 1", connection))
                {
                    result = command.ExecuteScalar();
                }

                // The cast to string expects NOM_CONEX to hold text; an empty value is treated the
                // same as a missing row.
                if (result != null && result != DBNull.Value && !String.IsNullOrEmpty((string)result))
                {
                    // The second connection data copies user name, password and server instance
                    // from connectionDataComunes and changes only the database, set to the trimmed
                    // NOM_CONEX value so surrounding spaces in the stored name do not reach the
                    // connection. It is created while the first connection is still held by the
                    // outer using block.
                    using (IDbConnection connectionFactucert = ConnectionFactory.GetDbConnection(new SqlConnectionData() { database = result.ToString().Trim(), userName = connectionDataComunes.userName, userPassword = connectionDataComunes.userPassword, serverInstance = connectionDataComunes.serverInstance }))
                    {
                        using (IDbCommand command = CommandFactory.GetDbCommand("SELECT ACTIVAR FROM cfg_addon WHERE EMPRESA = @codEmp AND SISTEMA = 1", connectionFactucert))
                        {
                            IDbDataParameter parameterEmp = command.CreateParameter();
                            parameterEmp.ParameterName = "@codEmp";
                            parameterEmp.Value = codEmpresa;
                            command.Parameters.Add(parameterEmp);

                            // result is reused for the second query; a missing company row yields
                            // null and falls through to false.
                            result = command.ExecuteScalar();

                            if (result != null && result != DBNull.Value && Convert.ToInt32(result) == 1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether MODRECTI holds at least one row: a COUNT(*) of 0 gives false, and
        /// anything above gives true. Errors reach the caller.
        /// </summary>
        public bool GetSerieFraModRecti(SqlConnectionData connectionDataEjercicio)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand(@"SELECT COUNT(*) FROM MODRECTI", connection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);

                    object result = command.ExecuteScalar();

                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as any of three checks finds an ADDONSEXT row for a given screen
        /// (PANTALLA) and class (CLASE) whose MODULO is not in SageModules. Once one check matches,
        /// the later queries are skipped, so false means all three counts were zero.
        /// </summary>
        public bool GetPersonalizacionesFacturasGrupo(SqlConnectionData connectionDataComunes, bool useNamespaceField)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                // When useNamespaceField is false, the NAMESPACE condition is dropped entirely and
                // the SQL never names that column. When it is true, the condition is prepended
                // with a trailing AND, giving "WHERE NAMESPACE = ... AND PANTALLA = ...". The
                // namespace here differs from the one used by the next two queries.
                using (IDbCommand command = CommandFactory.GetDbCommand(
                        @"SELECT COUNT(*) FROM ADDONSEXT WHERE " +
                        (useNamespaceField ? "NAMESPACE = 'sage.ew.docsven.Forms' AND " : "") +
                        "PANTALLA = 'VERFACT' AND CLASE = 'frmDocVentaFra' AND MODULO NOT IN (" + SageModules + ")", connectionComunes))
                {
                    // COUNT(*) always returns a single non-null value, so the direct int
                    // conversion always has a number to convert.
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }

                // Second check, with the same shape, for the CON_FACT screen and the frmImpAlb
                // class.
                using (IDbCommand command = CommandFactory.GetDbCommand(
                    @"SELECT COUNT(*) FROM ADDONSEXT WHERE " +
                    (useNamespaceField ? "NAMESPACE = 'sage.ew.docsven' AND " : "") +
                    "PANTALLA = 'CON_FACT' AND CLASE = 'frmImpAlb' AND MODULO NOT IN (" + SageModules + ")", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }

                // Third check: same class as the second but for the IMP_FACT screen; reached only
                // when the first two counts were zero.
                using (IDbCommand command = CommandFactory.GetDbCommand(
                    @"SELECT COUNT(*) FROM ADDONSEXT WHERE " +
                    (useNamespaceField ? "NAMESPACE = 'sage.ew.docsven' AND " : "") +
                    "PANTALLA = 'IMP_FACT' AND CLASE = 'frmImpAlb' AND MODULO NOT IN (" + SageModules + ")", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same early-return scheme as GetPersonalizacionesFacturasGrupo, checking the
        /// FACTUVEN, FACTCUO and REPEFAC screens with the FormListado class. When useNamespaceField
        /// is true, all three share one namespace.
        /// </summary>
        public bool GetPersonalizacionesFacturacionMasivaGrupo(SqlConnectionData connectionDataComunes, bool useNamespaceField)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand(
                        @"SELECT COUNT(*) FROM ADDONSEXT WHERE " +
                        (useNamespaceField ? "NAMESPACE = 'sage.ew.formul.Forms' AND " : "") +
                        "PANTALLA = 'FACTUVEN' AND CLASE = 'FormListado' AND MODULO NOT IN (" + SageModules + ")", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }

                using (IDbCommand command = CommandFactory.GetDbCommand(
                        @"SELECT COUNT(*) FROM ADDONSEXT WHERE " +
                        (useNamespaceField ? "NAMESPACE = 'sage.ew.formul.Forms' AND " : "") +
                        "PANTALLA = 'FACTCUO' AND CLASE = 'FormListado' AND MODULO NOT IN (" + SageModules + ")", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }

                using (IDbCommand command = CommandFactory.GetDbCommand(
                        @"SELECT COUNT(*) FROM ADDONSEXT WHERE " +
                        (useNamespaceField ? "NAMESPACE = 'sage.ew.formul.Forms' AND " : "") +
                        "PANTALLA = 'REPEFAC' AND CLASE = 'FormListado' AND MODULO NOT IN (" + SageModules + ")", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            // Reached only when all three counts were zero.
            return false;
        }

        /// <summary>
        /// Returns true when MODULOS has at least one row named ECONNECTOR, whatever its VISIBLE or
        /// INSTALADO values, unlike the module lookup in GetCompanyFactucertActive.
        /// </summary>
        public bool GetInstaladoAddonEConnector(SqlConnectionData connectionDataComunes)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT COUNT(*) FROM MODULOS WHERE NOMBRE = 'ECONNECTOR'", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same presence check as GetInstaladoAddonEConnector, for the XDIARIO module name.
        /// </summary>
        public bool GetInstaladoAddonXDiario(SqlConnectionData connectionDataComunes)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT COUNT(*) FROM MODULOS WHERE NOMBRE = 'XDIARIO'", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same check for the ECONNECT name. Matching is by equality, so rows named ECONNECTOR are
        /// not counted here.
        /// </summary>
        public bool GetInstaladoAddonEConnect(SqlConnectionData connectionDataComunes)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT COUNT(*) FROM MODULOS WHERE NOMBRE = 'ECONNECT'", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same check for the IMPDOCEXCEL module name.
        /// </summary>
        public bool GetInstaladoAddonExcel(SqlConnectionData connectionDataComunes)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT COUNT(*) FROM MODULOS WHERE NOMBRE = 'IMPDOCEXCEL'", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same check for the IMPASIVENCOM module name.
        /// </summary>
        public bool GetInstaladoAddonImpasivencom(SqlConnectionData connectionDataComunes)
        {
            using (IDbConnection connectionComunes = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT COUNT(*) FROM MODULOS WHERE NOMBRE = 'IMPASIVENCOM'", connectionComunes))
                {
                    int result = Convert.ToInt32(command.ExecuteScalar());

                    if (result > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether a table exists in the database named by connectionDataEurowinsys and,
        /// when lcField is given, whether that table has a column of that name. It first lists the
        /// table names from that database's INFORMATION_SCHEMA.TABLES, then loads only the column
        /// schema of the matching table.
        /// </summary>
        public bool Get_Tables_Fields(SqlConnectionData connectionDataEurowinsys, string lcTable, string lcField = "")
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEurowinsys))
            {
                // The database name is wrapped in brackets with each ']' doubled, so a name like
                // "a]b" becomes "[a]]b]". A null database falls back to "" and yields empty
                // brackets.
                using (IDbCommand command = CommandFactory.GetDbCommand(@"SELECT TABLE_NAME FROM" + "[" + (connectionDataEurowinsys.database ?? "").Replace("]", "]]") + "].INFORMATION_SCHEMA.TABLES", connection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }

                // Each listed table name is upper-cased, but lcTable is compared as passed. So
                // lcTable must already be upper case: "EMPRESA" can match, while "Empresa" never
                // does.
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].AsEnumerable().Where(x => x.Field<string>("TABLE_NAME").ToUpper() == lcTable).Any())
                {
                    var dataSetCols = new DataSet();
                    // WHERE 1=0 returns no rows, so only the column schema of lcTable is loaded.
                    // lcTable is spliced in as written, after it has matched a name in the listing
                    // above.
                    using (IDbCommand commandCols = CommandFactory.GetDbCommand(@"SELECT * FROM " + lcTable + " WHERE 1=0", connection))
                    {
                        var dataAdapterCols = CommandFactory.GetDbDataAdapter(commandCols);

                        dataAdapterCols.FillSchema(dataSetCols, SchemaType.Source);
                        dataAdapterCols.Fill(dataSetCols);
                    }

                    if (dataSetCols != null && dataSetCols.Tables[0].Columns.Count > 0)
                    {
                        // An empty lcField asks only whether the table exists, so any table with
                        // columns gives true.
                        if (String.IsNullOrEmpty(lcField))
                        {
                            return true;
                        }

                        else if (dataSetCols.Tables[0].Columns.Contains(lcField))
                        {
                            // Reached when the loaded schema has a column named lcField; otherwise
                            // control falls through to false.
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the cif of the company with the given codigo, with the same pattern as
        /// GetNombreEmpresaS50. It returns an empty string when no company matches, when the value
        /// is NULL, or when any error occurs.
        /// </summary>
        public string GetNIFEmpresaS50(string codigoEmpresa, SqlConnectionData connectionDataEjercicio)
        {
            try
            {
                var dataSet = new DataSet();

                using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
                {
                    using (IDbCommand command = CommandFactory.GetDbCommand("SELECT cif FROM EMPRESA WHERE codigo = @codigo", connection))
                    {
                        IDbDataParameter parameterCodigo = command.CreateParameter();
                        parameterCodigo.ParameterName = "@codigo";
                        parameterCodigo.Value = codigoEmpresa;
                        command.Parameters.Add(parameterCodigo);

                        var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                        dataAdapter.FillSchema(dataSet, SchemaType.Source);
                        dataAdapter.Fill(dataSet);
                    }
                }

                return dataSet.Tables[0].Rows[0][0].ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Finds the earliest successful ACTRESULT row whose COMUNES equals 'COMU' followed by the
        /// group's CODPRIPAL and whose VERDESTINO is at or above 50.7790.0, then returns its
        /// CREATED value. When no row matches, it returns DateTime.MaxValue, which compares later
        /// than any real date.
        /// </summary>
        public DateTime GetFechaInstalacion7790(string codigoGrupo, SqlConnectionData connectionDataEurowinsys)
        {
            var dataSet = new DataSet();

            using (IDbConnection connection = ConnectionFactory.GetDbConnection(connectionDataEurowinsys))
            {
                // For a CODPRIPAL of "0001", COMUNES must equal "COMU0001". Both sides get the
                // same Modern_Spanish_CS_AI collation, so the comparison runs under one rule set:
                // case-sensitive and accent-insensitive. VERDESTINO is compared and ordered as
                // text, and TOP 1 with ascending order picks the lowest qualifying value.
                using (IDbCommand command = CommandFactory.GetDbCommand("SELECT TOP 1 * FROM ACTRESULT WHERE COMUNES COLLATE Modern_Spanish_CS_AI = 'COMU' + (SELECT CODPRIPAL FROM GRUPOSEMP WHERE CODIGO = @codigo) COLLATE Modern_Spanish_CS_AI AND VERDESTINO >= '50.7790.0' AND CORRECTA = 1 ORDER BY VERDESTINO ASC", connection))
                {
                    IDbDataParameter parameterCodigo = command.CreateParameter();
                    parameterCodigo.ParameterName = "@codigo";
                    // A null codigoGrupo is sent as DBNull. Then the subquery finds no group, the
                    // concatenation is NULL, no row matches, and the method returns
                    // DateTime.MaxValue.
                    parameterCodigo.Value = (object)codigoGrupo ?? DBNull.Value;
                    command.Parameters.Add(parameterCodigo);

                    var dataAdapter = CommandFactory.GetDbDataAdapter(command);

                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }

                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    // CREATED is read from the single returned row; Convert.ToDateTime throws if
                    // it is NULL.
                    return Convert.ToDateTime(dataSet.Tables[0].Rows[0]["CREATED"]);
                }
            }

            return DateTime.MaxValue;
        }

        #region Privates

        /// <summary>
        /// Comma-separated list of quoted module names, spliced into NOT IN (...) by the ADDONSEXT
        /// queries so that add-on rows belonging to these modules are not counted. Each entry must
        /// stay a quoted SQL literal, with entries separated by commas.
        /// </summary>
        private string SageModules = "'AMORTIZA', 'FACTUCERT', 'IDATOS', 'IMEXASI', 'INFORAUT', 'LOTES', 'PORTALCLI', 'SERVICES', 'SNETWORK', 'COMUNICADOS', 'FABRICA', 'GAPED', 'GESTDOC', 'OFFLINE', 'SOCIEDAD', 'TPV', 'TUEFID', 'CONFIRMINR', 'ECONNECTOR', 'IMPDOCEXCEL', 'IMPTALLAS', 'LOTESINFOR', 'MULTISINCRO', 'REFERCLIENT', 'RMEDIDAS', 'LIMPIEZA', 'LOTESINF', 'MMEDIDAS', 'MULTSINC', 'REFERCLI', 'XDIARIO', 'CONFIRMING', 'ECONNECT', 'ENLACEA3', 'IMPALBEXCEL', 'IMPTALL', 'IMPASIVENCOM', 'COMPEXCEL', 'CLIBRES', 'RGPD'";

        #endregion Privates
    }
}
