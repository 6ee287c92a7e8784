/*
 * Compares the installed version with the latest version reported by a web service.
 * DiagnosticsWebservices returns a raw result, which GetVersionAvailable50_2026Compatible turns
 * into a version number. GetVersionMainExe50_2026Compatible reads the installed number from the
 * functions library in the terminal folder. The test fails only when the installed number is
 * lower, and a failure is reported as an error in blue with severity 0 and update advice.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using static CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools.IniAndExeTools;
using System.IO;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestVersion : DiagnosticBase
    {
        /// <summary>
        /// Filled from DiagnosticsBizRuleS50.Instance the first time RunTest finds it empty, then
        /// reused.
        /// </summary>
        string PathSage50Terminal = "";
        internal override string GetID()
        {
            return "1.3";
        }
        internal override string GetDescription()
        {
            return "Si la versión de Sage 50 es la última";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Última versión de Sage 50 instalada";
        }

        internal override DiagnosticResult RunTest(string databaseServer
                                                , string databaseUser
                                                , string databasePassword
                                                , List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            ConsultasEmpresaS50 datConsultas = new ConsultasEmpresaS50();

            // Starts true and changes only through the version comparison below.
            bool test = true;

            foreach (SourceCompanyDataForTesting sourceCompanyData in sourceCompaniesData)
            {

                SqlConnectionData conData = new SqlConnectionData
                {
                    serverInstance = databaseServer,
                    userName = databaseUser,
                    userPassword = databasePassword,
                    database = sourceCompanyData.grupoEmpresaS50.StartsWith("COMU") ? sourceCompanyData.grupoEmpresaS50 : "COMU" + sourceCompanyData.grupoEmpresaS50,
                };

            }

            string sWSResult = "";
            // Stays -1 when the web service result is null or empty. Any installed version of -1
            // or more then passes the comparison.
            int nVersion = -1;

            DiagnosticsWebservices dws = new DiagnosticsWebservices();
            sWSResult = dws.GetResultToWebservice();

            if (!String.IsNullOrEmpty(sWSResult))
                nVersion = GetVersionAvailable50_2026Compatible(sWSResult, out bool VerifyHash);

            if (String.IsNullOrEmpty(PathSage50Terminal))
                PathSage50Terminal = DiagnosticsBizRuleS50.Instance.PathSage50Terminal;

            // Fails only on a strictly lower installed number. For example, installed 3 against
            // available 4 fails, while 4 against 4 passes.
            if (GetVersionMainExe50_2026Compatible(Path.Combine(PathSage50Terminal, DiagnosticsBizRuleS50.FunctionsLibrary), out bool x) < nVersion)
            {
                test = false;
            }

            // DiagnosticResultText is set only inside the branches below, each with the body
            // already filled in.
            IndividualTestResult individualResult = default;
            individualResult._header = "";
            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestUltimaVersion.html";

            if (test)
            {
                individualResult._body = "Tienes instalada la última versión de Sage 50.";
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualResult._body = MensajeError();
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                // An outdated version is an Error shown in blue with zero severity, i.e. advisory
                // rather than blocking.
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }

            return diagnosticResult;
        }

        /// <summary>
        /// Fixed HTML advice text; it does not state either version number.
        /// </summary>
        string MensajeError()
        {
            string sResult = string.Empty;
            string nLineBreak = "<br/>";
            sResult = "Se ha detectado que no tienes instalada la última versión de Sage 50." + nLineBreak;
            sResult = sResult + "Es importante que trabajes siempre con la última versión para disponer de nuevas funcionalidades y estar al día respecto a los últimos cambios legales." + nLineBreak;
            sResult = sResult + "Puedes utilizar el botón \"Actualizar Sage 50\" en el menú Acerca de desde el botón de Ayuda.";
            return sResult;
        }


    }
}
