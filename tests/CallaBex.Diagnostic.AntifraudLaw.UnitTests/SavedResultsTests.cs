using System.Collections.Generic;
using System.IO;
using System.Linq;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    public class SavedResultsTests
    {
        /// <summary>
        /// Saved runs are read and written beside the BizRules assembly, a folder every test here
        /// shares.
        /// </summary>
        internal static string BizRulesFolder => Path.GetDirectoryName(typeof(DiagnosticsSavedResultsManager).Assembly.Location);

        /// <summary>
        /// Clears every saved run, so a test starts from none. Other tests use the same folder.
        /// </summary>
        internal static void DeleteSavedRuns()
        {
            foreach (string file in Directory.GetFiles(BizRulesFolder, "LastDiagnosticSaved*.json"))
                File.Delete(file);
        }

        internal static DiagnosticResult Result(string name, int severity)
        {
            // Any severity above 0 makes the result an Error; 0 is OK.
            return new DiagnosticResult { DiagnosticName = name, DiagnosticSeverityValue = severity, DiagnosticTestResult = severity > 0 ? TestResult.Error : TestResult.OK };
        }

        private static List<DiagnosticBase.SourceCompanyDataForTesting> Companies(string code)
        {
            return new List<DiagnosticBase.SourceCompanyDataForTesting> { new DiagnosticBase.SourceCompanyDataForTesting { codigoEmpresa = code, grupoEmpresaS50 = "0001" } };
        }

        [Fact]
        public void SavedRunsAreListedByInstallationNewestFirstKeptToTenAndLoadedAgain()
        {
            DeleteSavedRuns();
            // ResultsHaveBeenValidated is static and another test may leave it true, which would
            // change the saved descriptions.
            DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = false;
            // Saved first, so the other terminal's run is the oldest file when the limit is
            // reached.
            Assert.True(DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { Result("antigua", 0) }, "/otro/terminal", Companies("09")));
            for (int i = 0; i < 9; i++)
                Assert.True(DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { Result("correcta", 0) }, "/s50/terminal", Companies("01")));
            // "/S50/terminal" differs from "/s50/terminal" only in case and is listed as the same
            // installation.
            Assert.True(DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { Result("fallida", 160) }, "/S50/terminal", Companies("02")));

            // Eleven saves leave 10 files. The one dropped is the oldest, that of
            // "/otro/terminal".
            Assert.Equal(10, Directory.GetFiles(BizRulesFolder, "LastDiagnosticSaved*.json").Length);
            Assert.Null(DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable("/otro/terminal")?.FirstOrDefault());

            IList<string> runs = DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable("/s50/terminal");
            Assert.Equal(10, runs.Count);
            // Newest first: the last save, severity 160, is described as not prepared.
            Assert.EndsWith(" - Resultado: Instalación no preparada", runs[0]);
            Assert.EndsWith(" - Resultado: Instalación preparada", runs[1]);

            // The run to load is chosen by its description as listed.
            DiagnosticsSavedResultsManager.ChosenPreviousResult = runs[0];
            Assert.True(DiagnosticsSavedResultsManager.LoadSingleDiagnostic(out IList<DiagnosticResult> results, out IList<DiagnosticBase.SourceCompanyDataForTesting> companies));
            Assert.Equal("fallida", results.Single().DiagnosticName);
            Assert.Equal("02", companies.Single().codigoEmpresa);

            // One more save drops the oldest file again, now one of "/s50/terminal". That leaves 1
            // and 9.
            Assert.True(DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { Result("otra", 0) }, "/otro/terminal", Companies("09")));
            Assert.Single(DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable("/otro/terminal"));
            Assert.Equal(9, DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable("/s50/terminal").Count);
            DeleteSavedRuns();
        }

        [Fact]
        public void GlobalResultFailsOnlyAboveASeverityOf150AndIsValidatedOnceValidated()
        {
            DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = false;
            // Severities add up: 100 + 50 = 150 is still OK, and 100 + 60 = 160 is an Error.
            Assert.Equal(TestResult.OK, DiagnosticsSavedResultsManager.GetGlobalResult(new[] { Result("a", 100), Result("b", 50) }));
            Assert.Equal(TestResult.Error, DiagnosticsSavedResultsManager.GetGlobalResult(new[] { Result("a", 100), Result("b", 60) }));
            // Once validated, even severity 160 gives Validated.
            DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = true;
            Assert.Equal(TestResult.Validated, DiagnosticsSavedResultsManager.GetGlobalResult(new[] { Result("a", 160) }));

            // A saved run loaded after a validated one is judged on its own.
            DeleteSavedRuns();
            // Saved while the flag is still set, so this run is described as validated.
            DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { Result("validada", 160) }, "/s50/terminal", Companies("01"));
            DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = false;
            DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { Result("fallida", 160) }, "/s50/terminal", Companies("02"));
            IList<string> runs = DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable("/s50/terminal");
            // The validated run is loaded first. The Error below shows its state does not carry
            // over to the next load.
            foreach (string run in new[] { " - Resultado: Instalación validada", " - Resultado: Instalación no preparada" })
            {
                DiagnosticsSavedResultsManager.ChosenPreviousResult = runs.Single(description => description.EndsWith(run));
                Assert.True(DiagnosticsSavedResultsManager.LoadSingleDiagnostic(out IList<DiagnosticResult> results, out _));
            }
            Assert.Equal(TestResult.Error, DiagnosticsSavedResultsManager.GetGlobalResult(new[] { Result("fallida", 160) }));
            // Cleared so the static flag doesn't reach other tests.
            DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = false;
            DeleteSavedRuns();
        }
    }
}
