// Stand-in for the maker's wizard library (CallaBex.S50.WizardBase), which cannot be had here: a
// host form with a title, the area of the current step and the Back / Next / Cancel buttons.
using System.Drawing;
using System.Windows.Forms;
using CallaBex.S50.WizardBase.UserControls;

namespace CallaBex.S50.WizardBase
{
    public class WizardBaseForm : Form
    {
        protected readonly Label lblTitulo = new Label { Dock = DockStyle.Top, Height = 30, Font = new Font("Segoe UI", 12F, FontStyle.Bold) };
        protected readonly Panel pnlPaso = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        protected readonly Panel pnlBotones = new Panel { Dock = DockStyle.Bottom, Height = 44 };
        public readonly Button btnAnterior = new Button { Text = "< Anterior", Size = new Size(100, 28) };
        public readonly Button btnSiguiente = new Button { Text = "Siguiente >", Size = new Size(100, 28) };
        public readonly Button btnCancelar = new Button { Text = "Cancelar", Size = new Size(100, 28) };

        public WizardBaseForm()
        {
            ClientSize = new Size(900, 770);
            StartPosition = FormStartPosition.CenterScreen;
            btnAnterior.Location = new Point(560, 8);
            btnSiguiente.Location = new Point(670, 8);
            btnCancelar.Location = new Point(785, 8);
            pnlBotones.Controls.AddRange(new Control[] { btnAnterior, btnSiguiente, btnCancelar });
            Controls.AddRange(new Control[] { pnlPaso, pnlBotones, lblTitulo });
        }

        /// <summary>The step now shown, in place of the one before it.</summary>
        public WizardBaseUserControl PasoActual { get; private set; }

        protected void MostrarPaso(WizardBaseUserControl paso)
        {
            PasoActual?.Dispose();
            PasoActual = paso;
            pnlPaso.Controls.Add(paso);
            lblTitulo.Text = paso._Titulo;
            lblTitulo.Visible = !string.IsNullOrEmpty(paso._Titulo);
        }
    }
}
