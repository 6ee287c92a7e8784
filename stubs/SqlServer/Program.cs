// Stand-in for SQL Server, which cannot run here: a small TDS listener on 127.0.0.1 that accepts
// one SQL login and hands every statement to SQLite, one file per database in a data folder.
// Usage: dotnet SqlServerStandIn.dll <port> <data folder> <user> <password>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Uso: SqlServerStandIn <puerto> <carpeta de datos> <usuario> <contraseña>");
                return 2;
            }
            SqliteDatabases databases = new SqliteDatabases(Directory.CreateDirectory(args[1]).FullName);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Escuchando en 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, databases, args[2], args[3]).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
