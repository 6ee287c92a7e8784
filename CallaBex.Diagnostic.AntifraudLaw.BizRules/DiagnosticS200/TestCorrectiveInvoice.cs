/*
 * Reports companies returned by ConsultasEmpresaS200.GetEmpresasTestCorrectiveInvoice as a
 * DiagnosticResult. RunTest sets the fixed ID, name and description, joins the company codes into
 * a comma-separated filter, and queries the database named by the first company entry. Each
 * returned row becomes an HTML "code - name" line. With no lines the result is OK and green, with
 * an empty body because Getbody returns "". With any line it is an Error shown in orange with
 * severity 20, a lower value than the 160 used by the red tests in this folder.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCorrectiveInvoice : DiagnosticBase
    {
        #region aux

        /// <summary>
        /// Fixed identifier copied into DiagnosticID.
        /// </summary>
        internal override string GetID()
        {
            return "2.5";
        }

        internal override string GetName()
        {
            return "Utiliza facturas rectificativas";
        }
        internal override string GetDescription()
        {
            return "En la configuración de la empresa, tiene activada la utilización de facturas rectificativas";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Returns an empty string, so an OK result from this test carries an empty body.
        /// </summary>
        internal string Getbody()
        {
            return @"";
        }

        #endregion

        # region Test


        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            // Lines for the reported companies; a blank value after the loop selects OK.
            string list = "";
            string lisEmpresasFiltro = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();
            // Joins codes with commas in input order, e.g. 01 and 02 give "01,02"; a leading blank
            // code is overwritten by the next code.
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
            // Every company is queried in the database of sourceCompaniesData[0]; an empty list
            // throws at this index.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCorrectiveInvoice(mySqlConnectionData, lisEmpresasFiltro);
            // A null result counts the same as zero rows.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // A row always adds at least " - <br/>", so any returned row makes the
                        // outcome an Error.
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // Single entry whose header stays empty; its body is set below.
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
                myResult.DiagnosticTestResult = TestResult.Error;
                // This test marks failures orange with severity 20 rather than red with 160, while
                // the result kind is still Error.
                myResult.DiagnosticColor = TestResultColor.Orange;
                myResult.DiagnosticSeverityValue = 20;
            }
            return myResult;

        }

        /// <summary>
        /// Failure heading in two sentences: the first ends in one break, the second in two,
        /// leaving a blank line before the company list.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"Se detecta que la configuración de la empresa no tiene activada las facturas rectificativas en las siguientes empresas." + EndOfLine;
            body += @"Recuerde que para modificar una factura se debe realizar una factura rectificativa y que no se permite la modificación de una factura" + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
