/*
 * Reports which companies have invoices with IRPF, as an informational diagnostic. RunTest joins
 * the codes from sourceCompaniesData into a comma list and calls
 * ConsultasEmpresaS200.GetEmpresasTestIRPF on the first company's database. It lists each returned
 * row as "code - name". Both outcomes use TestResult.Ignore at severity 0: Green with Getbody's
 * text when there are no rows, Blue with the company list when there are some.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestIRPF : DiagnosticBase
    {
        internal override string GetID() { return "7.3"; }

        internal override string GetName() { return "Uso de IRPF"; }

        /// <summary>
        /// Empty description; the result is identified only by ID 7.3 and its name.
        /// </summary>
        internal override string GetDescription()
        {
            return "";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "No hay facturas con IRPF";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            string listaEmpresas = "";
            // Joins every company code with commas in input order, e.g. A, B gives "A,B". A blank
            // code at the start is replaced by the next one instead of leaving a leading comma.
            foreach (SourceCompanyDataForTesting sCData in sourceCompaniesData)
            {
                if (string.IsNullOrWhiteSpace(listaEmpresas))
                {
                    listaEmpresas = sCData.codigoEmpresa;
                }
                else
                {
                    listaEmpresas += "," + sCData.codigoEmpresa;
                }
            }

            // Reads the database from the first entry only; an empty sourceCompaniesData throws
            // ArgumentOutOfRangeException.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                    = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = sourceCompaniesData[0].sqlDatabase
                    };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestIRPF(sqlConnectionData,
                                                     listaEmpresas);
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // Each row adds text ending in "<br/>", so any row switches RunTest to the
                    // Blue branch.
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            if (string.IsNullOrWhiteSpace(contadorErrores))
            {
                individualTestResult._body = Getbody();

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                // Ignore is set on both branches with severity 0, so only the color and the body
                // tell the two outcomes apart.
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError() + contadorErrores;
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }

            return diagnosticResult;

        }
        /// <summary>
        /// Lead-in for the Blue result; the two &lt;br/&gt; separate it from the company lines.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";


            mensaje = "En las siguientes empresas tiene facturas con IRPF:" + pie + pie;

            return mensaje;
        }
    }
}
