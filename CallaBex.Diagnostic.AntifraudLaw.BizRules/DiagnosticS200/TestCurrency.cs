/*
 * Produces a DiagnosticResult listing the companies that
 * ConsultasEmpresaS200.GetEmpresasTestCurrency returns for the given codes. RunTest stamps the
 * fixed ID, name and description, joins the codes into a comma-separated filter, and queries the
 * database named by the first company entry. Returned rows become HTML "code - name" lines. None
 * gives green OK, with an empty body because Getbody returns ""; any line gives red Error with
 * severity 160 and the MensajeError heading before the list.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCurrency : DiagnosticBase
    {
        #region aux
     
        /// <summary>
        /// Identifier copied into DiagnosticID by RunTest.
        /// </summary>
        internal override string GetID()
        {
            return "1.3";
        }

        internal override string GetName()
        {
            return "Empresa moneda Euro";
        }
        internal override string GetDescription()
        {
            return "Revisar si la empresa tiene configurado la moneda €";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Empty text, so an OK result has an empty body.
        /// </summary>
        internal string Getbody()
        {
            return @"";
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // Company lines from the query; blank after the loop means the test passes.
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID(); 

            // Comma-joins codes in input order, so 100 and 200 give "100,200". A blank first code
            // is replaced by the next one instead of producing a leading comma.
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
            // The first entry's database is used for all companies; an empty sourceCompaniesData
            // throws ArgumentOutOfRangeException here.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCurrency(mySqlConnectionData, lisEmpresasFiltro);
            // A null table is handled like an empty one, leaving list blank.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Each row appends at least " - <br/>", so a single returned row makes the
                        // result an Error.
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // One entry with an empty header; each branch sets its body.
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
                // Failure is Error, red, severity 160; success is OK, green, 0.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        /// <summary>
        /// Heading for the failure body, followed by two breaks before the company lines.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"Las siguientes empresas tienen una moneda base distinta al €uro " + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
