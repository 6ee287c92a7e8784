using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.Diagnostic.AntifraudLaw.UserControls;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    [Collection("SQL")]
    public class WizardTests
    {
        private readonly SqlStandIn _sql;

        public WizardTests(SqlStandIn sql)
        {
            _sql = sql;
            _sql.Load("S50.sql");
        }

        [Fact]
        public void ArgumentsAfterNoupdateBecomeParameters()
        {
            Settings.parametrosDiagnosticador.Clear();
            // Both "noupdate" entries are dropped. "suelto" has no "=" and is not kept. A value
            // with a space stays whole.
            Program.CargarParametros(new[] { "noupdate", "noupdate", "pathS50=/s50/Mi terminal", "VersionApp=APPS200", "suelto" });
            Assert.Equal(new[] { "pathS50=/s50/Mi terminal", "VersionApp=APPS200" }, Settings.parametrosDiagnosticador.Select(p => p.Key + "=" + p.Value));
            Settings.parametrosDiagnosticador.Clear();
        }

        [Fact]
        public void WelcomePresetsTheProductAndAsksForTheConditions()
        {
            using (WizardDriver wizard = new WizardDriver("VersionApp=APPS200"))
            {
                // The version parameter sets the product before any button is pressed.
                Assert.Equal(Settings.DiagnosticTargetProduct.Sage200, Settings.productoDiagnosticoDestino);
                Assert.False(wizard.Step<Button>("btn_Sage50").Visible);
                Assert.False(wizard.Step<Button>("btn_SageDespachos").Visible);

                // The conditions link opens a dialog, recorded by its title.
                wizard.Raise("linkLabel3_LinkClicked", null, null);
                // The conditions are not ticked, so the wizard stays on the welcome step and shows
                // the refusal.
                wizard.Next();
                Assert.IsType<PasoBienvenida>(wizard.Form.PasoActual);
                Assert.Equal(new[] { "Condiciones de uso", "Debe aceptar las condiciones de uso para continuar." }, wizard.Dialogs);
            }
            using (WizardDriver wizard = new WizardDriver("pathS50=/s50/terminal"))
            {
                Assert.Equal(Settings.DiagnosticTargetProduct.Sage50, Settings.productoDiagnosticoDestino);
                Assert.False(wizard.Step<Button>("btn_Sage200").Visible);
            }
            // With both parameters the version decides, and its button stays on show.
            using (WizardDriver wizard = new WizardDriver("pathS50=/s50/terminal", "VersionApp=APPS200"))
            {
                Assert.Equal(Settings.DiagnosticTargetProduct.Sage200, Settings.productoDiagnosticoDestino);
                Assert.True(wizard.Step<Button>("btn_Sage200").Visible);
                Assert.False(wizard.Step<Button>("btn_Sage50").Visible);
            }
        }

        [Fact]
        public void S200ConnectionRefusesWithoutTheLicenceLibraryAndListsNoCompany()
        {
            // The server is running, yet the connection is refused and the grid stays empty.
            DiagnosticsBizRuleS200.Instance.sqldatasource = _sql.Server;
            using (WizardDriver wizard = new WizardDriver("VersionApp=APPS200"))
            {
                ((PasoBienvenida)wizard.Form.PasoActual).chCondiciones.Checked = true;
                wizard.Next();

                Assert.IsType<PasoOpciones>(wizard.Form.PasoActual);
                Assert.Contains("No se encuentra ningún servidor de SQL con el nombre: " + _sql.Server, wizard.Dialogs);
                Assert.False(DiagnosticsBizRuleS200.Instance.IsConnect);
                Assert.Empty(wizard.Step<DataGridView>("gridEmpresa").Rows);
            }

            // A saved run of this installation can't be opened either: asking for it falls back
            // to a new diagnostic, with the server and database open to be typed.
            SavedResultsTests.DeleteSavedRuns();
            // Saved under S200's PathServer, so the run counts as this installation's.
            DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { SavedResultsTests.Result("Cálculo de proyectos", 0) }, DiagnosticsBizRuleS200.Instance.PathServer,
                new[] { new DiagnosticBase.SourceCompanyDataForTesting { grupoEmpresaS50 = _sql.Server, codigoEmpresa = "1", sqlDatabase = "S200DB" } });
            using (WizardDriver wizard = new WizardDriver("VersionApp=APPS200"))
            {
                ((PasoBienvenida)wizard.Form.PasoActual).chCondiciones.Checked = true;
                wizard.Next();
                // Asking for the saved run leaves radioButton1 checked again.
                wizard.Raise("radioButtons_Click", wizard.Step<RadioButton>("radioButton2"), EventArgs.Empty);

                Assert.True(wizard.Step<RadioButton>("radioButton1").Checked);
                Assert.False(DiagnosticsBizRuleS200.Instance.IsOldDiagnostic);
                Assert.True(wizard.Step<TextBox>("txtServidor").Enabled);
            }
            SavedResultsTests.DeleteSavedRuns();
        }

        [Fact]
        public void CompaniesStepRefusesToMixValidatedAndNonValidatedCompanies()
        {
            // The company recorded here shows as "Sí" in the third row of the grid.
            DiagnosticsValidatedCompanies.ValidateCompany("2025AA-01");
            using (WizardDriver wizard = new WizardDriver("pathS50=" + ChecksAgainstSqlTests.Terminal(_sql)))
            {
                ((PasoBienvenida)wizard.Form.PasoActual).chCondiciones.Checked = true;
                wizard.Next();
                DataGridView grid = wizard.Step<DataGridView>("gridEmpresa");
                // Four companies come from S50.sql; only the third is validated.
                Assert.Equal(new[] { "No", "No", "Sí", "No" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells["validada"].Value));

                foreach (int row in new[] { 1, 2, 3 })
                    wizard.Raise("dgvEmpresas_CellContentClick", grid, new DataGridViewCellEventArgs(0, row));
                wizard.Raise("dgvEmpresas_CellContentClick", grid, new DataGridViewCellEventArgs(0, 2));
                wizard.Raise("dgvEmpresas_CellContentClick", grid, new DataGridViewCellEventArgs(0, 1));

                // One refusal across all these clicks, and the validated company is never among
                // those selected.
                Assert.StartsWith("No puede seleccionar la empresa porque está Validada.", Assert.Single(wizard.Dialogs));
                Assert.Equal(new[] { "2024AA-01", "2024AA-02" }, DiagnosticsBizRuleS50.Instance.GetSelectedCompanies().Select(company => company.id));
            }
        }

        [Fact]
        public void TerminalThatIsNoS50TerminalIsRefusedEachTimeTheComboIsLeft()
        {
            // With no pathS50 parameter, the terminal is typed into the combo.
            using (WizardDriver wizard = new WizardDriver())
            {
                ((PasoBienvenida)wizard.Form.PasoActual).chCondiciones.Checked = true;
                wizard.Next();
                ComboBox terminal = wizard.Step<ComboBox>("cboTerminal");
                terminal.Text = Path.Combine(Path.GetTempPath(), "no-es-un-terminal");
                // Dialogs shown before this point are dropped, so only the refusals are counted.
                wizard.Dialogs.Clear();
                // Leaving twice gives the message twice: a refusal is not remembered.
                foreach (int leave in new[] { 1, 2 })
                {
                    CancelEventArgs e = new CancelEventArgs();
                    wizard.Raise("cboTerminal_Validating", terminal, e);
                    Assert.True(e.Cancel);
                }
                Assert.Equal(new[] { "La ruta introducida no corresponde a un terminal de Sage 50.", "La ruta introducida no corresponde a un terminal de Sage 50." }, wizard.Dialogs);
                // A refused path is never stored.
                Assert.Equal("", DiagnosticsBizRuleS50.Instance.PathSage50Terminal);
            }
        }

        [Fact]
        public void S50RunIsShownRowByRowAndOfferedAgainWithoutRunning()
        {
            SavedResultsTests.DeleteSavedRuns();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Rows list every result except Ignore ones. Under es-ES the regional settings check
            // is expected not to be among them.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                using (WizardDriver wizard = new WizardDriver("pathS50=" + ChecksAgainstSqlTests.Terminal(_sql)))
                {
                    ((PasoBienvenida)wizard.Form.PasoActual).chCondiciones.Checked = true;
                    wizard.Next();
                    // The first Next accepts the conditions; the second runs the diagnostic and
                    // shows its detail.
                    wizard.Next();

                    Assert.IsType<PasoDetalleAnalisis>(wizard.Form.PasoActual);
                    IList<DiagnosticResult> results = DiagnosticsBizRuleS50.Instance.GetResultsForSendingDiagnostics();
                    string[] rows = wizard.Step<DataGridView>("dgResult").Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells["analisis"].Value).ToArray();
                    Assert.Equal(results.Where(result => result.DiagnosticTestResult != TestResult.Ignore).Select(result => result.DiagnosticName), rows);
                    Assert.Contains("Varias empresas con mismo nombre y/o NIF", rows);
                    Assert.DoesNotContain("Configuración regional de Windows", rows);
                    // The run was saved to disk once.
                    Assert.Single(Directory.GetFiles(SavedResultsTests.BizRulesFolder, "LastDiagnosticSaved*.json"));

                    wizard.Back();
                    // Going back preselects the saved-run option, which offers this single run.
                    Assert.True(wizard.Step<RadioButton>("radioButton2").Checked);
                    Assert.Single(wizard.Step<ComboBox>("cboPreviousResults").Items);
                    wizard.Next();

                    Assert.Equal(rows, wizard.Step<DataGridView>("dgResult").Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells["analisis"].Value));
                    // Showing a saved run again does not write another file.
                    Assert.Single(Directory.GetFiles(SavedResultsTests.BizRulesFolder, "LastDiagnosticSaved*.json"));
                }
            }
            finally
            {
                // Restored in finally, since the culture belongs to the thread and other tests run
                // on it.
                Thread.CurrentThread.CurrentCulture = culture;
                SavedResultsTests.DeleteSavedRuns();
            }
        }

        [Fact]
        public void ResultDetailAndFullReportAreWrittenAsHtml()
        {
            SavedResultsTests.DeleteSavedRuns();
            string terminal = ChecksAgainstSqlTests.Terminal(_sql);
            DiagnosticResult duplicated = SavedResultsTests.Result("Varias empresas con mismo nombre y/o NIF", 20);
            duplicated.DiagnosticDescription = "Varias empresas con mismo nombre y/o NIF";
            duplicated.DiagnosticResultText = new List<IndividualTestResult> { new IndividualTestResult { _header = "", _body = "Existen empresas duplicadas." } };
            // Written before the wizard starts, with company group "0001" and code "02".
            DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(new[] { duplicated }, terminal, new[] { new DiagnosticBase.SourceCompanyDataForTesting { grupoEmpresaS50 = "0001", codigoEmpresa = "02" } });
            using (WizardDriver wizard = new WizardDriver("pathS50=" + terminal))
            {
                ((PasoBienvenida)wizard.Form.PasoActual).chCondiciones.Checked = true;
                wizard.Next();
                wizard.Next();
                DataGridView grid = wizard.Step<DataGridView>("dgResult");
                string htmlFile = Path.Combine(SavedResultsTests.BizRulesFolder, "HtmlResults", "ResultadoTest.htm");

                // Clicking the result column of row 0 writes that result's detail to
                // HtmlResults/ResultadoTest.htm.
                wizard.Raise("dgResult_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["resultado"].Index, 0));
                Assert.Contains("<div id=\"TituloAnalisis\">Varias empresas con mismo nombre y/o NIF</div>", File.ReadAllText(htmlFile));
                Assert.Contains("<p>Existen empresas duplicadas.</p>", File.ReadAllText(htmlFile));

                wizard.Raise("linkLabel1_LinkClicked", null, null);
                // The full report overwrites the same file. "Beta SL" is not among the company
                // data saved above.
                Assert.Contains("Grupo 0001 - Empresa 02 - Beta SL<br>", File.ReadAllText(htmlFile));
                // Each page written ends with one dialog, in the order the pages were written.
                Assert.Equal(new[] { "Asistente de diagnóstico Ley Antifraude - Varias empresas con mismo nombre y/o NIF", "Asistente de diagnóstico Ley Antifraude - Resultado del análisis" }, wizard.Dialogs);
            }
            SavedResultsTests.DeleteSavedRuns();
        }
    }
}
