/*
 * Finds calculations that use the invoicing-process function for billing delivery notes, in the
 * given companies, and reports them as a failing diagnostic. RunTest joins the codes from
 * sourceCompaniesData into a comma list. It queries
 * ConsultasEmpresaS200.GetEmpresasTestProcessInvoicingFunc on the first company's database and
 * groups the returned rows under a heading per "Calculo" value. No rows gives OK/Green with
 * Getbody's text; any row gives Error/Red at severity 160 with the grouped list.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestProcessInvoicingFunc : DiagnosticBase
    {
        internal override string GetID() { return "5.10"; }

        internal override string GetName() { return "Cálculo con la función Procesa facturación"; }

        internal override string GetDescription()
        {
            return "Comprobar si hay algún cálculo que utiliza la función procesa, facturar albaranes";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "No se ha detectado ningún cálculo que utiliza la función facturar albaranes";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            string contadorErrores = "";
            // Holds the last calculation heading written, so consecutive rows for the same
            // calculation share one heading.
            string textoAux = "";
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            string listaEmpresas = "";
            // Joins every company code with commas in input order, e.g. 01, 02 gives "01,02". A
            // blank code at the start is dropped because the next code replaces it.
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

            // All companies are queried in the first entry's database; an empty
            // sourceCompaniesData throws ArgumentOutOfRangeException at index 0.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                    = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = sourceCompaniesData[0].sqlDatabase
                    };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestProcessInvoicingFunc(sqlConnectionData,
                                                    listaEmpresas);
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // A new heading starts whenever the calculation differs from the previous row,
                    // so the rows need to be ordered by calculation to avoid repeated headings.
                    // Rows (C1,01),(C1,02),(C2,01) give "<br/>C1: <br/>01 - …<br/>02 -
                    // …<br/><br/>C2: <br/>01 - …<br/>". A first row with an empty calculation gets
                    // no heading because textoAux starts empty.
                    if (textoAux != dt["Calculo"].ToString())
                    {
                        contadorErrores += "<br/>" + dt["Calculo"].ToString() + ": <br/>";
                        textoAux = dt["Calculo"].ToString();
                    }

                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }

            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };

            // Blank only if no row was read, since every row appends a company line.
            if (string.IsNullOrWhiteSpace(contadorErrores))
            {
                individualTestResult._body = Getbody();
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError() + contadorErrores;
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                // Severity 160 with Red, the highest weighting used in this folder.
                diagnosticResult.DiagnosticSeverityValue = 160;
            }
            return diagnosticResult;

          

        }
        /// <summary>
        /// The two &lt;br/&gt; follow the sentence; each calculation group then adds its own
        /// leading &lt;br/&gt;.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";


            mensaje = "Se ha detectado los siguientes cálculos que utilizan la función procesa de facturar albaranes" + pie + pie;

            return mensaje;

        }
    }
}
