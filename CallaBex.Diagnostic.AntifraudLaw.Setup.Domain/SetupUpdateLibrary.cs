/*
 * Configures an updater for the Antifraud Law diagnostics setup program, which it expects in the
 * process's current working directory. Most members return fixed values: module, title, launch
 * arguments, FTP id, and date and license checks that always pass. The version is built from the
 * executable's file version, and the log is created lazily. Reading PathServer has a side effect:
 * it reads setup.ini in the current directory and may write two FTP settings into the
 * application's configuration file.
 */
using System;
using CallaBex.S50.Update;
using CallaBex.S50.Update.Classes;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using log4net;
using System.Configuration;

namespace CallaBex.Diagnostic.AntifraudLaw.Setup.Domain
{
    public class SetupUpdateLibrary : UpdateLibrary
    {
        private IUpdateLog _Log;
        public override IUpdateLog Log
        {
            get
            {
                // The log is created and configured with Title on the first read only, and every
                // later read returns that same instance.
                if (_Log == null)
                {
                    _Log = new UpdateLog();
                    _Log.Configure(Title);
                }
                return _Log;
            }
        }

        /// <summary>
        /// Backed by __ArgumentsToLaunch, so launch arguments default to "noupdate" until a caller
        /// sets them.
        /// </summary>
        public override string _ArgumentsToLaunch { get => __ArgumentsToLaunch; set => __ArgumentsToLaunch = value; }

        public override bool ShowProcessBar => true;

        /// <summary>
        /// PathTerminal is the current directory at the moment of the call, so changing the working
        /// directory changes this path and the Version derived from it.
        /// </summary>
        public override string ExecutableFile => Path.Combine(PathTerminal, "CallaBex.Diagnostic.AntifraudLaw.Setup.exe");

        public override string PathServer
        {
            get
            {
                // The field is overwritten on every read, so its initial empty value is only seen
                // if the getter has never run.
                _pathServer = Directory.GetCurrentDirectory();
                if (!string.IsNullOrEmpty(_pathServer))
                {
                    // The tags keep their brackets because LeerConfigIni matches whole trimmed
                    // lines and returns the line that follows.
                    string act_ftp = LeerConfigIni("[ACT_FTP]", _pathServer, "setup.ini");
                    string ftp_librerias_dts = LeerConfigIni("[FTP_LIBRERIAS_DTS]", _pathServer, "setup.ini");
                    // Only the exact lowercase text "true" copies both settings into AppSettings.
                    // Any other value leaves earlier settings untouched. AppSettings itself is
                    // read-only, so they are written to the exe's configuration and read again.
                    if (act_ftp == "true")
                    {
                        Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        config.AppSettings.Settings.Remove("ACT_FTP");
                        config.AppSettings.Settings.Add("ACT_FTP", act_ftp);
                        config.AppSettings.Settings.Remove("FTP_LIBRERIAS_DTS");
                        config.AppSettings.Settings.Add("FTP_LIBRERIAS_DTS", ftp_librerias_dts);
                        config.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("appSettings");
                    }
                }
                return _pathServer;
            }
        }

        public override string Version
        {
            get
            {
                FileVersionInfo fileVersionInfo = GetFileVersion(this.ExecutableFile);
                if (fileVersionInfo != null)
                {
                    return Convert.ToString(fileVersionInfo.FileMajorPart) + "_" + Convert.ToString(fileVersionInfo.FileMinorPart);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override string PathTerminal => Directory.GetCurrentDirectory();

        public override string TypeLibraryPath => Assembly.GetExecutingAssembly().Location;

        public override string Modulo => "antifraud";

        /// <summary>
        /// This is re-evaluated on each read, so two reads give different times.
        /// </summary>
        public override DateTime UpdateDate => DateTime.Now;

        public override bool ValidateDate() => true;
        public override bool ValidateLicense() => true;

        public override string Title => "Diagnósticos Ley Antifraude";
        public override string LaunchExe => ExecutableFile;
        public override bool LogActive => true;
        public override bool UpdateTerminal => true;

        private string _pathServer = string.Empty;
        private string _callingAppPath = string.Empty;
        private string __ArgumentsToLaunch = "noupdate";

        /// <summary>
        /// Records the location of the assembly whose code called this constructor; the overload
        /// below takes that path from the caller instead.
        /// </summary>
        public SetupUpdateLibrary()
        {
            _callingAppPath = Assembly.GetCallingAssembly().Location;
        }
        public SetupUpdateLibrary(string callingAppPath)
        {
            _callingAppPath = callingAppPath;
        }
        /// <summary>
        /// Returns the trimmed line that follows the first line equal to the trimmed tag. Returns
        /// "" when the tag is blank, the file is missing, the tag is absent, or reading fails. A
        /// tag on the last line also gives "", because the null read throws and is caught; the
        /// file is closed either way.
        /// </summary>
        protected string LeerConfigIni(string etiqueta, string rutaIni = "", string ficheroIni = "")
        {
            StreamReader _leerIni;
            string rutaFichero = string.Empty;
            string val = string.Empty;
            bool existeEtiqueta = false;
            try
            {
                if (!string.IsNullOrEmpty(etiqueta) && etiqueta.Trim().Length > 0)
                {
                    etiqueta = etiqueta.Trim();
                    // A blank or whitespace file name falls back to config.ini, so rutaIni
                    // "C:\app" with ficheroIni "" gives "C:\app\config.ini".
                    rutaFichero = Path.Combine(rutaIni, !string.IsNullOrEmpty(ficheroIni) && ficheroIni.Trim().Length > 0 ? ficheroIni : "config.ini");
                    if (File.Exists(rutaFichero))
                    {
                        using (_leerIni = File.OpenText(rutaFichero))
                        {
                            // The loop stops at the first matching line, so any later repeats of
                            // the same tag are ignored.
                            while ((val = _leerIni.ReadLine()) != null)
                            {
                                val = val.Trim();
                                if (val == etiqueta)
                                {
                                    val = _leerIni.ReadLine().Trim();
                                    existeEtiqueta = true;
                                    break;
                                }
                            }
                            _leerIni.Close();
                        }
                    }
                    // When no line matches, the loop ends with val set to null from the final
                    // ReadLine, so it is reset here to keep the result non-null.
                    if (!existeEtiqueta)
                    {
                        val = "";
                    }
                }
            }
            catch (Exception)
            {
                val = "";
            }
            return val;
        }

        protected override string FTPId => "2";
    }
}
