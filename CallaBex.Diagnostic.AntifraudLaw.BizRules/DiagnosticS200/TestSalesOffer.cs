/*
 * Reports which companies have a customised sales offer screen, as one DiagnosticResult. The
 * constructor fixes the ID, an SQL filter and a company list. RunTest queries
 * ConsultasEmpresaS200.GetEmpresasTestSalesOffer with the filter and list, plus connection data
 * built from the supplied credentials. Rows become HTML company lines grouped under a pantalla
 * heading. Any row makes the result an Error, red, with severity 160; no rows make it OK and
 * green.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Comprueba si la pantalla de ofertas de venta se usa Gestión interna o Gestión
    /// </summary>
    /// <remarks>Crs18466 <see cref="CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200.TestSalesOffer"/></remarks>
    public class TestSalesOffer: DiagnosticBase
    {
        private string _idTest = "";
        private string _filtroSql = "";
        private string _lisEmpresasFiltro = "";
        /// <summary>
        /// The three arguments are stored as they are. GetID and GetName read idTest, and RunTest
        /// reads the other two.
        /// </summary>
        public TestSalesOffer(string idTest, string filtroSql, string lisEmpresasFiltro)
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
            // Only "4.1" exactly selects the Gestión title. "4.10" and every other ID are treated
            // as the internal variant, because this is a plain string comparison.
            if (_idTest != "4.1")
            {
                return "Ofertas de Venta Gestión interna";
            }
            else
            {
                return "Ofertas de Venta Gestión";
            }
        }
        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de ofertas de vente tiene personalizaciones";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "El mantenimiento de ofertas no está personalizado.";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string textoEmpresasAfectadas = "";
            string pantalla = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();

            
            // At least one entry in sourceCompaniesData is required, because the [0] index throws
            // on an empty list. The companies queried come from _lisEmpresasFiltro, not from this
            // list.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            ConsultasEmpresaS200 consultasEmpresaS200 = new ConsultasEmpresaS200();

            DataTable allResults = consultasEmpresaS200.GetEmpresasTestSalesOffer(connectionData,_lisEmpresasFiltro, _filtroSql);
            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // pantalla holds the last heading written. It starts empty, so the first row
                    // opens a heading unless its own pantalla value is empty; later rows add a
                    // heading only when the value changes. For example, rows (P,4,A),(P,9,B) give
                    // "<br/>P: <br/>4 - A<br/>9 - B<br/>".
                    if (pantalla != dr["pantalla"].ToString())
                    {
                        textoEmpresasAfectadas = textoEmpresasAfectadas + "<br/>" + dr["pantalla"].ToString()+ ": <br/>";
                        pantalla = dr["pantalla"].ToString();
                    }
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString()  + "<br/>";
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
                // MensajeError ends with one break and the first heading starts with another, so a
                // blank line separates the two.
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


            return "El mantenimiento de ofertas está personalizado para las empresas" +
                   newline;
        }
    }
}
