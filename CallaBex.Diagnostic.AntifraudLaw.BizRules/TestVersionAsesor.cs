/*
 * Checks, for licences whose number begins with SY, that each company group has the
 * billable-services variables set in its COMU database. RunTest reads the licence number from
 * DiagnosticsBizRuleS50, then calls GetVariablesServFacturablesS50 for each new group. A false
 * answer clears todasCorrectas and stores the group's code and name in dictGrupos for
 * MensajeError. A licence number that is null or lacks the SY prefix ends the loop at the first
 * group and leaves the test OK. Both outcomes use severity 0, with Error shown in blue.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestVersionAsesor : DiagnosticBase
    {


        /// <summary>
        /// Get the test ID
        /// </summary>
        /// <returns></returns>
        internal override string GetID()
        {
            return "6.2";
        }

        /// <summary>
        /// Get the description, which is the critiria for the test.
        /// </summary>
        /// <returns></returns>
        internal override string GetDescription()
        {
            return @"Si Sage 50 Asesor contable incluye facturación";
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
        /// Group code without COMU mapped to the trimmed group name; only failing groups are added.
        /// </summary>
        private Dictionary<string, string> dictGrupos = new Dictionary<string, string>();
        /// <summary>
        /// Licence number kept on the instance. It is loaded from DiagnosticsBizRuleS50 only while
        /// null or empty, so the value read for the first group serves the rest.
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

            // Built once, since it does not depend on the company; it is used only to read group
            // names.
            SqlConnectionData connectionDataEurowinsys = new SqlConnectionData
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            ConsultasEmpresaS50 obConsultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasCodComS50 obConsultasCodComS50 = new ConsultasCodComS50();

            // Starts true and can only turn false. This flag, not dictGrupos, decides the outcome.
            bool todasCorrectas = true;
            List<string> listaGrupos = new List<string>();

            //
            // Recorrer la lista de compañías
            // ================================
            foreach (var companyData in sourceCompaniesData)
            {
                // Each raw group code is checked once; the first company met in a group supplies
                // its COMU database name.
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

                    // Ordinal prefix check; a null number fails it and goes to the break.
                    if (NumeroLicenciaS50 != null && NumeroLicenciaS50.StartsWith("SY", StringComparison.Ordinal))
                    {
                        //Obtenemos variables de servicios facturables
                        if (!obConsultasCodComS50.GetVariablesServFacturablesS50(connectionDataComun))
                        {
                            // Cleared whenever a group lacks the billable-services variables, so
                            // one failing group fails the whole test.
                            todasCorrectas = false;

                            // The guard checks the stripped group code, the key, so a group seen
                            // with and without its COMU prefix is added once.
                            string grupoActual = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                            // A group seen with and without its COMU prefix is added only once,
                            // because both forms strip to the same key.
                            if (!dictGrupos.ContainsKey(grupoActual))
                            {
                                dictGrupos.Add(grupoActual, obConsultasEmpresaS50.GetNombreGrupoS50(grupoActual, connectionDataEurowinsys).Trim());
                            }
                        }
                    }
                    else
                    {
                        // Leaves the whole loop, not just this group. With a licence outside the
                        // SY prefix no group is checked, and todasCorrectas stays true.
                        break;
                    }
                }
            }

            IndividualTestResult individualTestResult = new IndividualTestResult();

            individualTestResult._header = "";
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestVersionAsesor.html";

            if (todasCorrectas)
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

            Mensaje = "Se ha detectado que en los siguientes grupos de empresa no tienes activo el Add-on Servicios facturables." + saltoLinea;
            Mensaje += "Ten en cuenta que si emites facturas, para cumplir con la Ley Antifraude debes certificarlas por lo que necesitarás facturar tus servicios con el Add-on Servicios facturables. " + saltoLinea;
            Mensaje += "Contacta con Sage o Partner para realizar la activación." + saltoLinea + saltoLinea;

            foreach (var elem in dictGrupos)
            {
                Mensaje += elem.Key + " - " + elem.Value + saltoLinea;

            }

            return Mensaje;
        }
    }
}
