using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Diagnostic 5.5. Reports the companies whose file (expediente) calculation is customised.
    /// Any listed company makes the whole test fail.
    /// </summary>
    public class TestCalcExpedients : DiagnosticBase
    {
        internal override string GetID() { return "5.5"; }

        internal override string GetName() { return "Cálculo de expedientes"; }

        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de expedientes tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "El cálculo de expedientes no está personalizado";
        }

        /// <summary>
        /// sourceCompaniesData must not be empty, because the database is always taken from entry
        /// 0. Every company is then queried in that one database.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            string lisEmpresasFiltro = "";
            // Joins the codes with commas, e.g. codes 1, 2 and 3 give "1,2,3". A blank filter is
            // replaced rather than extended, so leading blank codes are dropped.
            foreach (SourceCompanyDataForTesting itemCompany in sourceCompaniesData)
            {
                if (string.IsNullOrWhiteSpace(lisEmpresasFiltro))
                {
                    lisEmpresasFiltro = itemCompany.codigoEmpresa;
                }
                else
                {
                    lisEmpresasFiltro += "," + itemCompany.codigoEmpresa;
                }
            }
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase
            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCalcExpedients(mySqlConnectionData, lisEmpresasFiltro);
            // A null table or zero rows leaves the list empty, which counts as OK.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    // Even a row with an empty code and name adds " - <br/>", which is not
                    // whitespace. Any row at all therefore fails the test.
                    list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult _DiagnosticResultText1 = new IndividualTestResult();
            _DiagnosticResultText1._header = "";
            if (string.IsNullOrWhiteSpace(list))
            {
                _DiagnosticResultText1._body = Getbody();
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                myResult.DiagnosticTestResult = TestResult.OK;
                myResult.DiagnosticColor = TestResultColor.Green;
                myResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                _DiagnosticResultText1._body = "El cálculo de expedientes está personalizado para las siguientes empresas:<br/><br/>" + list;
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                // Failure is red with severity 160, against green and 0 for a pass.
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;
        }
    }
}
