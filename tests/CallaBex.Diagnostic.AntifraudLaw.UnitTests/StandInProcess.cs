using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    /// <summary>
    /// Starts a stand-in of stubs/ on a port of 127.0.0.1, a free one unless given, and stops it
    /// when disposed.
    /// </summary>
    public abstract class StandInProcess : IDisposable
    {
        private Process _process;
        protected int Port { get; private set; }

        protected void Start(string name, string arguments, int port = 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = Path.GetDirectoryName(typeof(StandInProcess).Assembly.Location);
            while (!File.Exists(Path.Combine(root, "CallaBex.Diagnostic.AntifraudLaw.slnx")))
                root = Path.GetDirectoryName(root);
            string program = Path.Combine(root, "stubs", name, "bin", name + "StandIn.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" {Port} {arguments}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Each stand-in writes a line once it listens; a connection made any sooner can upset it.
            _process.StandardOutput.ReadLine();
        }

        protected static string NewFolder(string prefix) => Path.Combine(Path.GetTempPath(), prefix + Path.GetRandomFileName());

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
