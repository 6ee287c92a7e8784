/*
 * Runs one customisation check over a set of companies that share one SQL database and turns the
 * query outcome into a DiagnosticResult. RunTest first copies the fixed ID, name and description
 * into the result, then joins the company codes into a comma-separated filter and connects to the
 * database named by the first company entry. ConsultasEmpresaS200 returns the companies to report,
 * and each row becomes one HTML line. No lines gives a green OK result with the Getbody text; any
 * line gives a red Error whose body is the MensajeError heading followed by the list.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCalcSalesContract : DiagnosticBase
    {
        #region aux

        /// <summary>
        /// Fixed identifier that RunTest copies into DiagnosticResult.DiagnosticID.
        /// </summary>
        internal override string GetID()
        {
            return "5.8";
        }

        internal override string GetName()
        {
            return "Cálculo de contratos de venta";
        }
        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de contratos de venta tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Body text used only in the OK branch, when the query yields no rows.
        /// </summary>
        internal string Getbody()
        {
            return @"El cálculo de contratos no está personalizado   " ;
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // Collects one HTML line per returned row; whether it is still blank at the end
            // decides between OK and Error.
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            // Codes are joined in list order, so codes 001, 002 and 003 give "001,002,003". The
            // blank test means a blank or whitespace-only code at the start is replaced by the
            // next code instead of leaving a leading comma.
            string lisEmpresasFiltro = "";
            foreach (DiagnosticBase.SourceCompanyDataForTesting itemCompany in sourceCompaniesData)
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
            // Only the first entry's sqlDatabase is used, so every company in the filter is looked
            // up in that one database. An empty sourceCompaniesData makes the [0] index throw
            // ArgumentOutOfRangeException.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCalcSalesContract(mySqlConnectionData, lisEmpresasFiltro);
            // A null table and an empty table are treated the same: list stays blank and the OK
            // branch runs.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Every row adds at least " - <br/>", so even a row with empty columns
                        // makes list non-blank and turns the result into an Error. For example,
                        // code 001 with name A adds "001 - A<br/>".
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // One IndividualTestResult with an empty header is created here; whichever branch runs
            // fills in its body.
            IndividualTestResult _DiagnosticResultText1 = new IndividualTestResult();
            _DiagnosticResultText1._header = "";
            myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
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
                _DiagnosticResultText1._body = this.MensajeError() + list ;
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                // Any reported company gives Error, red and severity 160; the OK branch sets green
                // and 0.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        /// <summary>
        /// Builds the fixed heading that precedes the company list; the two &lt;br/&gt; breaks
        /// leave a blank line before the first company.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El cálculo de contratos está personalizado para las siguientes empresas:" + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
