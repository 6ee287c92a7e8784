/*
 * Runs caller-supplied SQL text unchanged on the given connection and returns the first result
 * table, disposing the command and connection once the fill ends.
 */
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    public sealed class ConsultasGenericas
    {
        #region Public methods
        public DataTable Consultar(SqlConnectionData connectionData, string sqlQuery)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand(sqlQuery, dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            // A statement that returns no result set leaves Tables empty, so this index throws.
            return dataSet.Tables[0];
        }
        #endregion
    }
}
