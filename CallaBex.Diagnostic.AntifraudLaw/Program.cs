using System;
using System.Linq;
using System.Windows.Forms;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;

namespace CallaBex.Diagnostic.AntifraudLaw
{
    /// <summary>
    /// The wizard, started by the launcher with "noupdate" and the user's arguments.
    /// </summary>
    public static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            CargarParametros(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmAsistente());
        }

        /// <summary>
        /// Each argument after "noupdate" written as key=value (pathS50, VersionApp, terminal,
        /// isSmeos) becomes a parameter of the diagnosis; the others are left out.
        /// </summary>
        public static void CargarParametros(string[] args)
        {
            foreach (string argumento in args.SkipWhile(argumento => argumento != "noupdate").Skip(1))
            {
                int igual = argumento.IndexOf('=');
                if (igual > 0)
                    Settings.parametrosDiagnosticador[argumento.Substring(0, igual)] = argumento.Substring(igual + 1);
            }
        }
    }
}
