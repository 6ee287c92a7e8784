/*
 * Reports company groups without commercial management, for licences whose number does not begin
 * with SY. For each new group, RunTest asks the COMU database two questions. It records the group
 * when GetVariablesGestionComercialS50 returns false and GetVariablesSoloContaS50 returns true.
 * The flag todasCorrectas is set true when such a group is found, so true here means a problem.
 * The result is OK and green while the flag stays false, otherwise Error in blue with MensajeError
 * listing dictGrupos; severity is 0 in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestVersionFacturacion : DiagnosticBase
    {
        /// <summary>
        /// Get the test ID
        /// </summary>
        /// <returns></returns>
        internal override string GetID()
        {
            return "6.1";
        }

        /// <summary>
        /// Get the description, which is the critiria for the test.
        /// </summary>
        /// <returns></returns>
        internal override string GetDescription()
        {
            return @"Si los grupos de empresa de Sage 50 incluyen facturación";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        /// <summary>
        /// Get the Test name
        /// </summary>
        /// <returns></returns>
        internal override string GetName()
        {
            return @"La versión de Sage 50 incluye facturación";
        }

        /// <summary>
        /// Group code without COMU mapped to the trimmed group name from EUROWINSYS; only flagged
        /// groups are added.
        /// </summary>
        private Dictionary<string, string> dictGrupos = new Dictionary<string, string>();
        /// <summary>
        /// Licence number kept on the instance and loaded from DiagnosticsBizRuleS50 while null or
        /// empty.
        /// </summary>
        private string NumeroLicenciaS50 = "";

        /// <summary>
        /// Run the test
        /// </summary>
        /// <param name="databaseServer"></param>
        /// <param name="databaseUser"></param>
        /// <param name="databasePassword"></param>
        /// <param name="sourceCompaniesData"></param>
        /// <returns></returns>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();

            // Fill common info
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();

            SqlConnectionData connectionDataEurowinsys = new SqlConnectionData
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            ConsultasEmpresaS50 obConsultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasCodComS50 obConsultasCodComS50 = new ConsultasCodComS50();

            // Despite its name, true means at least one group failed. It starts false and is only
            // ever set to true.
            bool todasCorrectas = false;
            List<string> listaGrupos = new List<string>();

            //
            // Recorrer la lista de compañías
            // ================================
            foreach (var companyData in sourceCompaniesData)
            {
                if (!listaGrupos.Contains(companyData.grupoEmpresaS50))
                {
                    listaGrupos.Add(companyData.grupoEmpresaS50);

                    // Grupo de Comunes
                    SqlConnectionData connectionDataComun = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (string.IsNullOrEmpty(NumeroLicenciaS50))
                    {
                        NumeroLicenciaS50 = DiagnosticsBizRuleS50.NumeroLicenciaS50;
                    }

                    // Skips the check when the number is empty or starts with SY. Unlike the SY
                    // test, the loop goes on to later groups instead of stopping.
                    if (!string.IsNullOrEmpty(NumeroLicenciaS50) && NumeroLicenciaS50.Substring(0, 2) != "SY")
                    {

                        //Obtenemos variables de gestión comercial de Comunes
                        if (!obConsultasCodComS50.GetVariablesGestionComercialS50(connectionDataComun) && obConsultasCodComS50.GetVariablesSoloContaS50(connectionDataComun))
                        {
                            // Reached only when the first query returns false and the second
                            // returns true; the second query is not run when the first returns
                            // true.
                            todasCorrectas = true;

                            // COMU05 and 05 both become key 05, so the guard below adds such a
                            // group only once.
                            string grupoActual = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                            if (!dictGrupos.ContainsKey(grupoActual))
                            {
                                dictGrupos.Add(grupoActual, obConsultasEmpresaS50.GetNombreGrupoS50(grupoActual, connectionDataEurowinsys).Trim());
                            }
                        }
                    }
                }
            }

            IndividualTestResult individualTestResult = new IndividualTestResult();

            individualTestResult._header = "";
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestVersionFacturacion.html";

            // Inverted test: no flagged group means OK.
            if (!todasCorrectas)
            {
                individualTestResult._body = "";
                testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError();
                testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

                testResult.DiagnosticTestResult = TestResult.Error;
                testResult.DiagnosticColor = TestResultColor.Blue;
                // Severity stays 0 even though the result is Error.
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }

        /// <summary>
        /// Builds HTML text: three explanatory sentences, a blank line, then one "code - name" line
        /// per entry in dictGrupos.
        /// </summary>
        private string MensajeError()
        {
            string Mensaje = string.Empty;

            string saltoLinea = "<br/>";

            Mensaje = "Se ha detectado que en los siguientes grupos de empresa no tienes activa la Gestión Comercial." + saltoLinea;
            Mensaje += "Ten en cuenta que, si emites facturas, para cumplir con la Ley Antifraude debes certificarlas por lo que necesitarás trabajar con la gestión comercial en Sage 50. " + saltoLinea;
            Mensaje += "Puedes activar sin coste la gestión comercial fácilmente desde el mantenimiento de grupos de empresa." + saltoLinea + saltoLinea;

            foreach (var elem in dictGrupos)
            {
                Mensaje += elem.Key + " - " + elem.Value + saltoLinea;

            }

            return Mensaje;
        }
    }
}
