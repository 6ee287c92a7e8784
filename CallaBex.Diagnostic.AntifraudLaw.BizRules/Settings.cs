using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Process-wide state: the target product, shared parameters, the deserialized setup, and a
    /// client path kept in the exe's app config.
    /// </summary>
    public static class Settings
    {
        public enum DiagnosticTargetProduct
        {
            Sage50,
            Sage200,
            SageDespachos
        };

        private static DiagnosticTargetProduct _productoDiagnostico = DiagnosticTargetProduct.Sage50;

        public static DiagnosticTargetProduct productoDiagnosticoDestino
        {
            get
            {
                return _productoDiagnostico;
            }
            set
            {
                _productoDiagnostico = value;
            }
        }

        /// <summary>
        /// Display name for the current target; a value outside the enum gives an empty string.
        /// </summary>
        public static string productoDiagnosticoDestinoString
        {
            get
            {
                switch(_productoDiagnostico)
                {
                    case DiagnosticTargetProduct.Sage50:
                        return "Sage 50";
                    case DiagnosticTargetProduct.Sage200:
                        return "Sage 200";
                    case DiagnosticTargetProduct.SageDespachos:
                        return "Sage Despachos Connected";
                    default:
                        return "";
                }            
            }
        }

        private static Dictionary<string, string> _parametrosDiagnosticador = new Dictionary<string, string>();

        public static Dictionary<string, string> parametrosDiagnosticador
        {
            get { return _parametrosDiagnosticador; }
        }

        // Creación del singleton.
        private static volatile SettingsSetup _instance;
        private static readonly object _padlock = new object();

        /// <summary>
        /// Only the first successful load reads a file; later calls return the cached instance and
        /// ignore filePath. A null result is retried on the next call.
        /// </summary>
        public static SettingsSetup LoadInstance(string filePath)
        {
            if (_instance != null)
            {
                return _instance; //(for performance rules reasons)
            }

            lock (_padlock)
            {
                if (_instance == null) //First dobule-checking in case there was 2 Threads that came in the same time
                {
                    _instance = Tools.Serialize.DeserializeFromXMLFile<SettingsSetup>(filePath);
                }
            }

            return _instance;
        }

        /// <summary>
        /// Throws until LoadInstance has stored an instance.
        /// </summary>
        public static SettingsSetup Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance; //(for performance rules reasons)
                }
                //singleton is null, exception seems appropiate...
                throw new Exception("Instance does not loaded correctly");
            }
        }

        /// <summary>
        /// Si las rutas de localización no están bien el Diagnosticador está obligado a mostrar
        /// un OpenFileDialog y el usuario tiene que volver a buscarlas con ese diálogo, lo que puede ser pesado.
        /// Por eso guardamos la ruta después de buscarla con el OpenFileDialog.
        /// </summary>
        public static void LoadSavedPaths(out string pathS50Client)
        {
            Configuration app = GetConfigFile();

            // Stays empty when the key is absent, its value is null, or the directory no longer
            // exists.
            pathS50Client = "";

            foreach (KeyValueConfigurationElement keyValue in app.AppSettings.Settings)
            {
                string key = keyValue.Key;
                if (key == "pathS50Client")
                {
                    pathS50Client = keyValue.Value;
                    if (pathS50Client == null)
                        pathS50Client = "";
                    else
                        if (!System.IO.Directory.Exists(pathS50Client))
                            pathS50Client = "";
                }
            }
        }

        public static void SaveCurrentPaths(string pathS50Client)
        {
            Configuration app = GetConfigFile();

            if (pathS50Client != null)
            {
                // Removing first leaves the key holding only the new value.
                app.AppSettings.Settings.Remove("pathS50Client");
                app.AppSettings.Settings.Add("pathS50Client", pathS50Client);
            }

            // A null argument keeps the stored value as it was.
            app.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// El Configuration proporciona un objeto de acceso al archivo de configuración y precisa
        /// una instancia de un Configuration.
        /// En este caso el IDE es prioritario por eso no hay condición para el AppPath vs. el IDE path.
        /// </summary>
        private static Configuration GetConfigFile()
        {
            string path;
            // With no entry assembly, as under a unit-test host, this library's test build path is
            // rewritten to the application's exe so the app config is opened. Other locations pass
            // through unchanged.
            if (Assembly.GetEntryAssembly() == null)
            {
                path = System.Reflection.Assembly.GetCallingAssembly().Location.Replace
                    (@"\CallaBex.Diagnostic.AntifraudLaw.UnitTests\bin\Debug\CallaBex.Diagnostic.AntifraudLaw.BizRules.dll",
                    @"\CallaBex.Diagnostic.AntifraudLaw\bin\Debug\CallaBex.Diagnostic.AntifraudLaw.exe");
            }
            else
            {
                path = Assembly.GetEntryAssembly().Location;
            }
            return ConfigurationManager.OpenExeConfiguration(path);
        }
    }
}
