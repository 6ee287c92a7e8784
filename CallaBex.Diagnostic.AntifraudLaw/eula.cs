using System.Drawing;
using System.Windows.Forms;

namespace CallaBex.Diagnostic.AntifraudLaw
{
    /// <summary>
    /// The terms of use, shown from the welcome step until the user closes them.
    /// </summary>
    public class eula : Form
    {
        public eula()
        {
            Text = "Condiciones de uso";
            ClientSize = new Size(600, 420);
            StartPosition = FormStartPosition.CenterParent;
            Button btnAceptar = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 32 };
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = "Condiciones de uso del diagnosticador Ley Antifraude." });
            Controls.Add(btnAceptar);
            AcceptButton = btnAceptar;
        }
    }
}
