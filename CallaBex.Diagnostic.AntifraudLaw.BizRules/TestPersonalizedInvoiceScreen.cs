/*
 * Flags companies whose group has customizations on the sales invoice screen or on invoice
 * posting. Each group's common database is queried once, and the answer is cached by raw group
 * code. The first group also acts as a schema probe. If its database has no ADDONSEXT table, the
 * whole test returns Ignore at once. Otherwise the probe records whether ADDONSEXT has a NAMESPACE
 * column and passes that flag to the customization query for every group. Each company of a
 * positive group adds one line, and any line turns the result into an Error with severity 160.
 */
using System.Collections.Generic;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    #region Prueba 3.1

    public class TestPersonalizedInvoiceScreen : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.1";
        }
        internal override string GetDescription()
        {
            return "Si se ha modificado la pantalla de factura de venta o proceso de contabilización de las facturas mediante algún Add-on creado usando Plugin de personalización.";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal override string GetName()
        {
            return "Pantalla de Factura de venta o contabilización de factura personalizados";
        }

        /// <summary>
        /// The schema probe runs only against the first company's group, and its two answers are
        /// reused for every other group without a second check. With an empty company list no query
        /// runs at all, and the result is OK.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();

            result.DiagnosticName = this.GetName();
            result.DiagnosticDescription = this.GetDescription();
            result.DiagnosticID = this.GetID();

            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();

            // System database connection, used only to look up group names for the report lines.
            SqlConnectionData sqlDataSE = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS",
            };

            // Stays null until the first new group is processed. Once it is set, HasValue is true
            // for the rest of the loop, which keeps the probe from running again.
            bool? hayTablasParaTest = null;
            // Assigned only after ADDONSEXT is confirmed, so reading .Value further down is
            // reached only in that case.
            bool? estaNameSpaceEnAddons = null;
            // Customization answer per raw group code. A group found positive lets its later
            // companies be listed without another query.
            Dictionary<string, bool> dictGroupEMP = new Dictionary<string, bool>();

            List<string> lstEmp = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (dictGroupEMP.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictGroupEMP[companyData.grupoEmpresaS50])
                    {
                        // The group name is looked up without the COMU prefix, so "COMU01" becomes
                        // "01".
                        string groupName = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        lstEmp.Add(companyData.grupoEmpresaS50 + " - " + consultasEmpresaS50.GetNombreGrupoS50(groupName, sqlDataSE).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }
                else
                {
                    // The group's common database: "01" maps to "COMU01", and a code already
                    // starting with COMU is kept as is.
                    SqlConnectionData sqlDataCom = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (!hayTablasParaTest.HasValue)
                    {
                        // An empty field name makes this call test for the ADDONSEXT table alone.
                        hayTablasParaTest = consultasEmpresaS50.Get_Tables_Fields(sqlDataCom, "ADDONSEXT", "");

                        // Missing table: the method returns Ignore here with its own help page and
                        // message. The probe fires on the very first company, so lstEmp is still
                        // empty when this happens.
                        if (!hayTablasParaTest.Value)
                        {
                            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

                            result.DiagnosticHelpURI = BaseHelpUrl + "TestPersolizedInvoices.html";

                            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "No aplica. Análisis no compatible con la versión." } };
                            result.DiagnosticTestResult = TestResult.Ignore;
                            result.DiagnosticColor = TestResultColor.Blue;
                            result.DiagnosticSeverityValue = 0;
                            return result;
                        }

                        // The same lookup with a field name reports whether ADDONSEXT has a
                        // NAMESPACE column. The flag becomes the second argument of every
                        // customization query below.
                        estaNameSpaceEnAddons = consultasEmpresaS50.Get_Tables_Fields(sqlDataCom, "ADDONSEXT", "NAMESPACE");
                    }

                    // Runs once per distinct group code. The boolean answer is stored below so the
                    // other companies of the group only need the name lookup.
                    if (consultasEmpresaS50.GetPersonalizacionesFacturasGrupo(sqlDataCom, estaNameSpaceEnAddons.Value))
                    {
                        string groupName = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                        dictGroupEMP.Add(companyData.grupoEmpresaS50, true);
                        lstEmp.Add(companyData.grupoEmpresaS50 + " - " + consultasEmpresaS50.GetNombreGrupoS50(groupName, sqlDataSE).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        dictGroupEMP.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

            result.DiagnosticHelpURI = BaseHelpUrl + "TestPersolizedInvoices.html";

            // No company was listed, so the result is OK in green with severity 0.
            if (lstEmp.Count == 0)
            {
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "No existen personalizaciones en la pantalla de factura de venta ni en el proceso de contabilización." } };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Customizations found: the result is an Error in red with severity 160, the
                // highest severity any of these tests sets.
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "Se han detectado Personalizaciones sobre la opción de Facturas de Venta o el proceso de contabilización que pueden hacer que no se cumpla con la Ley Antifraude, contacta con Sage o con tu Partner para validar que las personalizaciones no tengan afectación en el proceso de certificación.<br/><br/>NOTA: Aunque se realice la validación o las modificaciones necesarias en la Personalización de las facturas de venta o proceso de contabilización, el Diagnosticador continuará advirtiendo que existen personalizaciones, ya que el Diagnosticador no puede comprobar si dichas personalizaciones cumplen con la facturación certificada." } };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Red;
                result.DiagnosticSeverityValue = 160;
            }

            return result;
        }
    }

    #endregion Prueba 3.1
}
