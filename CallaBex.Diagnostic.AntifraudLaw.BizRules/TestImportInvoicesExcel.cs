using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CallaBex.Diagnostic.AntifraudLaw;
using System.Data;
using System.Resources;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// This runs the same per-group cached check as the Excel journal importer, but it asks
    /// GetInstaladoAddonExcel about the document import add-on.
    /// </summary>
    public class TestImportInvoicesExcel : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.6";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on Importador de documentos.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Creación de documentos usando Add-on Importador de documentos";
        }

        /// <summary>
        /// Reports a blue warning when any source company belongs to a group with the document
        /// import add-on. Otherwise it reports OK, including when the input list is empty.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            // EUROWINSYS is used only for the group display name shown in each listed line.
            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            // Holds the add-on answer per raw group code. "0001" and "COMU0001" are distinct keys,
            // so both would be queried.
            Dictionary<string, bool> dictGruposConAddon = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                // A repeated group reuses the cached answer, so its COMU database is not queried
                // twice.
                if (dictGruposConAddon.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictGruposConAddon[companyData.grupoEmpresaS50])
                    {
                        // A leading "COMU" is removed before the name lookup, so "COMU0002" is
                        // looked up as "0002".
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    // "COMU" is added unless the group code already carries it.
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // Only the first company of each group reaches this query. Its answer decides
                    // the group for every later company.
                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonExcel(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // The group is marked before the company is listed, so the next company of
                        // this group takes the cached branch.
                        dictGruposConAddon.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        // A false answer is kept too, so the group's companies are never listed
                        // and the query is not repeated.
                        dictGruposConAddon.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            // A single result table with an empty header carries the whole message.
            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledAddonExcel.html";

            // No matching group gives OK in green with severity 0.
            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On importación de Facturas no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // The warning is blue with severity 0, the same as for the other import add-ons
                // that only need a "No certificable" series.
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on Importador de documentos. Si lo utilizas para importar facturas de venta generadas por otra aplicación, será necesario utilizar una serie marcada como \"No certificable\" para su correcto registro en Sage 50. El Add-on Importador de documentos se actualizará automáticamente para que pueda configurar una serie de facturación y automatizar su asignación, le informaremos cuando esté disponible.";

                // The list is replaced by a new one around the same table, so the result always
                // holds exactly this one entry.
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                testResult.DiagnosticColor = TestResultColor.Blue;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }
}
