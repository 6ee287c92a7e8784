/*
 * Reports which companies in a shared SQL database
 * ConsultasEmpresaS200.GetEmpresasTestCalcSalesNotes returns, as a DiagnosticResult. RunTest sets
 * the fixed ID, name and description, turns the company codes into a comma-separated filter, and
 * opens the database named by the first company entry. Each returned row is appended as an HTML
 * "code - name" line. If nothing was appended, the result is green OK with Getbody; otherwise it
 * is red Error with the MensajeError heading followed by the lines.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCalcSalesNotes : DiagnosticBase
    {
        #region aux

        /// <summary>
        /// Identifier copied into DiagnosticID by RunTest.
        /// </summary>
        internal override string GetID()
        {
            return "4.8";
        }

        internal override string GetName()
        {
            // Returned verbatim, including its trailing spaces, as DiagnosticName.
            return "Cálculo de albaranes de venta   ";
        }
        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de albarán de venta tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// OK-branch body, used only when the query returns no company.
        /// </summary>
        internal string Getbody()
        {
            return @"El cálculo de albaranes no está personalizado";
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // Company lines built from the query; a blank value after the loop means OK.
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            // Produces codes joined by commas in input order, e.g. A1 and B2 give "A1,B2". A
            // leading blank or whitespace code is overwritten by the next code.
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
            // Only the first entry's database is used for every company; an empty
            // sourceCompaniesData throws on the [0] index.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCalcSalesNotes(mySqlConnectionData, lisEmpresasFiltro);
            // A null table is treated like an empty one, so list stays blank and the test passes.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // A row adds at least " - <br/>" even with empty columns, so one returned
                        // row is enough to make the result an Error.
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // Single entry with an empty header; its body is set in one of the branches below.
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
                _DiagnosticResultText1._body = this.MensajeError() + list;
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                // Error is paired with red and severity 160; the OK branch uses green and 0.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        /// <summary>
        /// Heading that precedes the company list in the failure body, followed by two line breaks.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El cálculo de albaranes está personalizado" + EndOfLine + EndOfLine; 

            return body;
        }
        #endregion

    }
}
