/*
 * Produces a DiagnosticResult stating whether ConsultasEmpresaS200.GetEmpresasTestCalcSalesOffers
 * reports any of the given companies. RunTest stamps the fixed ID, name and description, joins the
 * company codes into a comma-separated filter, and queries the database of the first company
 * entry. Each returned row becomes an HTML "code - name" line. An empty list of lines yields green
 * OK with Getbody; any line yields red Error with the MensajeError heading and the lines.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCalcSalesOffers : DiagnosticBase
    {
        #region aux


        /// <summary>
        /// Identifier that RunTest places in DiagnosticID.
        /// </summary>
        internal override string GetID()
        {
            return "4.3";
        }

        internal override string GetName()
        {
            return "Cálculo de ofertas de venta";
        }
        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de oferta de venta tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Body used when the query returns no companies.
        /// </summary>
        internal string Getbody()
        {
            return @"El cálculo de ofertas no está personalizado";
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // Accumulates the reported companies; if it is blank after the query loop, the OK
            // branch is taken.
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            // Comma-joins codes in input order, so 1, 2 and 3 give "1,2,3". A blank or
            // whitespace-only first code is replaced by the next one, so the filter never starts
            // with a comma.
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
            // All companies are queried in the database of sourceCompaniesData[0]; an empty list
            // makes this index throw ArgumentOutOfRangeException.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCalcSalesOffers(mySqlConnectionData, lisEmpresasFiltro);
            // Both a null table and a table with no rows leave list blank.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Any row appends at least " - <br/>", so a single row, even with empty
                        // fields, turns the outcome into an Error.
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // Single entry with an empty header; the branches below set its body.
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
                // Failure sets Error, red and severity 160, against OK, green and 0 on success.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        /// <summary>
        /// Failure heading; the two breaks put a blank line before the first company.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El cálculo de ofertas está personalizado" + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
