/*
 * Reports which companies have a customised sales invoice screen, producing one DiagnosticResult.
 * The constructor stores an ID, an SQL filter and a company list. GetName picks one of two titles
 * from the ID, and RunTest sends the filter and list to
 * ConsultasEmpresaS200.GetEmpresasTestSalesInvoice. Unlike the screen-grouped tests, the rows are
 * listed flat as company lines with no heading. No rows gives OK in green; any row gives Error in
 * red at severity 160.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Comprueba si el mantenimiento de facturas se usa Gestión interna o Gestión
    /// </summary>
    /// <remarks>Crs18466 <see cref="CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200.TestSalesInvoice"/></remarks>

    public class TestSalesInvoice: DiagnosticBase
    {
        private string _idTest = "";
        private string _filtroSql = "";
        private string _lisEmpresasFiltro = "";
        /// <summary>
        /// The values are stored unchanged; none of them is checked for null or empty here.
        /// </summary>
        public TestSalesInvoice(string idTest, string filtroSql, string lisEmpresasFiltro)
        {
            _idTest = idTest;
            _filtroSql = filtroSql;
            _lisEmpresasFiltro = lisEmpresasFiltro;
        }
        internal override string GetID()
        {
            return _idTest;
        }
        internal override string GetName()
        {
            // Any ID other than exactly "4.9" is named as the internal variant, so "4.8" gives
            // "Facturas de venta Gestión interna".
            if (_idTest != "4.9")
            {
                return "Facturas de venta Gestión interna";
            }
            else
            {
                return "Facturas de venta Gestión";
            }
            
        }
        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de facturas de venta tiene personalizaciones";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "El mantenimiento de facturas no está personalizado.";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string textoEmpresasAfectadas = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();

            // sourceCompaniesData needs at least one entry for the [0] index, even though the
            // companies searched come from _lisEmpresasFiltro.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            ConsultasEmpresaS200 consultasEmpresaS200 = new ConsultasEmpresaS200();

            DataTable allResults = consultasEmpresaS200.GetEmpresasTestSalesInvoice(connectionData, _lisEmpresasFiltro, _filtroSql);
            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Each row gives one "code - name<br/>" line, so a company returned twice is
                    // listed twice. A null or empty table leaves the text empty, which leads to
                    // OK.
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString()+ "<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

            // The outcome depends only on whether any row came back. The severity does not scale
            // with the number of companies.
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
                // MensajeError ends in two <br/> breaks, which leaves a blank line before the
                // first company.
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


            return "El mantenimiento de facturas está personalizado." +
                   newline + newline;
        }
    }
}
