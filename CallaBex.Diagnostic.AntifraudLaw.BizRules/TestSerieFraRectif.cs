/*
 * Checks, once per company group, whether sales invoices have a rectifying-invoice series set up,
 * and lists the groups where neither of two configuration queries finds one. RunTest walks the
 * company list and skips group codes it has already handled. For each new group it opens
 * connection data for EUROWINSYS, for the group's COMU common database and for the current
 * company's own database. Each failing group's code, without the COMU prefix, and its trimmed name
 * go into dictGrupos. MensajeError turns dictGrupos into an HTML list after the loop. The result
 * is OK and green when no group was recorded, otherwise Error, blue and severity 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestSerieFraRectif : DiagnosticBase
    {
        /// <summary>
        /// Get the test ID
        /// </summary>
        /// <returns></returns>
        internal override string GetID()
        {
            return "4.6";
        }

        /// <summary>
        /// Get the description, which is the critiria for the test.
        /// </summary>
        /// <returns></returns>
        internal override string GetDescription()
        {
            return @"Si existen series de documentos configuradas como rectificativas";
        }

        /// <summary>
        /// Returns an empty string; this test keeps no last-tested company.
        /// </summary>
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
            return @"Series de factura de venta configuradas como rectificativas";
        }

        /// <summary>
        /// Maps the group code without its COMU prefix to the trimmed group name from EUROWINSYS.
        /// RunTest fills it, MensajeError prints it, and its count alone decides pass or fail.
        /// </summary>
        private Dictionary<string, string> dictGrupos = new Dictionary<string, string>();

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

            ConsultasEmpresaS50 obConsultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasCodComS50 obConsultasCodComS50 = new ConsultasCodComS50();

            List<string> ListaCodigosS50 = new List<string>();
            // Raw group codes already processed, so each group's queries run once even when
            // several companies share it; a code with and without COMU counts as two different
            // entries here.
            List<string> listaGrupos = new List<string>();

            //
            // Recorrer la lista de compañías
            // ================================
            foreach (var companyData in sourceCompaniesData)
            {

                ListaCodigosS50.Clear();

                // Asegurar que sólo se procesan los grupos 1 vez.
                if (!listaGrupos.Contains(companyData.grupoEmpresaS50))
                {
                    listaGrupos.Add(companyData.grupoEmpresaS50);

                    SqlConnectionData connectionDataEurowinsys = new SqlConnectionData
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS"
                    };


                    SqlConnectionData sqlConnectionDataLocal = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword
                    };

                    // En los grupos resúmenes siempre usar la serie de comunes
                    sqlConnectionDataLocal.database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50;

                    // Database of the first company met in the group; it stands for the whole
                    // group when GetSerieFraModRecti is asked.
                    SqlConnectionData connectionDataGrupo = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    // En los grupos resúmenes siempre usar la serie de comunes
                    string grupoActual = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                    // The duplicate guard checks the stripped group code that Add uses, so both
                    // forms of a group are listed once.
                    if (!obConsultasCodComS50.GetLetrasFraRectifi(sqlConnectionDataLocal, "") 
                        && !obConsultasEmpresaS50.GetSerieFraModRecti(connectionDataGrupo)
                        && (!dictGrupos.ContainsKey(grupoActual)))
                    {
                        // Reached only when GetLetrasFraRectifi, called on the COMU database with
                        // an empty second argument, returns false and GetSerieFraModRecti on the
                        // company database also returns false; the second query is not run when
                        // the first returns true. Example: group COMU05 queries database COMU05
                        // and is stored under key 05.
                        dictGrupos.Add(grupoActual, obConsultasEmpresaS50.GetNombreGrupoS50(grupoActual, connectionDataEurowinsys).Trim());
                    }

                } // Company group validation
            } // Recorrer la lista de compañías


            // One result entry with an empty header. DiagnosticResultText is assigned here and
            // then reassigned in each branch with the same object once its body is filled.
            IndividualTestResult individualTestResult = new IndividualTestResult();

            individualTestResult._header = "";
            testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

            // The help page name is appended to BaseHelpUrl from DiagnosticBase.
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestSerieFraRectif.html";

            // Pass or fail depends only on whether any group was recorded during the loop.
            if (dictGrupos.Count == 0)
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
                testResult.DiagnosticSeverityValue = 5;
            }


            return testResult;
        }

        /// <summary>
        /// Builds HTML text: two explanatory sentences, each ending in &lt;br/&gt;, then a blank
        /// line, then one "code - name" line per entry in dictGrupos. Example: key 05 with name
        /// Norte adds "05 - Norte&lt;br/&gt;".
        /// </summary>
        private string MensajeError()
        {
            string Mensaje = string.Empty;

            string saltoLinea = "<br/>";

            Mensaje = "Se ha detectado que no tienes configurada la serie de documento para facturas rectificativas en los siguientes grupos de empresa." + saltoLinea;
            Mensaje += "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude puede ser que necesites emitir facturas rectificativas porque no se podrán modificar las facturas cuando ya se hayan certificado." + saltoLinea + saltoLinea;

            foreach (var elem in dictGrupos)
            {
                Mensaje += elem.Key + " - " + elem.Value + saltoLinea;

            }

            return Mensaje;
        }
    }
}
