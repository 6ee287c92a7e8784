using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    /// <summary>
    /// Runs the wizard form with the given arguments, presses its buttons and closes every dialog
    /// that it opens, keeping the dialogs' messages.
    /// </summary>
    public sealed class WizardDriver : IDisposable
    {
        public readonly FrmAsistente Form;
        public readonly List<string> Dialogs = new List<string>();
        private readonly Timer _closer = new Timer { Interval = 50 };

        public WizardDriver(params string[] arguments)
        {
            Settings.parametrosDiagnosticador.Clear();
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage50;
            Program.CargarParametros(new[] { "noupdate" }.Concat(arguments).ToArray());
            _closer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                {
                    Dialogs.Add(dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog) as string ?? dialog.Text);
                    dialog.Close();
                }
            };
            _closer.Start();
            Form = new FrmAsistente();
            Form.Show();
            Application.DoEvents();
        }

        public void Next()
        {
            Form.btnSiguiente.PerformClick();
            Application.DoEvents();
        }

        public void Back()
        {
            Form.btnAnterior.PerformClick();
            Application.DoEvents();
        }

        /// <summary>A private member of the step now shown, by its name in the step's code.</summary>
        public T Step<T>(string name)
        {
            return (T)Form.PasoActual.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form.PasoActual);
        }

        /// <summary>Calls an event handler of the step now shown, as its control does.</summary>
        public void Raise(string handler, object sender, EventArgs e)
        {
            Form.PasoActual.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form.PasoActual, new[] { sender, e });
            Application.DoEvents();
        }

        public void Dispose()
        {
            _closer.Dispose();
            Form.Dispose();
            Settings.parametrosDiagnosticador.Clear();
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage50;
        }
    }
}
