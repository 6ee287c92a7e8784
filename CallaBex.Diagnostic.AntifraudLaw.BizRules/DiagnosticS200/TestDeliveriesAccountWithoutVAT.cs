/*
 * Checks the given companies for a problem in how deliveries on account are set up, and reports
 * the outcome as one diagnostic. RunTest joins the company codes into a comma-separated string. It
 * queries ConsultasEmpresaS200 through connection data for the first company's database, and turns
 * every returned row into a "code - name" HTML line. No rows gives OK/Green with Getbody's text;
 * any row gives Error/Red at severity 160, with MensajeError's lead-in followed by the list.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestDeliveriesAccountWithoutVAT : DiagnosticBase
    {
        internal override string GetID() { return "2.4"; }

        internal override string GetName() { return "Entregas a cuenta Sin IVA"; }

        internal override string GetDescription()
        {
            return "La configuración de las entregas a cuenta este bien configurado";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        /// <summary>
        /// Success text, used as the body only when the query returns no rows.
        /// </summary>
        internal string Getbody()
        {
            return "Al generar una entrega a cuenta, ésta genera factura.";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            string listaEmpresas = "";
            // Builds the filter from every company code in input order, e.g. codes 01, 02 and 05
            // give "01,02,05". A null or whitespace code met while the string is still blank is
            // overwritten by the next code, so leading blank codes drop out.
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

            // Every company is queried in the database of the first entry, so sourceCompaniesData
            // needs at least one item; an empty list throws ArgumentOutOfRangeException at index
            // 0.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                    = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = sourceCompaniesData[0].sqlDatabase
                    };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestDeliveriesAccountWithoutVAT(sqlConnectionData,
                                                          listaEmpresas);
            // A null table and an empty table end the same way: contadorErrores stays empty and
            // the OK branch runs.
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // Each row appends text ending in "<br/>", so contadorErrores is blank exactly
                    // when no row came back, which is what the check below tests.
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            // Each branch replaces this list with a new one-element list holding the same
            // individualTestResult, so the body set in that branch is what the caller receives.
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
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
                diagnosticResult.DiagnosticSeverityValue = 160;
            }

            return diagnosticResult;

        }
        /// <summary>
        /// Fixed HTML lead-in placed before the company list; the two trailing &lt;br/&gt; separate
        /// it from the first company line.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";


            mensaje = " Se detecta que la configuración de las entregas a cuenta no es correcta y es necesario revisar su tratamiento," + pie +
                     " porque todas las entregas a cuenta, deben de generar factura para su declaración de IVA en las siguientes empresas:" + pie + pie;

            return mensaje;

        }

    }



}
