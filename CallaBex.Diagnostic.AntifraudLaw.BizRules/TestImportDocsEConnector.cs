/*
 * Finds the companies whose group has the eConnector add-on installed in its common database and
 * reports whether any exist. Companies are handled one by one. The first company of each group
 * triggers a single add-on query, and the answer is cached by raw group code so later companies of
 * that group reuse it. Each company in a positive group adds a line built from the group code, the
 * group name read from the system database, the company code and the company name. Only the count
 * of these lines decides between OK and Warning.
 */
using System.Collections.Generic;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    #region Prueba 3.3

    public class TestImportDocsEConnector : DiagnosticBase
    {

        internal override string GetID()
        {
            return "3.3";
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
            return "Importación de documentos usando Add-on eConnector";
        }

        /// <summary>
        /// An empty sourceCompaniesData leaves lstEmp empty, so no query runs and the result is OK.
        /// The help page and result text are written after the loop, so nothing here depends on
        /// which group was checked last.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();

            result.DiagnosticName = this.GetName();
            result.DiagnosticDescription = this.GetDescription();
            result.DiagnosticID = this.GetID();

            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();

            // Connection to the EUROWINSYS system database. It is shared by all companies and used
            // only by GetNombreGrupoS50 to turn a group code into a display name.
            SqlConnectionData sqlDataSE = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS",
            };

            // Add-on answer per group code, where true means installed. Keys are the codes exactly
            // as given, so "01" and "COMU01" are separate entries and each gets its own query.
            Dictionary<string, bool> dictGroupEMP = new Dictionary<string, bool>();

            List<string> lstEmp = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (dictGroupEMP.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictGroupEMP[companyData.grupoEmpresaS50])
                    {
                        // The group name lookup takes the code without its COMU prefix: "COMU01"
                        // gives "01" through Substring(4), while "01" is passed unchanged.
                        string groupName = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        lstEmp.Add(companyData.grupoEmpresaS50 + " - " + consultasEmpresaS50.GetNombreGrupoS50(groupName, sqlDataSE).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }
                else
                {
                    // The common database name always carries the COMU prefix: group "01" maps to
                    // database "COMU01", and "COMU01" is used as is.
                    SqlConnectionData sqlDataCom = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (consultasEmpresaS50.GetInstaladoAddonEConnector(sqlDataCom))
                    {
                        string groupName = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                        // This else branch is reached only when the key is absent, so Add meets no
                        // duplicate. Storing the answer here spares the rest of the group a second
                        // query.
                        dictGroupEMP.Add(companyData.grupoEmpresaS50, true);
                        lstEmp.Add(companyData.grupoEmpresaS50 + " - " + consultasEmpresaS50.GetNombreGrupoS50(groupName, sqlDataSE).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        // Caching the negative answer as well means later companies of this group
                        // go through the first branch and add nothing.
                        dictGroupEMP.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

            result.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledEConnector.html";

            // No company belongs to a group with the add-on, so the result is OK in green with
            // severity 0.
            if (lstEmp.Count == 0)
            {
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "Add-On eConnector no está instalado." } };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Add-on found: the result is a Warning shown in blue, and the severity still
                // stays 0.
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "Se ha detectado que tiene instalado el Add-on Econnect. Si lo utilizas para importar facturas de venta generadas por otra aplicación, será necesario utilizar una serie marcada como \"No certificable\" para su correcto registro en Sage 50. El Add-on Econnect se actualizará automáticamente para que pueda configurar una serie de facturación y automatizar su asignación, le informaremos cuando esté disponible." } };
                result.DiagnosticTestResult = TestResult.Warning;
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 0;
            }

            return result;
        }
    }

    #endregion Prueba 3.3
}
