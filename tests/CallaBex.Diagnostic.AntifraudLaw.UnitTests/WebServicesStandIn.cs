using System.IO;
using System.Linq;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    /// <summary>
    /// The web services stand-in of stubs/WebServices, on the port that the DiagnosticsServicesUrl
    /// setting of the tests' App.config names.
    /// </summary>
    public sealed class WebServicesStandIn : StandInProcess
    {
        public readonly string Received = NewFolder("webstandin-");

        public WebServicesStandIn(string latestVersion, bool fail = false)
        {
            Start("WebServices", $"\"{Received}\" {latestVersion}" + (fail ? " fail" : ""), 18765);
        }

        /// <summary>The bodies received, in order, each after the path it was posted to.</summary>
        public string[] Posts => Directory.Exists(Received)
            ? Directory.GetFiles(Received).OrderBy(file => file).Select(file => Path.GetFileNameWithoutExtension(file).Substring(4) + " " + File.ReadAllText(file)).ToArray()
            : new string[0];
    }
}
