/*
 * Lets the user choose which Sage product the diagnosis targets and stores that choice in the
 * shared Settings.productoDiagnosticoDestino. On load, launch parameters in
 * Settings.parametrosDiagnosticador can hide the buttons for the other products and preselect one.
 * The three click handlers mark the chosen button with a light-gray border and the other two with
 * white. The two link labels open a terms dialog and an external web page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.S50.WizardBase.UserControls;

namespace CallaBex.Diagnostic.AntifraudLaw.UserControls
{
    public partial class PasoBienvenida : WizardBaseUserControl
    {
        public PasoBienvenida()
        {
            InitializeComponent();
        }

        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The dialog is modal, so Dispose runs only after the user closes it. A form shown
            // with ShowDialog is not disposed when it closes, so it has to be disposed here.
            eula eula = new eula();
            eula.ShowDialog();
            eula.Dispose();
        }

        private void PasoBienvenida_Load(object sender, EventArgs e)
        {
            if (Settings.parametrosDiagnosticador.ContainsKey("pathS50"))
            {
                this.btn_Sage200.Visible = false;
                this.btn_SageDespachos.Visible = false;
                // Only Visible changes on the Sage 200 button, so its designer position is still
                // there to copy. The Sage 50 button moves from (77,134) to (298,134), the middle
                // slot the hidden button leaves free.
                this.btn_Sage50.Location = new Point(btn_Sage200.Location.X, btn_Sage200.Location.Y);
                Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage50;
            }
            // Runs after the pathS50 check, so when both parameters are present this branch
            // decides which button stays visible, showing it again, and which product is set. Any
            // VersionApp value other than "APPS200" selects DESPACHOS.
            if(Settings.parametrosDiagnosticador.ContainsKey("VersionApp"))
            {
                if (Settings.parametrosDiagnosticador["VersionApp"] == "APPS200")
                {
                    this.btn_Sage50.Visible = false;
                    this.btn_SageDespachos.Visible = false;
                    this.btn_Sage200.Visible = true;
                    Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage200;
                }
                else
                {
                    this.btn_Sage50.Visible = false;
                    this.btn_Sage200.Visible = false;
                    this.btn_SageDespachos.Visible = true;
                    this.btn_SageDespachos.Location = new Point(btn_Sage200.Location.X, btn_Sage200.Location.Y);
                    Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.SageDespachos;
                }
            }
            // Replays the click handler for the product chosen so far, so the preselected button
            // gets its highlight. The handlers read neither sender nor e. If the product matches
            // none of the three, all buttons keep the LightGray border set in the designer.
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
                btn_Sage50_Click(null, null);
            else if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage200)
                btn_Sage200_Click(null, null);
            else if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.SageDespachos)
                btn_SageDespachos_Click(null,null);
            this._Titulo = "";
        }

        /// <summary>
        /// Each of the three handlers follows the same pattern: give its own button the light-gray
        /// border, give the other two white, and record its product.
        /// </summary>
        private void btn_Sage50_Click(object sender, EventArgs e)
        {
            this.btn_Sage50.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.btn_Sage200.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_SageDespachos.FlatAppearance.BorderColor = System.Drawing.Color.White;
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage50;
            // Refresh forces an immediate repaint, so the new border colours show at once.
            this.Refresh();
        }

        private void btn_Sage200_Click(object sender, EventArgs e)
        {
            this.btn_Sage50.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Sage200.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.btn_SageDespachos.FlatAppearance.BorderColor = System.Drawing.Color.White;
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage200;
            this.Refresh();
        }

        private void btn_SageDespachos_Click(object sender, EventArgs e)
        {
            this.btn_Sage50.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Sage200.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_SageDespachos.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.SageDespachos;
            this.Refresh();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes the web address to Process.Start, which opens the page outside the
            // application.
            System.Diagnostics.Process.Start("https://www.softwarehouse.example/es-es/certificacion-software/antifraude/");
        }
    }

}
