/*
 * Reads licence values, module lists, print settings, company options and VARIABLE flags from the
 * shared database. Every method stands alone: it opens its own connection from ConnectionFactory,
 * builds the command with CommandFactory and fills a new DataSet through the adapter. It then
 * returns the first table, a list filtered in memory, or a boolean taken from a scalar. The class
 * keeps no fields, so calls can come in any order. The lcWhere and lcCampos arguments are pasted
 * into the SQL text unchanged, so lcWhere must already be a parenthesised list such as
 * ('001','002') and lcCampos a comma-separated column list.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    public class ConsultasCodComS50
    {
        #region Public methods

        /// <summary>
        /// Returns every CODCOM row with licencia, clave and clave2 exactly as stored; an empty
        /// CODCOM still yields a table with those columns and no rows.
        /// </summary>
        public DataTable GetDatosLicenciaEncriptadosS50(SqlConnectionData connectionDataComunes)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT licencia, clave, clave2 FROM CODCOM", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Lists the name, library and class of the visible modules whose tipo is 3 or 6.
        /// </summary>
        public DataTable GetModulosPersonalizados(SqlConnectionData connectionDataComunes)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT nombre, libreria, clase 
                                    FROM MODULOS 
                                    WHERE (tipo = 3 OR tipo = 6) AND VISIBLE = 1", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(selectCommand);
                    // FillSchema copies the source schema, such as column types and any primary
                    // key, into the table before the rows arrive, so the returned table carries
                    // those constraints along with the data.
                    dataAdapter.FillSchema(dataSet, SchemaType.Source);
                    dataAdapter.Fill(dataSet);
                }
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Returns the empresa and fichero of type 4 REPLAN entries for the listed companies,
        /// leaving out ID 4 and the FACTUVEN file, sorted by company.
        /// </summary>
        public DataTable GetImpresionPersonalizada(SqlConnectionData connectionDataComunes, string lcWhere)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT empresa, fichero
                                     FROM REPLAN 
                                     WHERE EMPRESA IN {lcWhere} AND ID <> 4 AND TIPO = 4 AND FICHERO <> 'FACTUVEN'
                                     ORDER BY EMPRESA ", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            return dataSet.Tables[0];
        }
        
        /// <summary>
        /// Returns the codes of the listed companies whose option 9020 has estado true; the list is
        /// empty when no OPCEMP rows match.
        /// </summary>
        public List<string> GetSerieFactura(SqlConnectionData connectionDataComunes, string lcWhere)
        {
            List<string> results = new List<string>();
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT empresa, estado
                                     FROM OPCEMP 
                                     WHERE EMPRESA IN {lcWhere} AND TIPO_OPC = 9020
                                     ORDER BY EMPRESA ", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
            {
                // The lower-case names from the SELECT still resolve here because DataTable column
                // lookups fall back to a case-insensitive match. Example: rows (001, true) and
                // (002, false) give ["001"].
                results = dataSet.Tables[0].AsEnumerable().Where(x => x.Field<bool>("ESTADO") == true).Select(x => x.Field<string>("EMPRESA")).ToList();
            }

            return results;
        }

        /// <summary>
        /// True when at least one LETRAS row has FACT_RECT = 1; the count comes from ExecuteScalar,
        /// and a null or DBNull scalar counts as false.
        /// </summary>
        public bool GetLetrasFraRectifi(SqlConnectionData connectionDataComunes, string lcWhere = "")
        {
            List<string> results = new List<string>();
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT COUNT(*)
                                     FROM LETRAS 
                                     WHERE FACT_RECT = 1", dbConnection))
                {
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
                    var result = selectCommand.ExecuteScalar();

                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The count covers rows matching either condition, and the result is true only when it is
        /// exactly 2, for instance one WL_DTS_LANZADO row holding .T. plus one WN_DTS_TIPO row
        /// containing 1; counts of 1 or 3 both give false.
        /// </summary>
        public bool GetVariablesSoloContaS50(SqlConnectionData connectionDataComunes)
        {
            DataSet dataSet = new DataSet();

            string query = $@"SELECT COUNT(*)
                                     FROM VARIABLE
                                     WHERE (TIPO = 'L' AND UPPER(VARIABLE) = 'WL_DTS_LANZADO' AND VALOR LIKE '%.T.%')
                                        OR (TIPO = 'I' AND UPPER(VARIABLE) = 'WN_DTS_TIPO' AND VALOR LIKE '%1%')";

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand(query, dbConnection))
                {
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
                    var result = selectCommand.ExecuteScalar();

                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) == 2)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// CASE EXISTS always yields a single 1 or 0, so the result is true exactly when some
        /// WL_GESTCOMERCIAL variable, in any letter case, has a value containing .T.
        /// </summary>
        public bool GetVariablesGestionComercialS50(SqlConnectionData connectionDataComunes)
        {
            DataSet dataSet = new DataSet();

            string query = $@"SELECT CASE
                                        WHEN EXISTS(SELECT VARIABLE, VALOR
                                                            FROM VARIABLE
                                                            WHERE UPPER(VARIABLE) = 'WL_GESTCOMERCIAL' AND VALOR LIKE '%.T.%'
                                          ) THEN 1 ELSE 0 END";

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand(query, dbConnection))
                {
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
                    var result = selectCommand.ExecuteScalar();

                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) == 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Selects the caller's columns from CODCOM and returns the first row's values as strings
        /// in column order.
        /// </summary>
        public List<string> GetDatosCamposS50(SqlConnectionData connectionDataComunes, string lcCampos)
        {
            DataSet dataSet = new DataSet();
            List<string> results = new List<string>();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT {lcCampos} FROM CODCOM", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            // With no CODCOM rows the list stays empty; with several rows only the first is read,
            // and without ORDER BY the database decides which row comes first.
            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
            {
                var dataRow = dataSet.Tables[0].Rows[0];

                foreach (DataColumn column in dataSet.Tables[0].Columns)
                {
                    if (!results.Contains(column.ColumnName))
                    {
                        // A DBNull value becomes an empty string through ToString, so nulls still
                        // take a slot in the list.
                        results.Add(dataRow[column].ToString());
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns true when at least one matching WL_CONCEPTOSFACTURABLES row exists.
        /// </summary>
        public bool GetVariablesServFacturablesS50(SqlConnectionData connectionDataComunes)
        {
            DataSet dataSet = new DataSet();

            string query = $@"SELECT COUNT(*)
                                     FROM VARIABLE
                                     WHERE UPPER(VARIABLE) = 'WL_CONCEPTOSFACTURABLES' AND VALOR LIKE '%.T.%'";

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand(query, dbConnection))
                {
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
                    var result = selectCommand.ExecuteScalar();

                    // The null and DBNull checks keep a DBNull scalar out of Convert.ToInt32,
                    // which cannot convert it.
                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) >= 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public ConsultasCodComS50() { }
        #endregion
    }
}
