using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.Diagnostic.AntifraudLaw.UserControls;
using CallaBex.S50.WizardBase;
using CallaBex.S50.WizardBase.UserControls;

namespace CallaBex.Diagnostic.AntifraudLaw
{
    /// <summary>
    /// The wizard: the welcome step, the installation and companies step and the results step, each
    /// created when it is shown. Going from the companies to the results runs the checks, or loads
    /// the saved run that was chosen.
    /// </summary>
    public class FrmAsistente : WizardBaseForm
    {
        /// <summary>
        /// The progress label and bar are placed in the button panel by the constructor. The bar
        /// stays hidden except while checks run.
        /// </summary>
        private readonly Label lblProgreso = new Label { Location = new Point(12, 4), Size = new Size(530, 18) };
        private readonly ProgressBar pbProgreso = new ProgressBar { Location = new Point(12, 24), Size = new Size(530, 12), Visible = false };
        /// <summary>
        /// This stays within 0 to 2 because Back is disabled on the first step and Next on the
        /// last.
        /// </summary>
        private int _paso;

        public FrmAsistente()
        {
            Text = "Asistente de diagnóstico Ley Antifraude";
            pnlBotones.Controls.AddRange(new Control[] { lblProgreso, pbProgreso });
            btnAnterior.Click += (sender, e) => Mostrar(_paso - 1);
            btnSiguiente.Click += btnSiguiente_Click;
            btnCancelar.Click += (sender, e) => Close();
            Mostrar(0);
        }

        private void Mostrar(int paso)
        {
            _paso = paso;
            // A new step control is created on every move. Anything held only inside a step
            // control is lost on Back or Next, while the chosen product survives in Settings.
            MostrarPaso(paso == 0 ? new PasoBienvenida() : paso == 1 ? (WizardBaseUserControl)new PasoOpciones() : new PasoDetalleAnalisis());
            btnAnterior.Enabled = paso > 0;
            btnSiguiente.Enabled = paso < 2;
        }

        private void btnSiguiente_Click(object sender, EventArgs e)
        {
            // This cast holds because step 0 is always a PasoBienvenida.
            if (_paso == 0 && !((PasoBienvenida)PasoActual).chCondiciones.Checked)
            {
                MessageBox.Show(this, "Debe aceptar las condiciones de uso para continuar.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (_paso == 1 && !PrepararResultados())
                return;
            Mostrar(_paso + 1);
        }

        /// <summary>
        /// Hands the results of the chosen companies to the product's business class: those of the
        /// saved run, or those of a new run, which is then saved and sent.
        /// </summary>
        private bool PrepararResultados()
        {
            // Any product other than Sage50, including SageDespachos, goes through the S200
            // business class.
            bool s50 = Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50;
            DiagnosticsBizRuleS50 negocioS50 = DiagnosticsBizRuleS50.Instance;
            DiagnosticsBizRuleS200 negocioS200 = DiagnosticsBizRuleS200.Instance;
            List<DiagnosticBase.SourceCompanyDataForTesting> empresas = s50 ? negocioS50.GetSelectedCompanies() : negocioS200.GetSelectedCompanies();
            if (empresas.Count == 0)
            {
                MessageBox.Show(this, "Debe seleccionar al menos una empresa para realizar el diagnóstico.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            IList<DiagnosticResult> resultados;
            if (DiagnosticsSavedResultsManager.LoadPreviousResults)
            {
                if (!DiagnosticsSavedResultsManager.LoadSingleDiagnostic(out resultados, out _))
                {
                    MessageBox.Show(this, "No se pudo cargar el diagnóstico elegido.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                // The validation state is recorded before the run, so it goes with the results
                // that are saved next.
                DiagnosticsSavedResultsManager.ResultsHaveBeenValidated = s50 ? negocioS50.CompaniesHaveBeenValidated() : negocioS200.CompaniesHaveBeenValidated();
                Cursor = Cursors.WaitCursor;
                // The checks run on the UI thread, which is why MostrarProgreso refreshes its
                // controls itself instead of waiting for the message loop.
                btnAnterior.Enabled = btnSiguiente.Enabled = false;
                pbProgreso.Visible = true;
                resultados = s50
                    ? new DiagnosticsManagerS50(negocioS50.SqlServer, negocioS50.SqlUser, negocioS50.SqlPassword, empresas, MostrarProgreso).RunDiagnostics()
                    : new DiagnosticsManagerS200(negocioS200.sqldatasource, negocioS200.UserSql, negocioS200.PassUserSql, empresas, MostrarProgreso).RunDiagnostics();
                pbProgreso.Visible = false;
                lblProgreso.Text = "";
                Cursor = Cursors.Default;
                // Results are written to disk before they are sent. A send error only shows a
                // message through MostrarError.
                DiagnosticsSavedResultsManager.SaveDiagnosticsToDisk(resultados, s50 ? negocioS50.PathSage50Terminal : negocioS200.PathServer, empresas);
                if (s50)
                    DiagnosticsSavedResultsManager.SendDiagnosticsWebservice(resultados, () => DiagnosticsBizRuleS50.NumeroLicenciaS50, null, null, MostrarError);
                else
                    DiagnosticsSavedResultsManager.SendDiagnosticsWebservice(resultados, negocioS200.GetIdInstalacion, negocioS200.GetCustomerCode, negocioS200.GetEsLicenciaInterna, MostrarError);
            }

            if (s50)
                negocioS50.SetResults(resultados);
            else
                negocioS200.SetResults(resultados);
            return true;
        }

        private void MostrarProgreso(string estado, int porcentaje)
        {
            lblProgreso.Text = estado;
            // Values above 100 are capped here. Negative values are not caught, and
            // ProgressBar.Value throws for anything below its minimum of 0.
            pbProgreso.Value = Math.Min(porcentaje, 100);
            lblProgreso.Refresh();
            pbProgreso.Refresh();
        }

        private void MostrarError(string mensaje)
        {
            MessageBox.Show(this, mensaje, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
