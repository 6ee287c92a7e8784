/*
 * Lists companies whose sales-order screens carry customizations, using a company filter given to
 * the constructor. RunTest sends that filter to GetEmpresasTestSalesOrders on the first company's
 * database and writes the rows as HTML lines, with a heading for each screen. An empty result
 * gives a green OK; otherwise the result is a red error of severity 160 followed by the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestSalesOrders : DiagnosticBase
    {
        /// <summary>
        /// Passed unchanged to the query. sourceCompaniesData supplies only the database name.
        /// </summary>
        private string _lisEmpresasFiltro = "";
        
        public TestSalesOrders(string lisEmpresasFiltro)
        {
            _lisEmpresasFiltro = lisEmpresasFiltro;
        }
        

        internal override string GetID()
        {
            return "4.4";
        }

        internal override string GetName()
        {
            return "Pedidos de venta Gestión";
        }
        
        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de pedidos de venta tiene personalizaciones    ";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal string Getbody()
        {
            string sResult = "El mantenimiento de pedidos no está personalizado.";

            return sResult;
        }


        internal override DiagnosticResult RunTest(string databaseServer
                                                , string databaseUser
                                                , string databasePassword
                                                , List<SourceCompanyDataForTesting> sourceCompaniesData)
        {

            string sResultado = "";
            // Screen of the previous row. It starts as "", so the first row writes a heading
            // unless its pantalla value is itself empty.
            string sPantallaAnt = "";

            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // The first entry's database is used, so sourceCompaniesData must hold at least one
            // element or the index throws.
            SqlConnectionData conData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase,
            };

            ConsultasEmpresaS200 datEmpresasS200 = new ConsultasEmpresaS200();

            DataTable dt = datEmpresasS200.GetEmpresasTestSalesOrders(conData, _lisEmpresasFiltro);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dtRow in dt.Rows)
                {
                    // A heading is written whenever pantalla differs from the previous row, so
                    // rows are grouped only when they arrive consecutively. For example, rows
                    // (P1,1), (P1,2), (P2,1) give "<br/>P1: <br/>1 - …<br/>2 - …<br/><br/>P2:
                    // <br/>1 - …<br/>".
                    if (sPantallaAnt != dtRow["pantalla"].ToString())
                    {
                        sResultado = sResultado + "<br/>" + dtRow["pantalla"].ToString() + ": <br/>";
                        sPantallaAnt = dtRow["pantalla"].ToString();
                    }

                    sResultado = sResultado + dtRow["CodigoEmpresa"].ToString() + " - " + dtRow["empresa"].ToString() + "<br/>";
                }
            }



            IndividualTestResult individualResult = default;
            individualResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };

            // Whitespace-only text counts as empty, so the OK path is taken when no row was
            // written.
            if (String.IsNullOrWhiteSpace(sResultado))
            {
                individualResult._body = Getbody();
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Short intro line with one break, then the grouped company list.
                individualResult._body = MensajeError() + sResultado;
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                diagnosticResult.DiagnosticSeverityValue = 160;
            }



            return diagnosticResult;
        }

        string MensajeError()
        {
            string sResult = string.Empty;

            string nLineBreak = "<br/>";

            sResult = "El mantenimiento de pedidos está personalizado." + nLineBreak;

            return sResult;
        }
    }
}
