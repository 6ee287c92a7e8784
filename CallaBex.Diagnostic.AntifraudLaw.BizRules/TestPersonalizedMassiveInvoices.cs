/*
 * Flags companies whose group has customizations on the bulk invoicing or bulk posting of sales
 * invoices. Its flow matches the invoice-screen test. The first new group probes its common
 * database for the ADDONSEXT table and returns Ignore when the table is absent. When the table
 * exists, the probe records whether it has a NAMESPACE column, and that flag feeds the
 * bulk-customization query run once per group. Answers are cached by raw group code, each company
 * in a positive group adds one line, and any line gives an Error with severity 160.
 */
using System.Collections.Generic;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    #region Prueba 3.2

    public class TestPersonalizedMassiveInvoices : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.2";
        }
        internal override string GetDescription()
        {
            return "Si se ha modificado algún proceso masivo de facturación o contabilización de facturas de venta mediante algún Add-on creado usando Plugin de personalización.";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal override string GetName()
        {
            return "Proceso masivo de facturación/contabilización personalizado";
        }

        /// <summary>
        /// The probe reads only the group of the first company in sourceCompaniesData, and its
        /// result stands for every group after it. An empty list skips all queries and gives OK.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();

            result.DiagnosticName = this.GetName();
            result.DiagnosticDescription = this.GetDescription();
            result.DiagnosticID = this.GetID();

            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();

            // EUROWINSYS connection, shared by all companies and used only for group names.
            SqlConnectionData sqlDataSE = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS",
            };

            // Maps a raw group code to whether bulk customizations were found. Because of this
            // cache, each group is queried at most once.
            Dictionary<string, bool> dictGroupEMP = new Dictionary<string, bool>();

            List<string> lstEmp = new List<string>();

            // Set on the first new group and never reset, so the table probe runs a single time
            // per call.
            bool? hayTablasParaTest = null;
            // Filled only after the table is known to exist, which guards the .Value read in the
            // query call below.
            bool? estaNameSpaceEnAddons = null;

            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (dictGroupEMP.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictGroupEMP[companyData.grupoEmpresaS50])
                    {
                        // A company from an already positive group is listed directly. The name
                        // lookup drops the COMU prefix, so "COMU01" becomes "01".
                        string groupName = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        lstEmp.Add(companyData.grupoEmpresaS50 + " - " + consultasEmpresaS50.GetNombreGrupoS50(groupName, sqlDataSE).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }
                else
                {
                    // Connection to the group's common database, named by prefixing COMU when it
                    // is missing.
                    SqlConnectionData sqlDataCom = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (!hayTablasParaTest.HasValue)
                    {
                        // Passing an empty field name asks only whether the ADDONSEXT table
                        // exists.
                        hayTablasParaTest = consultasEmpresaS50.Get_Tables_Fields(sqlDataCom, "ADDONSEXT", "");

                        // Without the table, the test returns Ignore with severity 0. This happens
                        // before any company is listed, since the probe runs on the first company.
                        if (!hayTablasParaTest.Value)
                        {
                            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

                            result.DiagnosticHelpURI = BaseHelpUrl + "TestPersolizedMassiveInvoices.html";

                            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "No aplica. Análisis no compatible con la versión." } };
                            result.DiagnosticTestResult = TestResult.Ignore;
                            result.DiagnosticColor = TestResultColor.Blue;
                            result.DiagnosticSeverityValue = 0;
                            return result;
                        }

                        // Records whether ADDONSEXT has a NAMESPACE column, and that flag is
                        // passed to every bulk-customization query.
                        estaNameSpaceEnAddons = consultasEmpresaS50.Get_Tables_Fields(sqlDataCom, "ADDONSEXT", "NAMESPACE");
                    }

                    // A positive answer is cached as true, and this company is listed at once.
                    if (consultasEmpresaS50.GetPersonalizacionesFacturacionMasivaGrupo(sqlDataCom, estaNameSpaceEnAddons.Value))
                    {
                        string groupName = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                        dictGroupEMP.Add(companyData.grupoEmpresaS50, true);
                        lstEmp.Add(companyData.grupoEmpresaS50 + " - " + consultasEmpresaS50.GetNombreGrupoS50(groupName, sqlDataSE).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        // A negative answer is cached as well, so the group's later companies are
                        // skipped silently.
                        dictGroupEMP.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

            result.DiagnosticHelpURI = BaseHelpUrl + "TestPersolizedMassiveInvoices.html";

            // Empty list: the result is OK in green with severity 0.
            if (lstEmp.Count == 0)
            {
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "No existen personalizaciones en los procesos masivos de contabilización/facturación de facturas de venta." } };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Customizations found: the result is an Error in red with severity 160.
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "Se han detectado Personalizaciones sobre los procesos masivos de Facturación y Contabilización de facturas de venta que pueden hacer que no se cumpla con la Ley Antifraude, contacta con Sage o con tu Partner para validar que las personalizaciones no tengan afectación en el proceso de certificación.<br/><br/>NOTA: Aunque se realice la validación o las modificaciones necesarias en la Personalización de procesos masivos de facturación o contabilización facturas de venta, el Diagnosticador continuará advirtiendo que existen personalizaciones, ya que el Diagnosticador no puede comprobar si dichas personalizaciones cumplen con la facturación certificada."} };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Red;
                result.DiagnosticSeverityValue = 160;
            }

            return result;
        }
    }

    #endregion Prueba 3.2
}
