using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    /// <summary>
    /// The SQL Server stand-in of stubs/SqlServer with a fresh data folder; it builds the databases
    /// of a script under Data/ through it.
    /// </summary>
    public sealed class SqlStandIn : StandInProcess
    {
        public const string User = "sa";
        public const string Password = "Diagnostico1";
        private readonly HashSet<string> _loaded = new HashSet<string>();
        public readonly string Server;

        public SqlStandIn()
        {
            Start("SqlServer", $"\"{NewFolder("sqlstandin-")}\" {User} {Password}");
            Server = "127.0.0.1," + Port;
        }

        /// <summary>
        /// Runs a script, once, whose "-- database NAME" lines create and choose the database that
        /// the statements after them go to.
        /// </summary>
        public void Load(string script)
        {
            if (!_loaded.Add(script))
                return;
            string database = "master";
            foreach (string block in Regex.Split(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(SqlStandIn).Assembly.Location), "Data", script)), @"^-- database (\w+)\s*$", RegexOptions.Multiline))
            {
                if (Regex.IsMatch(block, @"^\w+$"))
                {
                    Execute("master", "CREATE DATABASE " + block);
                    database = block;
                }
                else if (block.Trim().Length > 0)
                {
                    Execute(database, block);
                }
            }
        }

        public void Execute(string database, string sql)
        {
            using (SqlConnection connection = new SqlConnection($"Server={Server};Database={database};User Id={User};Password={Password};Pooling=false"))
            {
                connection.Open();
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }

    [CollectionDefinition("SQL")]
    public class SqlCollection : ICollectionFixture<SqlStandIn> { }
}
