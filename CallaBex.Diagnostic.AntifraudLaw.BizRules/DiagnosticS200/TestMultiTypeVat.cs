/*
 * Reports companies whose invoices use more than one VAT type, as an informational diagnostic.
 * RunTest joins the codes from sourceCompaniesData into a comma list and queries
 * ConsultasEmpresaS200.GetEmpresasTestMultiTypeVat on the first company's database. It formats
 * every returned row as "code - name<br/>". With no rows the result is Ignore/Green with Getbody's
 * text. With rows it is Ignore/Blue with MensajeError's lead-in and the list, at severity 0 either
 * way.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestMultiTypeVat : DiagnosticBase
    {
        internal override string GetID() { return "7.2"; }

        internal override string GetName() { return "Multi tipo IVA"; }

        internal override string GetDescription()
        {
            return "Si se utiliza distinto tipo de IVA";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "No hay facturas que utilicen IVA incluido en las líneas";
        }
        /// <summary>
        /// Has no effect on pass or fail: TestResult is Ignore on every path, so the caller sees
        /// the finding only through color and text.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            string listaEmpresas = "";
            // Comma list in input order, e.g. 01, 03 gives "01,03"; leading null or whitespace
            // codes are overwritten by the next code.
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

            // Uses the first entry's database for all companies; the list must contain at least
            // one item or index 0 throws.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                    = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = sourceCompaniesData[0].sqlDatabase
                    };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestMultiTypeVat(sqlConnectionData,
                                                     listaEmpresas);
            // A null table counts as no rows.
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            // Blank exactly when the query returned nothing, because each row appends a company
            // line.
            if (string.IsNullOrWhiteSpace(contadorErrores))
            {
                individualTestResult._body = Getbody();

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError() + contadorErrores;
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                // Blue rather than Red or Orange marks this as information; severity stays 0.
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }

            return diagnosticResult;

        }
        /// <summary>
        /// Lead-in prepended to the company list when rows were found.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";


            mensaje = "En las siguientes empresas tiene facturas con distintos IVA:" + pie + pie;

            return mensaje;
        }


    }
}
