/*
 * Reports which companies have a customised sales contract screen, as a single DiagnosticResult.
 * The constructor fixes the test ID, an SQL filter and a company list. RunTest passes the filter
 * and list, together with connection data, to ConsultasEmpresaS200.GetEmpresasTestSalesContract.
 * The returned rows are written as HTML company lines grouped under a screen heading. No rows
 * gives OK in green; any row gives Error in red with severity 160.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Comprueba si la pantalla de contratos de venta se usa Gestión interna o Gestión
    /// </summary>
    /// <remarks>Crs18466 <see cref="CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200.TestSalesContract"/></remarks>
    public class TestSalesContract: DiagnosticBase
    {
        private string _idTest = "";
        private string _filtroSql = "";
        private string _lisEmpresasFiltro = "";
        /// <summary>
        /// The three values are kept exactly as given and are only read later. GetID and GetName
        /// read idTest, and the query in RunTest reads the filter and the company list.
        /// </summary>
        public TestSalesContract(string idTest, string filtroSql, string lisEmpresasFiltro)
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
            // Only the exact ID "5.6" gets the second name. Every other ID, including null or an
            // empty string, gets the "Gestión interna" name.
            if(_idTest != "5.6")
            {
                return "Contratos de venta Gestión interna";
            }
            else
            {
                return "Contratos de venta Gestión";
            }
        }
        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de contratos de venta tiene personalizaciones";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "El mantenimiento de contratos no está personalizado";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string textoEmpresasAfectadas = "";
            string tmpPantalla = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();

            // Needs at least one entry in sourceCompaniesData, because an empty list throws on the
            // [0] index. The companies actually queried come from _lisEmpresasFiltro, not from
            // this list.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            ConsultasEmpresaS200 consultasEmpresaS200 = new ConsultasEmpresaS200();

            DataTable allResults = consultasEmpresaS200.GetEmpresasTestSalesContract(connectionData, _lisEmpresasFiltro, _filtroSql);
            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // A screen heading is written whenever the Pantalla value differs from the
                    // previous row's value. Rows for one screen are therefore grouped only if the
                    // query returns them next to each other. For example, rows (A,1),(A,2),(B,1)
                    // give "<br/>A: <br/>", then two company lines, then "<br/>B: <br/>" and one
                    // line. A first row whose Pantalla is empty matches the starting value and
                    // gets no heading.
                    if (tmpPantalla != dr["Pantalla"].ToString())
                    {
                        textoEmpresasAfectadas = textoEmpresasAfectadas + "<br/>" + dr["Pantalla"].ToString() + ": <br/>";
                        tmpPantalla = dr["Pantalla"].ToString();
                    }
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + "<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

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
                // MensajeError ends with one <br/> and the first heading starts with another, so a
                // blank line separates the message from the list.
                ResultadoActual._body = MensajeError() + textoEmpresasAfectadas;
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.Error;
                // Red with severity 160 is fixed here, whatever the number of rows or screens
                // found.
                testResultLocal.DiagnosticColor = TestResultColor.Red;
                testResultLocal.DiagnosticSeverityValue = 160;
            }

            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";


            return "El mantenimiento de contratos está personalizado en las siguientes empresas:" +
                   newline;
        }
    }
}
