/*
 * Reads the journal entries of the given companies that were created on or after an installation
 * date but still have an empty VALIDCHECK. The company filter arrives as raw SQL text and is
 * spliced into the query, while the date goes in as a bound parameter. The query, opened through
 * the connection and command factories, is filled into a DataSet, logged with its row count and
 * returned as the first table.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using CallaBex.Diagnostic.AntifraudLaw.LogWriterHelper;
using System;
using System.Data;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    public class ConsultasAsientosS50
    {
        /// <summary>
        /// lcWhere is placed right after IN, so the caller must pass a parenthesized list of
        /// company codes.
        /// </summary>
        public DataTable GetValidCheckEmpty(SqlConnectionData connectionDataEjercicio,
                                            DateTime fechaInstalacion7790, string lcWhere = "")
        {
            DataSet ds = new DataSet();
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("EMPRESA", typeof(string));
            dtResult.Columns.Add("REGISTRO", typeof(int));

            using (IDbConnection oDbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // Grouping by EMPRESA, NUMERO and VALIDCHECK collapses the several rows of one
                // entry, so each entry number of a company appears once.
                string sqlQueryToFill = @"SELECT EMPRESA, NUMERO, VALIDCHECK
                                    FROM ASIENTOS
                                    WHERE EMPRESA IN " + lcWhere + @" AND VALIDCHECK = '' 
                                    AND CREATED >= @fechaInstalacion
                                    GROUP BY EMPRESA, NUMERO, VALIDCHECK";

                using (IDbCommand oDbCommand = CommandFactory.GetDbCommand(sqlQueryToFill, oDbConnection))
                {
                    IDbDataParameter fechaParameter = oDbCommand.CreateParameter();
                    fechaParameter.ParameterName = "@fechaInstalacion";
                    fechaParameter.Value = fechaInstalacion7790;
                    oDbCommand.Parameters.Add(fechaParameter);

                    CommandFactory.GetDbDataAdapter(oDbCommand).Fill(ds);
                }

                // The log runs after the adapter has filled the DataSet, so Tables[0] exists and
                // its count is the grouped row count.
                LogWriterHelper.LogWriterHelper.WriteDebugLine("GetValidCheckEmpty Asientos: Query -> " + sqlQueryToFill + " / Results found: " + ds.Tables[0].Rows.Count);
            }

            return ds.Tables[0];
        }
    }
}
