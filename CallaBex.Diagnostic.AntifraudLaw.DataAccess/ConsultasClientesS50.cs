/*
 * Runs client checks against the CLIENTES table through the connection and command factories. Two
 * methods return DataTables for the caller to inspect, and one reduces a count to a yes or no
 * against a fixed threshold. Exclusion lists and extra filters are passed as raw SQL fragments and
 * concatenated into the queries, so callers supply them already formatted.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Data;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    public class ConsultasClientesS50
    {
        /// <summary>
        /// Threshold for GetCliSinNif: the result is true only above this count, so 11 matching
        /// clients gives true and 10 gives false.
        /// </summary>
        const int numRegistos = 10;

        /// <summary>
        /// Returns one row per non-empty cif with its count in occurences, so a value above 1 marks
        /// a tax id shared by several clients.
        /// </summary>
        public DataTable GetNIFClientesCountedS50(SqlConnectionData connectionDataEjercicio)
        {
            DataSet ds = new DataSet();

            using (IDbConnection oDbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand oDbCommand = CommandFactory.GetDbCommand(
                                                    "select cif, count(*) as occurences from clientes where cif != '' group by cif",
                                                    oDbConnection))
                {
                    CommandFactory.GetDbDataAdapter(oDbCommand).Fill(ds);
                }
            }

            return ds.Tables[0];
        }

        /// <summary>
        /// Lists the codes of non-cash clients (CONTADO = 0) whose NOMBRE2 is empty;
        /// lcCuentasExcluidas follows NOT IN and must be a parenthesized list.
        /// </summary>
        public DataTable GetRazonSocial(SqlConnectionData connectionDataEjercicio, string lcCuentasExcluidas)
        {
            DataSet ds = new DataSet();

            using (IDbConnection oDbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand oDbCommand = CommandFactory.GetDbCommand(
                                                    @"SELECT CODIGO
                                     FROM CLIENTES 
                                     WHERE NOMBRE2 = '' AND CONTADO = 0 AND CODIGO NOT IN " + lcCuentasExcluidas + " ",
                                                    oDbConnection))
                {
                    CommandFactory.GetDbDataAdapter(oDbCommand).Fill(ds);
                }
            }

            return ds.Tables[0];
        }

        /// <summary>
        /// SinRazonSocial is appended after the closing parenthesis of the WHERE condition, so it
        /// must start with its own connector such as AND or OR.
        /// </summary>
        public bool GetCliSinNif(SqlConnectionData connectionDataEjercicio, string lcCuentasExcluidas, string SinRazonSocial)
        {
            DataSet ds = new DataSet();

            using (IDbConnection oDbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // The LEFT JOIN keeps clients that have no MODIDFIS row; their ID_FISCAL is null,
                // so a foreign client without such a row fails the ID_FISCAL test and is not
                // counted.
                using (IDbCommand oDbCommand = CommandFactory.GetDbCommand(
                                                    @"SELECT COUNT(*)
                                     FROM CLIENTES 
                                     LEFT JOIN MODIDFIS m ON CLIENTES.CODIGO = m.CUENTA
                                     WHERE (((PAIS = '' OR PAIS = '034') OR (PAIS != '' AND PAIS != '034' AND (m.ID_FISCAL = 0 OR m.ID_FISCAL = 1))) 
                                             AND CIF = '' AND CONTADO = 0 AND CODIGO NOT IN " + lcCuentasExcluidas + @") 
                                           " + SinRazonSocial + " ", oDbConnection))
                {
                    CommandFactory.GetDbDataAdapter(oDbCommand).Fill(ds);

                    // The result comes from the scalar COUNT(*); a null or DBNull result falls
                    // through to false.
                    object count = oDbCommand.ExecuteScalar();
                    if (count != null &&
                            count != DBNull.Value &&
                                Convert.ToInt32(count) > numRegistos)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
