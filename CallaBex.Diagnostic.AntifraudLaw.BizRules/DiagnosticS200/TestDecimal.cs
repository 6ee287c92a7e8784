/*
 * Produces a DiagnosticResult listing the companies that
 * ConsultasEmpresaS200.GetEmpresasTestDecimal returns for the supplied codes. RunTest sets the
 * fixed ID, name and description, joins the codes into a comma-separated filter, and queries the
 * database of the first company entry. Each row becomes an HTML "code - name" line. No lines gives
 * green OK with an empty body, since Getbody returns ""; any line gives red Error with severity
 * 160 and the MensajeError heading before the list.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestDecimal : DiagnosticBase
    {
        #region aux


        /// <summary>
        /// Identifier copied into DiagnosticID.
        /// </summary>
        internal override string GetID()
        {
            return "1.4";
        }

        internal override string GetName()
        {
            return "Decimales Euro";
        }
        internal override string GetDescription()
        {
            return "Revisar si los decimales de Euro, son distintos a 2";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Empty text, so an OK result carries an empty body.
        /// </summary>
        internal string Getbody()
        {
            return @"";
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // Company lines from the query; blank after the loop selects OK.
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID(); 

            // Joins codes with commas in input order, e.g. 3 and 4 give "3,4". A blank or
            // whitespace-only first code is overwritten by the next.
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
            // throws on this index.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestDecimal(mySqlConnectionData, lisEmpresasFiltro);
            // Null and zero-row results both leave list blank, so the test passes.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Any row contributes at least " - <br/>", so one returned row is enough
                        // for an Error.
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // One entry with an empty header; its body is set in the branch below.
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
                // Error is paired with red and severity 160; OK uses green and 0.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        /// <summary>
        /// Failure heading ending in a single break, so the first company line follows directly
        /// without a blank line.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"No tienes configurado correctamente los decimales de la moneda Euro a 2 decimales en las empresas: " + EndOfLine;

            return body;
        }
        #endregion

    }
}
