/*
 * Checks whether the provisions maintenance screen is customized in a set of companies, and
 * reports the result as a failing diagnostic. The company filter is fixed at construction and
 * passed to ConsultasEmpresaS200.GetEmpresasTestProvisions, with connection data for the first
 * company's database. Each returned row becomes "code - name<br/>". No rows gives OK/Green with
 * Getbody's text; any row gives Error/Red at severity 160 with the list after MensajeError's
 * lead-in.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestProvisions : DiagnosticBase
    {
        /// <summary>
        /// Company filter from the constructor, sent unchanged to the query; the codes in
        /// sourceCompaniesData are not used for it.
        /// </summary>
        private string _lisEmpresasFiltro = "";

        public TestProvisions(string lisEmpresasFiltro)
        {
            this._lisEmpresasFiltro = lisEmpresasFiltro;
        }

        internal override string GetID() { return "5.9"; }

        internal override string GetName() { return "Provisiones"; }

        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de provisinoes tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "El mantenimiento de provisiones no está personalizado";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";

            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // sourceCompaniesData supplies only the database name of its first entry and must
            // therefore hold at least one item.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                {
                    serverInstance = databaseServer,
                    userName = databaseUser,
                    userPassword = databasePassword,
                    database = sourceCompaniesData[0].sqlDatabase
                };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestProvisions(sqlConnectionData,
                                                                this._lisEmpresasFiltro);
            // A null result and an empty result both lead to the OK branch.
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // For example, code 03 named Z adds "03 - Z<br/>"; one row is enough to make
                    // the result an error.
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }

            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };

            // Blank exactly when no rows came back.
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
        /// Lead-in followed by two &lt;br/&gt; before the first company line.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";


            mensaje = "El mantenimiento de provisiones está personalizado en las siguientes empresas:" + pie + pie;

            return mensaje;
        }
    }
}
