/*
 * Checks a group of companies in one SQL database for the condition that
 * ConsultasEmpresaS200.GetEmpresasTestCalcSalesInvoice reports, and packages the answer as a
 * DiagnosticResult. RunTest fills in the fixed ID, name and description, builds a comma-separated
 * filter from the company codes, and queries the database of the first company entry. Returned
 * rows are rendered as "code - name" HTML lines. An empty rendering produces a green OK result
 * carrying Getbody; otherwise a red Error carries the MensajeError heading plus the lines.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCalcSalesInvoice : DiagnosticBase
    {
        #region aux


        /// <summary>
        /// Fixed identifier copied into the result's DiagnosticID.
        /// </summary>
        internal override string GetID()
        {
            return "4.11";
        }

        internal override string GetName()
        {
            return "Cálculo de facturas de venta";
        }
        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de facturas de venta tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Text placed in the body when no company is returned.
        /// </summary>
        internal string Getbody()
        {
            return @"El cálculo de facturas no está personalizado";
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // HTML list of reported companies; a blank value after the loop selects the OK branch.
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            // Joins codes in input order with commas, e.g. 010 and 020 give "010,020". Because the
            // check is for blank rather than for the first pass, a leading blank code is
            // overwritten by the following one.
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
            // The database comes from sourceCompaniesData[0] alone, so all listed companies must
            // live in that database; an empty list throws at this index.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCalcSalesInvoice(mySqlConnectionData, lisEmpresasFiltro);
            // Null or zero rows both leave list blank, which leads to OK.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Each row contributes at least " - <br/>", so any returned row, even one
                        // with empty columns, forces the Error branch.
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // The single result entry keeps an empty header; the branches below set its body.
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
                // Failure is reported as Error in red with severity 160; success uses green and 0.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        /// <summary>
        /// Heading for the failure body; the two trailing breaks separate it from the company
        /// lines.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El cálculo de facturas está personalizado" + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
