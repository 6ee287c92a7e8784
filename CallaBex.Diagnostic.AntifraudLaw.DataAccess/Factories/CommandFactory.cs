/*
 * Creates SQL Server commands and data adapters behind the ADO.NET interfaces; inputs are cast
 * with as, so other connection or command types arrive as null.
 */
using System.Data;
using System.Data.SqlClient;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories
{
    internal static class CommandFactory
    {
        internal static IDbCommand GetDbCommand(string commandText, IDbConnection connection)
        {
            return new SqlCommand(commandText, connection as SqlConnection);
        }

        internal static IDbDataAdapter GetDbDataAdapter(IDbCommand command)
        {
            return new SqlDataAdapter(command as SqlCommand);
        }
    }
}
