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
    /// Reports whether the invoice-to-journal Excel import add-on (checked through
    /// GetInstaladoAddonImpasivencom) is installed in any company group being migrated. Each group
    /// database is queried only once, and every company of a group that has it is listed.
    /// </summary>
    public class TestImportInvoicesLedgerExcel : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.8";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on Importador Excel de facturas en asientos.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Importación de asientos de factura de venta usando Add-on Importador Excel de facturas en asientos";
        }

        /// <summary>
        /// A warning is raised if at least one source company belongs to a group with the add-on.
        /// With an empty list of source companies the result is OK.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            // The group display name is read from EUROWINSYS, while installation is checked in
            // each group's own COMU database.
            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            // This caches, per group code, whether the add-on was found. The add-on query then
            // runs once per group, and later companies of the same group reuse the answer. The raw
            // group code is the key, so "0001" and "COMU0001" would each be queried separately.
            Dictionary<string, bool> dictGruposConAddon = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                // If the group was already checked, the company is listed only when the cached
                // answer is true. The group name is still looked up once for each listed company.
                if (dictGruposConAddon.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictGruposConAddon[companyData.grupoEmpresaS50])
                    {
                        // The group ID drops a leading "COMU". For example, "COMU0001" becomes
                        // "0001", and "0001" stays as it is.
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // Each line reads "group code - group name - company code - company name".
                        // Trim strips the padding from the stored name.
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    // The group database is always named with the "COMU" prefix. For example,
                    // "0001" connects to "COMU0001", and "COMU0001" is used unchanged.
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonImpasivencom(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // The answer is cached before the company is listed, so the next company
                        // of this group takes the branch above.
                        dictGruposConAddon.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        // A false answer is cached as well, so a group without the add-on is never
                        // queried again.
                        dictGruposConAddon.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledImpasivencom.html";

            // An empty list means no group had the add-on. This also covers the case where there
            // were no source companies at all.
            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On Impasivencom no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // This is a warning but not an error. It uses blue and severity 0, the same
                // severity as the OK branch, so it does not raise the overall severity.
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on Importador Excel de facturas en asientos. Será necesario utilizar una serie marcada como \"No certificable\" para su correcto registro en Sage 50. El Addon Importador Excel de facturas en asientos se actualizará automáticamente para que pueda configurar una serie de facturación y automatizar su asignación, le informaremos cuando esté disponible.";

                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                testResult.DiagnosticColor = TestResultColor.Blue;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }
}
