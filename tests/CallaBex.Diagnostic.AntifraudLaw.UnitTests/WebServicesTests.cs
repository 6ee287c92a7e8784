using System.Collections.Generic;
using System.IO;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    [Collection("SQL")]
    public class WebServicesTests
    {
        private readonly SqlStandIn _sql;

        public WebServicesTests(SqlStandIn sql)
        {
            _sql = sql;
            // The fixture is shared by the collection, so the script runs only once.
            _sql.Load("S50.sql");
        }

        private static readonly DiagnosticResult[] Results = { SavedResultsTests.Result("Serie de facturas", 160), SavedResultsTests.Result("Versión", 0) };

        [Fact]
        public void RunIsPostedWithItsResultsAndGlobalResult()
        {
            // Cleared so the global result comes out as Error, not Validated.
            DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = false;
            using (WebServicesStandIn service = new WebServicesStandIn("50.7790.0"))
            {
                List<string> errors = new List<string>();
                Assert.True(DiagnosticsSavedResultsManager.SendDiagnosticsWebservice(Results, () => "LIC-1", () => "CLI-1", () => false, errors.Add));

                string post = Assert.Single(service.Posts);
                Assert.StartsWith("_WS_verifactu_analisis_ {", post);
                Assert.Contains("\"LicenciaProducto\":\"LIC-1\"", post);
                Assert.Contains("\"DiagnosticName\":\"Serie de facturas\"", post);
                // Severity 160 alone is above 150, so the global result is Error.
                Assert.Contains("\"ResultadoGlobalDiagnostico\":\"Error\"", post);
                // Nothing reaches the error callback when the post succeeds.
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void FailedPostSendsAnErrorReportAndTellsTheCaller()
        {
            using (WebServicesStandIn service = new WebServicesStandIn("50.7790.0", fail: true))
            {
                List<string> errors = new List<string>();
                Assert.False(DiagnosticsSavedResultsManager.SendDiagnosticsWebservice(Results, () => "LIC-1", () => "", () => false, errors.Add));

                // After the failed post comes a second one, the error report.
                Assert.Equal(2, service.Posts.Length);
                // The report carries the licence even though the client callback returns an empty
                // string.
                Assert.StartsWith("_WS_errores_ {\"Producto\":\"Verifactu\",\"LicenciaProducto\":\"LIC-1\",\"Error\":\"Error genérico al enviar datos del Diagnostico: ", service.Posts[1]);
                Assert.StartsWith("Error en el registro de los datos del diagnostico.", Assert.Single(errors));
            }
        }
    
        [Fact]
        public void VersionCheckFailsOnlyWhenTheServiceReportsANewerVersionThanTheInstalledLibrary()
        {
            string terminal = ChecksAgainstSqlTests.Terminal(_sql);
            Directory.CreateDirectory(Path.Combine(terminal, "librerias"));
            // An assembly of version 1.0.0.0 stands for the installed functions library.
            File.Copy(typeof(DiagnosticsBizRuleS50).Assembly.Location, Path.Combine(terminal, DiagnosticsBizRuleS50.FunctionsLibrary));
            DiagnosticsBizRuleS50.Instance.PathSage50Terminal = terminal;

            // Equal versions pass. Only a newer version reported by the service is an Error.
            Assert.Equal(TestResult.Error, VersionCheck("1.0.1"));
            Assert.Equal(TestResult.OK, VersionCheck("1.0.0"));
        }

        private TestResult VersionCheck(string latestVersion)
        {
            // Disposed after each check, so the fixed port is free for the next instance.
            using (new WebServicesStandIn(latestVersion))
                return ChecksAgainstSqlTests.Named(ChecksAgainstSqlTests.RunS50(_sql), "Última versión de Sage 50 instalada").DiagnosticTestResult;
        }
    }
}
