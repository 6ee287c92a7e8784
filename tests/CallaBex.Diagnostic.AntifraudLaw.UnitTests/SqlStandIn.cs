using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    /// <summary>
    /// Starts the SQL Server stand-in of stubs/SqlServer on a free port with a fresh data folder,
    /// and builds the databases of a script under Data/ through it.
    /// </summary>
    public sealed class SqlStandIn : IDisposable
    {
        public const string User = "sa";
        public const string Password = "Diagnostico1";
        private readonly Process _server;
        private readonly HashSet<string> _loaded = new HashSet<string>();
        public readonly string Server;

        public SqlStandIn()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = Path.GetDirectoryName(typeof(SqlStandIn).Assembly.Location);
            while (!File.Exists(Path.Combine(root, "CallaBex.Diagnostic.AntifraudLaw.slnx")))
                root = Path.GetDirectoryName(root);
            string data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Path.GetRandomFileName());
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(root, "stubs", "SqlServer", "bin", "SqlServerStandIn.dll")}\" {port} \"{data}\" {User} {Password}") { UseShellExecute = false, RedirectStandardOutput = true });
            Server = "127.0.0.1," + port;
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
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

        public void Dispose()
        {
            _server.Kill();
        }
    }

    [CollectionDefinition("SQL")]
    public class SqlCollection : ICollectionFixture<SqlStandIn> { }
}
