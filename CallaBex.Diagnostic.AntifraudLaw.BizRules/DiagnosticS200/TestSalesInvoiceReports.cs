/*
 * Lists customised sales invoice reports per company and scores the finding by how many rows the
 * query returns. The constructor fixes the ID, an SQL filter and a company list. RunTest hands the
 * filter and list, with connection data, to
 * ConsultasEmpresaS200.GetEmpresasTestSalesInvoiceReports. Rows are grouped in HTML under an
 * Informe heading. The result is OK in green when there are no rows, or Error in orange with
 * severity ten per row.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Comprueba si la pantalla de informes de facturas de venta se usa Gestión interna o Gestión
    /// </summary>
    /// <remarks>Crs18466 <see cref="CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200.TestSalesInvoiceReports"/></remarks>

    public class TestSalesInvoiceReports: DiagnosticBase
    {
        private string _idTest = "";
        private string _filtroSql = "";
        private string _lisEmpresasFiltro = "";
        public TestSalesInvoiceReports(string idTest, string filtroSql, string lisEmpresasFiltro)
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
            // Only the ID "4.12" gets the plain Gestión title; every other ID gets the internal
            // one.
            if (_idTest != "4.12")
            {
                return "Informes de facturas de venta Gestión interna";
            }
            else
            {
                return "Informes de facturas de venta Gestión";
            }
        }
        internal override string GetDescription()
        {
            return "Comprobar si los informes de facturas están personalizados.";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "No se utilizan informes de facturas personalizados";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string textoEmpresasAfectadas = "";
            string tmpPantalla = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();

            // An empty sourceCompaniesData throws on the [0] index, so at least one company must
            // be supplied.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            ConsultasEmpresaS200 consultasEmpresaS200 = new ConsultasEmpresaS200();

            DataTable allResults = consultasEmpresaS200.GetEmpresasTestSalesInvoiceReports(connectionData, _lisEmpresasFiltro, _filtroSql);
            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Here tmpPantalla tracks the Informe column. A heading is written when a
                    // row's report differs from the one before, so reports come out grouped only
                    // if the rows arrive ordered by report. For example, rows (R1,1),(R1,2),(R2,1)
                    // give headings R1 and R2, with two and one company lines.
                    if (tmpPantalla != dr["Informe"].ToString())
                    {
                        textoEmpresasAfectadas = textoEmpresasAfectadas + "<br/>" + dr["Informe"].ToString() + ": <br/>";
                        tmpPantalla = dr["Informe"].ToString();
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
                // MensajeError supplies one <br/> and each heading adds another in front of
                // itself, so the message and the first report are separated by a blank line.
                ResultadoActual._body = MensajeError() + textoEmpresasAfectadas;
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.Error;
                testResultLocal.DiagnosticColor = TestResultColor.Orange;
                // The severity counts rows, not companies or reports: with rows
                // (R1,1),(R1,2),(R2,1) it is 10 * 3 = 30. allResults is non-null here, because the
                // text can only be empty when the table is null or empty.
                testResultLocal.DiagnosticSeverityValue = 10 * allResults.Rows.Count;
            }

            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";


            return "Los siguientes informes están personalizados:" +
                   newline;
        }
    }
}
