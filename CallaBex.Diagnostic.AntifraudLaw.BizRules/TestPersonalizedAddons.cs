/*
 * Reports an Error when any company group has custom modules defined in its common database. Group
 * codes are visited in the order of sourceCompaniesData, and each distinct code is queried once
 * against its COMU-prefixed database. The loop stops at the first group whose query returns at
 * least one row. Only a single flag survives the loop, so the result does not name the group that
 * matched.
 */
using System.Collections.Generic;
using System.Linq;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{

    #region Prueba 3.4

    public class TestPersonalizedAddons : DiagnosticBase
    {

        internal override string GetID()
        {
            return "3.4";
        }
        internal override string GetDescription()
        {
            return "Si hay activos Add-ons creados con Plugin de personalización";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal override string GetName()
        {
            return "Add-on personalizados";
        }

        /// <summary>
        /// The result is OK when the company list is empty, or when every group's query returns
        /// null or an empty table.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();

            result.DiagnosticName = this.GetName();
            result.DiagnosticDescription = this.GetDescription();
            result.DiagnosticID = this.GetID();

            // consultasEmpresaS50 takes no part in the check below; only consultasCodComercial is
            // queried.
            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();

            ConsultasCodComS50 consultasCodComercial = new ConsultasCodComS50();

            bool isPlugin = false;

            // Group codes already queried, compared as exact strings. A company from a group
            // already in the list is skipped without another query.
            List<string> mylstGroup = new List<string>();

            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (!mylstGroup.Contains(companyData.grupoEmpresaS50))
                {
                    mylstGroup.Add(companyData.grupoEmpresaS50);

                    // The common database name is the group code with COMU added when it is not
                    // already present, for example "01" becomes "COMU01".
                    SqlConnectionData sqlDataCom = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    System.Data.DataTable dataTable = consultasCodComercial.GetModulosPersonalizados(sqlDataCom);

                    // A null table counts the same as an empty one. The break ends the loop at the
                    // first hit, because one group with custom modules already fixes the outcome.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        isPlugin = true;
                        break;
                    }
                }
            }

            // Both branches below replace this text, so only the help page set next carries over.
            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

            result.DiagnosticHelpURI = BaseHelpUrl + "TestPersolized.html";

            if (isPlugin == false)
            {
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "No hay Add-ons personalizados activos." } };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "Se han detectado Add-ons personalizados activos. Revise si las personalizaciones afectan al proceso de facturación de venta."} };
                // Custom modules found: the result is an Error with severity 10, shown in blue
                // instead of red.
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 10;
            }

            return result;
        }
    }

    #endregion Prueba 3.4
}
