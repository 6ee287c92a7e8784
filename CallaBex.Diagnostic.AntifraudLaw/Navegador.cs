using System.Drawing;
using System.Windows.Forms;

namespace CallaBex.Diagnostic.AntifraudLaw
{
    /// <summary>
    /// Shows a result page of the diagnosis in a browser.
    /// </summary>
    public class Navegador : Form
    {
        public readonly WebBrowser wb = new WebBrowser { Dock = DockStyle.Fill };

        public Navegador()
        {
            ClientSize = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(wb);
        }
    }
}
