using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using CallaBex.S50.Update;
using CallaBex.Diagnostic.AntifraudLaw.Setup.Domain;
using System.Reflection;
using System.IO;

namespace CallaBex.Diagnostic.AntifraudLaw.Setup
{
    /// <summary>
    /// Entry point that stops duplicate instances, routes through the updater, and on the updater's
    /// relaunch installs the runtime if needed and starts the checker.
    /// </summary>
    internal static class Program
    {
        #region Constants

        private static string mainExeFilename = "CallaBex.Diagnostic.AntifraudLaw.exe";
        private static string frameworkInstaller = "NDP46-KB3045560-Web.exe";

        #endregion

        #region Main

		[STAThread]
        private static void Main(string[] args)
        {
            // Comprobamos si ya se está ejecutando
            if (IsLauncherRunning())
            {
                MessageBox.Show("El diagnosticador para la Ley Antifraude ya está en ejecución.",
                                "Atención",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
				// Without this exit, a second instance would go on to launch the updater or the
				// checker.
				if(Application.MessageLoop)
                    Application.Exit();
                else
                    Environment.Exit(1);
            }

            // si hay parametro "noupdate" la aplicación se lanza primero
            // si llega noupdate es que lo ha lanzado el actualizador
            if (args.Contains("noupdate") || Debugger.IsAttached)
            {
                // si no esta instalado el .NET
                if (!GetDotNETFromRegistry())
                {
                    // Lanzar NETSetup esperando su finalización
                    LaunchNETSetup(true);
                }

                // Lanzar el programa
                LaunchProgram(args);

                // No hay nada que actualizar y ya se ha lanzado
                return;
            }
            else // lanzamos actualizador
            {
                // Lanzamos el actualizador
                SetupUpdateLibrary updateLibrary =
                    new SetupUpdateLibrary(Application.ExecutablePath);

                // Add the launcher params to actualizar params
                if (args != null && args.Length > 0)
                {
                    // Each argument is appended quoted, so one with spaces reaches the relaunch whole.
                    foreach (string arg in args)
                        updateLibrary._ArgumentsToLaunch += " \"" + arg + "\"";
                }

                updateLibrary.LaunchUpdateProcess();
            }
        }
        #endregion

        #region Functions

        private static bool IsLauncherRunning()
        {
            // GetProcessesByName counts this process too, so more than one match means another
            // launcher instance with the same process name is already running.
            Process[] procList = Process.GetProcessesByName("CallaBex.Diagnostic.AntifraudLaw.Setup");
            if (procList.Length > 1)
                return true;
            return false;
        }

        private static bool LaunchProgram(string[] args = null)
        {
            Process programProcess = null;
            // If the checker executable is missing, nothing starts and the method still returns
            // true.
            if (File.Exists(mainExeFilename))
            {
                programProcess = new Process();

                programProcess.EnableRaisingEvents = false;
                // The working directory is the launcher's folder, while FileName stays relative,
                // so the executable is resolved against that folder as long as the File.Exists
                // check succeeded from the same directory.
                programProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                programProcess.StartInfo.UseShellExecute = false;
                programProcess.StartInfo.RedirectStandardError = true;
                programProcess.StartInfo.FileName = mainExeFilename;
                programProcess.StartInfo.CreateNoWindow = true;
                programProcess.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                // The checker always receives "noupdate" first, followed by each original argument
                // wrapped in quotes and separated by spaces.
                programProcess.StartInfo.Arguments = "noupdate";

                // Paso los parametros de entrada
                if (args != null)
                    foreach (string arg in args)
                        programProcess.StartInfo.Arguments += " \"" + arg + "\" ";
                programProcess.Start();
            }
            return true;
        }

        private static bool LaunchNETSetup(bool waitForExit = true)
        {
            Process netSetupProcess = null;
            // When the installer file is absent, the runtime check is skipped silently and the
            // checker is launched anyway.
            if (File.Exists(frameworkInstaller))
            {
                netSetupProcess = new Process();

                netSetupProcess.EnableRaisingEvents = false;
                netSetupProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                netSetupProcess.StartInfo.UseShellExecute = false;
                netSetupProcess.StartInfo.RedirectStandardError = true;
                netSetupProcess.StartInfo.FileName = frameworkInstaller;
                netSetupProcess.StartInfo.CreateNoWindow = true;
                netSetupProcess.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                netSetupProcess.StartInfo.Arguments = "";

                netSetupProcess.Start();
                // Waiting ensures the runtime is in place before the checker starts; without it
                // the checker could start before the installer finishes.
                if (waitForExit)
                    netSetupProcess.WaitForExit();
                else
                {
                    // When not waiting, this short pause and message pump let the installer start
                    // while keeping the UI responsive.
                    Thread.Sleep(500);
                    Application.DoEvents();
                }
            }
            return true;
        }

        private static bool GetDotNETFromRegistry()
        {
            try
            {
                //Opens the registry key for the .NET Framework entry.
                using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").
                  OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    // Release values at or above 393295 are treated as having the required
                    // runtime; a missing key throws inside the using and is caught, so it reads as
                    // not installed.
                    if (Convert.ToInt32(ndpKey.GetValue("Release")) >= 393295)
                        return true;
                }
            }
            catch 
            {
                // Ante cualquier excepción, se devuelve false
                return false;
            }

            //Checking the version using >= will enable forward compatibility, 
            //however you should always compile your code on newer versions of
            //the framework to ensure your app works the same.                    
            return false;
        }
        #endregion
    }
}
