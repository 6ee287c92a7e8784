/*
 * Lists the companies whose sales delivery note screen is customised and turns that into one
 * DiagnosticResult with ID 4.6. Only the company filter comes from the constructor. RunTest passes
 * it, with connection data, to ConsultasEmpresaS200.GetEmpresasTestSalesDeliveryNotes. Rows are
 * written as HTML company lines under a heading for each screen. The result is OK and green when
 * there are no rows; otherwise it is Error, red, with severity 160.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Comprueba si la pantalla de albaranes de venta se usa Gestión interna o Gestión
    /// </summary>
    /// <remarks>Crs18505 <see cref="CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200.TestSalesDeliveryNotes"/></remarks>

    public class TestSalesDeliveryNotes: DiagnosticBase
    {
        
        /// <summary>
        /// This company filter is handed unchanged to the query. The class never reads the company
        /// codes in sourceCompaniesData.
        /// </summary>
        private string _lisEmpresasFiltro = "";
        public TestSalesDeliveryNotes(string lisEmpresasFiltro)
        {
            _lisEmpresasFiltro = lisEmpresasFiltro;
        }
        internal override string GetID()
        {
            return "4.6";
        }
        internal override string GetName()
        {            
            return "Albaranes de venta";            
        }
        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de albarán de venta tiene personalizaciones";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "El mantenimiento de albaranes no está personalizado.        ";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string textoEmpresasAfectadas = "";
            string tmpPantalla = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();

            // At least one entry in sourceCompaniesData is required because of the [0] index. An
            // empty list throws before the query runs.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            ConsultasEmpresaS200 consultasEmpresaS200 = new ConsultasEmpresaS200();

            DataTable allResults = consultasEmpresaS200.GetEmpresasTestSalesDeliveryNotes(connectionData, _lisEmpresasFiltro);
            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // A new heading is written each time the screen value changes from the
                    // previous row, so the grouping depends on the row order the query returns.
                    // For example, rows (X,2),(Y,2) give two headings with one line each, and
                    // company 2 appears twice.
                    if(tmpPantalla != dr["pantalla"].ToString())
                    {
                        textoEmpresasAfectadas = textoEmpresasAfectadas + "<br/>" + dr["pantalla"].ToString() + ": <br/>";
                        tmpPantalla = dr["pantalla"].ToString();
                    }
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + "<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

            // A non-empty table can never leave only whitespace here, because every row adds " - "
            // and "<br/>". The check is therefore false as soon as one row exists.
            if (string.IsNullOrWhiteSpace(textoEmpresasAfectadas))
            {
                ResultadoActual._body = Getbody();
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.OK;
                testResultLocal.DiagnosticColor = TestResultColor.Green;
                testResultLocal.DiagnosticSeverityValue = 0;
            }
            else
            {
                // MensajeError ends with one <br/> and the first screen heading starts with
                // another, so a blank line separates the message from the list.
                ResultadoActual._body = MensajeError() + textoEmpresasAfectadas;
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.Error;
                testResultLocal.DiagnosticColor = TestResultColor.Red;
                testResultLocal.DiagnosticSeverityValue = 160;
            }

            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";


            return "El mantenimiento de albaranes está personalizado." +
                   newline;
        }
    }
}
