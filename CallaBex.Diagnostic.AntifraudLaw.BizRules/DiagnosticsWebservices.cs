/*
 * Posts diagnostic results and error reports as JSON, and reads a version response by GET, through
 * HttpComunication against a server address resolved at each call. SendResultsToWebservice hands
 * off to _SendResults. That method reads the licence, client id and internal-licence flag through
 * the caller's getters, builds a DiagnosticsWebservicesObject and posts it; on failure it posts an
 * error report and then calls ErrorCallback. The address comes from the DiagnosticsServicesUrl app
 * setting or, failing that, from GetCurrentEnvironment. IdEjecucion is static, so every instance
 * and payload in one process shares the same run id.
 */
using CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.LogWriterHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    #region Webservice para el diagnostico (i/o)
    public class DiagnosticsWebservices
    {
        /// <summary>
        /// GetCurrentEnvironment returns only QA or PRODUCTION, so STAGING would reach the throwing
        /// default in BaseUrlServer.
        /// </summary>
        private enum ServicesEnvironment
        {
            QA,
            STAGING,
            PRODUCTION
        }

        /// <summary>
        /// Re-evaluated on every read, which may read the settings and a file each time. The result
        /// is joined directly to relative paths such as WS/errores/, so a configured value needs
        /// its trailing slash.
        /// </summary>
        private string BaseUrlServer
        {
            get
            {
                // The exe's configuration may name the services' address (DiagnosticsServicesUrl).
                string configuredUrl = System.Configuration.ConfigurationManager.AppSettings["DiagnosticsServicesUrl"];
                if (!string.IsNullOrWhiteSpace(configuredUrl))
                    return configuredUrl;
                ServicesEnvironment currentEnvironment = GetCurrentEnvironment();
                switch (currentEnvironment)
                {
                    case ServicesEnvironment.QA:
                        return "https://services-qa.example/";
                    case ServicesEnvironment.PRODUCTION:
                        return "https://services.example/";
                    default:
                        throw new NotImplementedException("No se ha implementado el entorno de Staging");
                }
            }
        }
        /// <summary>
        /// Base for result posts; _ResultsToWebserviceRest appends analisis/.
        /// </summary>
        private string BaseUrlWebService
        {
            get
            {
                return BaseUrlServer + "WS/verifactu/";
            }
        }
        private string BaseUrlErrors
        {
            get
            {
                return BaseUrlServer + "WS/errores/";
            }
        }

        /// <summary>
        /// A GUID string created on first read and kept for the rest of the process, so every
        /// payload sent by the process carries the same id.
        /// </summary>
        public static String IdEjecucion
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_cIdEjecucion))
                {
                    _cIdEjecucion = Guid.NewGuid().ToString();
                }
                return _cIdEjecucion;
            }
        }
        private static String _cIdEjecucion = "";
        public Boolean SendResultsToWebservice(IList<DiagnosticResult> toListaResultados, string tcResultadoGlobalDiagnostico, Func<string> GetterCodigoLicencia, Func<string> GetterIdUsuario, Func<bool> GetterEsLicenciaInterna, Action<string> ErrorCallback)
        {
            return _SendResults(toListaResultados, tcResultadoGlobalDiagnostico, GetterCodigoLicencia, GetterIdUsuario, GetterEsLicenciaInterna, ErrorCallback);
        }

        public String GetResultToWebservice()
        {
            return _GetResults();
        }

        public Boolean SendWizardStepToWebserviceObsolete(string tcCodigoPaso)
        {
            return _SendWizardStepObsolete(tcCodigoPaso);
        }
        /// <summary>
        /// These three values are passed unchanged to every HttpComunication call in this class.
        /// </summary>
        private readonly Boolean _UseJWT = true;
        private String lcUser = "";
        private String lcPass = "";

        #region Métodos para Enviar datos a Webservice

        private bool _SendWizardStepObsolete(String tcCodigoPaso)
        {
            Boolean llResultado = true;
            String lcLicenciaSage50, lcCodigoSage50;
            DiagnosticsWizardStepObject oNewWizardStep = new DiagnosticsWizardStepObject();

            lcLicenciaSage50 = "";
            lcCodigoSage50 = "";
            if (!String.IsNullOrWhiteSpace(lcLicenciaSage50.Trim()) || !String.IsNullOrWhiteSpace(lcCodigoSage50))
            {
                oNewWizardStep.PlusIdConta = lcLicenciaSage50;
                oNewWizardStep.PanelIdConta = lcCodigoSage50;
                oNewWizardStep.IdEjecucion = IdEjecucion;
                oNewWizardStep.CodigoPaso = tcCodigoPaso;
                llResultado = _WizardStepToWebserviceRestObsolete(oNewWizardStep);
            }
            return llResultado;
        }

        /// <summary>
        /// Returns true only when the results post reports no error text. With both licence and
        /// client id blank, nothing is sent and false is returned without calling ErrorCallback.
        /// Any exception is logged, reported to the errors endpoint when possible and passed to
        /// ErrorCallback, and the method returns false.
        /// </summary>
        private Boolean _SendResults(IList<DiagnosticResult> toListaResultados, string tcResultadoGlobalDiagnostico, Func<string> GetterCodigoLicencia, Func<string> GetterIdUsuario, Func<bool> GetterEsLicenciaInterna, Action<string> ErrorCallback)
        {
            Boolean llResultado = false;
            String lcLicenciaSage50 = "";
            String lcIdCliente = "";
            Boolean lllicenciaInterna = false;
            try
            {

                DiagnosticsWebservicesObject toNewWebservice = new DiagnosticsWebservicesObject();

                // A null getter counts as an empty value or false, so the caller may omit any of
                // them.
                lcLicenciaSage50 = GetterCodigoLicencia == null ? "" : GetterCodigoLicencia();
                lcIdCliente = GetterIdUsuario == null ? "" : GetterIdUsuario();
                lllicenciaInterna = GetterEsLicenciaInterna == null ? false : GetterEsLicenciaInterna();

                // Either a licence or a client id is enough to send, so the payload may carry one
                // of them blank.
                if (!String.IsNullOrWhiteSpace(lcLicenciaSage50.Trim()) || !String.IsNullOrWhiteSpace(lcIdCliente))
                {
                    toNewWebservice.LicenciaProducto = lcLicenciaSage50;
                    toNewWebservice.IdEjecucion = IdEjecucion;
                    toNewWebservice.AplicacionOrigen = Settings.productoDiagnosticoDestinoString;
                    toNewWebservice.ResultadoDiagnostico = toListaResultados;
                    toNewWebservice.ResultadoGlobalDiagnostico = tcResultadoGlobalDiagnostico;
                    toNewWebservice.IdCliente = lcIdCliente;
                    toNewWebservice.EsLicenciaInterna = lllicenciaInterna;

                    String lcErr;
                    llResultado = _ResultsToWebserviceRest(toNewWebservice, out lcErr);
                    // A failure of the error report itself is only logged, so the callback still
                    // runs afterwards.
                    if (!llResultado)
                    {
                        try
                        {
                            _ErrorToWebserviceRest(lcLicenciaSage50, "Error genérico al enviar datos del Diagnostico: " + lcErr);
                        }
                        catch (Exception ex)
                        {
                            LogWriterHelper.LogWriterHelper.WriteDebugLine("Error al enviar notificación de error al servidor de diagnosticos de SAGE. Se muestra el error a continuación");
                            LogWriterHelper.LogWriterHelper.WriteDebugLine(LogWriterHelper.LogWriterHelper.ProcessException(ex));
                        }
                        if (ErrorCallback != null)
                        {
                            ErrorCallback("Error en el registro de los datos del diagnostico. Por favor póngase en contacto con Sage para notificar la incidencia");
                        }
                    }
                }
                else
                {
                    // Reached only when both values are blank, so the message lists both of them.
                    String lcMensaje = "Error en _SendResults. No se pudo leer el siguiente dato necesario: " + Environment.NewLine;
                    if (String.IsNullOrWhiteSpace(lcLicenciaSage50)) { lcMensaje += "- Numero de licencia" + Environment.NewLine; };
                    if (String.IsNullOrWhiteSpace(lcIdCliente)) { lcMensaje += "- Código de cliente" + Environment.NewLine; };
                    LogWriterHelper.LogWriterHelper.WriteDebugLine(lcMensaje);
                }
            }
            catch (Exception ex)
            {
                LogWriterHelper.LogWriterHelper.WriteDebugLine("Error indeterminado al enviar datos al servidor de diagnosticos de SAGE. Se muestra el error a continuación");
                LogWriterHelper.LogWriterHelper.WriteDebugLine(LogWriterHelper.LogWriterHelper.ProcessException(ex));
                try
                {
                    _ErrorToWebserviceRest(lcLicenciaSage50, "Excepción no controlada al enviar datos del Diagnostico: " + LogWriterHelper.LogWriterHelper.ProcessException(ex));
                }
                catch (Exception ex2)
                {
                    LogWriterHelper.LogWriterHelper.WriteDebugLine("Error al enviar notificación de error al servidor de diagnosticos de SAGE. Se muestra el error a continuación");
                    LogWriterHelper.LogWriterHelper.WriteDebugLine(LogWriterHelper.LogWriterHelper.ProcessException(ex2));
                }
                if (ErrorCallback != null)
                {
                    ErrorCallback("Error en el registro de los datos del diagnostico. Por favor póngase en contacto con Sage para notificar la incidencia");
                }
            }
            return llResultado;
        }

        /// <summary>
        /// Success is judged only by the error text that HttpComunication returns: any non-blank
        /// text makes the result false. That text is handed back through tcError so _SendResults
        /// can add it to its error report.
        /// </summary>
        private bool _ResultsToWebserviceRest(DiagnosticsWebservicesObject toDiagnostics, out String tcError)
        {
            Boolean llResultado = true;
            String lcUrl;
            String lcJson;
            lcJson = Serialize.SerializeToJSon(toDiagnostics);
            tcError = "";
            lcUrl = BaseUrlWebService + "analisis/";

            HttpComunication._WebServicePost(lcUrl, lcJson, out tcError, _UseJWT, lcUser, lcPass);

            if (!String.IsNullOrWhiteSpace(tcError))
            {
                LogWriterHelper.LogWriterHelper.WriteDebugLine("Error en _ResultsToWebserviceRest. Mensaje: " + tcError);
                llResultado = false;
            }
            return llResultado;
        }

        /// <summary>
        /// Posts a fixed product label, the licence and the message to the errors endpoint; callers
        /// ignore the returned flag and catch only exceptions.
        /// </summary>
        private bool _ErrorToWebserviceRest(String licencia, String error)
        {
            Boolean llResultado = true;
            String lcUrl;
            String lcJson;
            String lcError;
            lcJson = Serialize.SerializeToJSon(new DiagnosticsErrorPayload { Producto = "Verifactu", LicenciaProducto = licencia, Error = error });

            lcUrl = BaseUrlErrors;

            HttpComunication._WebServicePost(lcUrl, lcJson, out lcError, _UseJWT, lcUser, lcPass);

            if (!String.IsNullOrWhiteSpace(lcError))
            {
                LogWriterHelper.LogWriterHelper.WriteDebugLine("Error en _ErrorToWebserviceRest. Mensaje: " + lcError);
                llResultado = false;
            }
            return llResultado;
        }

        /// <summary>
        /// The success flag from _GetVersionS50WebserviceRest is discarded, so the caller receives
        /// only the response text.
        /// </summary>
        private String _GetResults()
        {
            String lcResultado = "";

            DiagnosticsWebservicesObject oNewWebservice = new DiagnosticsWebservicesObject();
            _GetVersionS50WebserviceRest(oNewWebservice, out lcResultado);

            return lcResultado;
        }

        /// <summary>
        /// Sends a GET to the version path under the server base and returns false when error text
        /// comes back; the serialized payload is built but not passed to the GET.
        /// </summary>
        private bool _GetVersionS50WebserviceRest(DiagnosticsWebservicesObject toDiagnostics, out String tcResponse)
        {
            Boolean llResultado = true;
            String lcUrl;
            String lcJson, lcError;
            lcJson = Serialize.SerializeToJSon(toDiagnostics);
            lcUrl = BaseUrlServer + "WS/VersionSage50/";

            HttpComunication._WebServiceGet(lcUrl, out lcError, out tcResponse, _UseJWT, lcUser, lcPass);

            if (!String.IsNullOrWhiteSpace(lcError))
            {
                llResultado = false;
            }
            return llResultado;
        }

        private bool _WizardStepToWebserviceRestObsolete(DiagnosticsWizardStepObject toDiagnostics)
        {
            return true;
        }

        /// <summary>
        /// Scans an updater .config file beside the assembly from its last line upwards. It returns
        /// QA at the first add element with key ACT_FTP whose value is TRUE in any letter case, and
        /// PRODUCTION otherwise, including when the file is absent.
        /// </summary>
        private static ServicesEnvironment GetCurrentEnvironment()
        {
            string sageUpdateConfigPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SageUpdate.exe.config");
            if (File.Exists(sageUpdateConfigPath))
            {
                string[] lines = File.ReadAllLines(sageUpdateConfigPath);
                for (int i = lines.Length - 1; i > 0; i--)
                {
                    // Splitting on double quotes puts the value in piece 3: <add key="ACT_FTP"
                    // value="true" /> splits into <add key=, ACT_FTP, value=, true and />, and
                    // piece 3 upper-cased is TRUE.
                    if (lines[i].Trim().StartsWith("<add key=\"ACT_FTP\"") && (lines[i].Trim().Split('"')[3].Trim().ToUpper() == "TRUE"))
                    {
                        return ServicesEnvironment.QA;
                    }
                }
            }
            return ServicesEnvironment.PRODUCTION;
        }

        #endregion
    }
    #endregion

    #region Auxiliar classes for normalizing the input for the data taxing webservice (hosting)
    /// <summary>
    /// Este payload es el que incluirá, además de otros datos, el resultado del diagnóstico.
    /// </summary>
    public class DiagnosticsWebservicesObject
    {
        /// <summary>
        /// Informacion de licencia del producto a diagnosticar
        /// </summary>
        public String LicenciaProducto { get; set; }

        /// <summary>
        /// Id de la ejecución del diagnósitco. Con esto se puede identificar un ejecución concreta.
        /// </summary>
        public String IdEjecucion { get; set; }

        /// <summary>
        /// ID de la aplicación asociada a la licencia
        /// </summary>
        public String AplicacionOrigen { get; set; }

        /// <summary>
        /// Datos de usuario por defecto
        /// </summary>
        public DiagnosticsUserData UserData { get { return DiagnosticsUserData.Instance; } }
        /// <summary>
        /// Lista de resultados del diagnostico
        /// </summary>
        public IList<DiagnosticResult> ResultadoDiagnostico { get; set; }
        /// <summary>
        /// Global resultado del diagnóstico
        /// </summary>
        public String ResultadoGlobalDiagnostico { get; set; }
        /// <summary>
        /// Identificador de cliente el cuenta
        /// </summary>
        public String IdCliente { get; set; }
        /// <summary>
        /// Es licencia interna? FALSE, es una licencia de cliente
        /// </summary>
        public Boolean EsLicenciaInterna { get; set; }
    }

    /// <summary>
    /// Request body for a wizard step report, filled by _SendWizardStepObsolete.
    /// </summary>
    public class DiagnosticsWizardStepObject
    {
        public String PlusIdConta { get; set; }
        public String PanelIdConta { get; set; }
        public String IdEjecucion { get; set; }
        public String CodigoPaso { get; set; }

    }

    /// <summary>
    /// Request body posted to the errors endpoint by _ErrorToWebserviceRest.
    /// </summary>
    public class DiagnosticsErrorPayload
    {
        public String Producto { get; set; }
        public String LicenciaProducto { get; set; }
        public String Error { get; set; }
    }

    #endregion
}
