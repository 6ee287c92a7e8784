/*
 * Runs a configurable informational check whose id, name, success text and query inputs all come
 * from the constructor. RunTest passes the company filter, _filtro and _tabla to
 * ConsultasEmpresaS200.GetEmpresasTestVarios against the first company's database, then lists each
 * returned row as "code - name". Both outcomes use TestResult.Ignore at severity 0. No rows gives
 * Green with _textoOK; rows give Blue with a lead-in that embeds the test name.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestVarios : DiagnosticBase
    {
        private string _lisEmpresasFiltro = "";
        /// <summary>
        /// Returned by GetID as the diagnostic's identifier.
        /// </summary>
        private string _gesId = "";
        /// <summary>
        /// Used both as the diagnostic name and inside the error lead-in built by MensajeError.
        /// </summary>
        private string _nameTest = "";
        /// <summary>
        /// _filtro and _tabla are forwarded unchanged to the query; this class does not inspect
        /// them.
        /// </summary>
        private string _filtro = "";
        private string _tabla = "";
        /// <summary>
        /// Body returned by Getbody when the query finds no rows.
        /// </summary>
        private string _textoOK = "";

        public TestVarios(string lisEmpresasFiltro, string gesId, string nameTest, string filtro, string tabla, string textOK)
        {
            this._lisEmpresasFiltro = lisEmpresasFiltro;
            this._gesId = gesId;
            this._nameTest = nameTest;
            this._filtro = filtro;
            this._tabla = tabla;
            this._textoOK = textOK;
        }

        internal override string GetID() { return this._gesId; }

        internal override string GetName() { return this._nameTest; }

        internal override string GetDescription()
        {
            return "";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return this._textoOK;
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";

            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // Only the first entry's database is read; an empty sourceCompaniesData throws
            // ArgumentOutOfRangeException at index 0.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                {
                    serverInstance = databaseServer,
                    userName = databaseUser,
                    userPassword = databasePassword,
                    database = sourceCompaniesData[0].sqlDatabase
                };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestVarios(sqlConnectionData,
                                                this._lisEmpresasFiltro, this._filtro, this._tabla);
            // A null table is handled like an empty one.
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // Each row adds a line ending in "<br/>", so any row moves the result to the
                    // Blue branch.
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new System.Collections.Generic.List<IndividualTestResult>() { individualTestResult };

            // Blank exactly when the query returned no rows.
            if (string.IsNullOrWhiteSpace(contadorErrores))
            {

                individualTestResult._body = Getbody();

                diagnosticResult.DiagnosticResultText = new System.Collections.Generic.List<IndividualTestResult>() { individualTestResult };
                // Ignore on both paths with severity 0; only the color (Green or Blue) and the
                // body separate the outcomes.
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError() + contadorErrores;
                diagnosticResult.DiagnosticResultText = new System.Collections.Generic.List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;              
                diagnosticResult.DiagnosticSeverityValue = 0;
            }

            return diagnosticResult;

        }
        /// <summary>
        /// The lead-in includes the constructor's test name, e.g. a name N gives "…con Importe N:"
        /// followed by two &lt;br/&gt;.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";

            mensaje = "En las siguientes empresas tiene facturas con Importe " + this._nameTest + ":" + pie + pie;

            return mensaje;

        }
    }
}
