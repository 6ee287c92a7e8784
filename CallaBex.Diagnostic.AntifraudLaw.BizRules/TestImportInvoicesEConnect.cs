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
    /// This is the same per-group cached check, for the eConnect add-on.
    /// </summary>
    public class TestImportInvoicesEConnect : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.5";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on eConnect.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Importación de facturas de venta o albaranes con facturas usando Add-on eConnect";
        }

        /// <summary>
        /// Lists every source company whose group has the eConnect add-on and returns a warning if
        /// any was listed, otherwise OK. Each group is queried only once, by its first company in
        /// input order.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            // Only group display names are read from EUROWINSYS. The add-on itself is looked up in
            // each group's COMU database.
            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            // Keyed by the raw group code. A null code makes ContainsKey throw, so every company
            // must carry one.
            Dictionary<string, bool> dictGruposConAddon = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                if (dictGruposConAddon.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictGruposConAddon[companyData.grupoEmpresaS50])
                    {
                        // The name lookup takes the code without "COMU". For example, "COMU0001"
                        // gives "0001", while "0001" stays as it is.
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // A later company of a cached group is listed in the same "group - name -
                        // code - company" format as the first one.
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    // A group code without the prefix gets "COMU" added, so "0001" connects to
                    // "COMU0001".
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // Only the first company of each group triggers this query. Its result is
                    // cached for the rest of that group.
                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonEConnect(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // This branch runs only for a group not yet cached, so Add never meets a
                        // duplicate key.
                        dictGruposConAddon.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        // Caching the negative answer means a group without eConnect is queried
                        // once, however many of its companies follow.
                        dictGruposConAddon.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledEConnect.html";

            // An empty list of source companies also lands here and reports OK.
            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On eConnect no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // This message contains an HTML line break, so the body is rendered as markup.
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on Econnect. Si lo utilizas para importar facturas de venta o albaranes de venta con factura debes migrar al Add-on Econnector.<br/>Ponte en contacto con Sage o tu Partner.";

                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                // Orange is used here instead of blue, which sets eConnect apart from the add-ons
                // that only need a non-certifiable series. Severity still stays 0.
                testResult.DiagnosticColor = TestResultColor.Orange;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }
}
