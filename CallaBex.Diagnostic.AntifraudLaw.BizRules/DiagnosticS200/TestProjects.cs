/*
 * Checks whether the project budget maintenance screens are customized in the given companies, and
 * reports the result as a failing diagnostic. RunTest joins the codes from sourceCompaniesData
 * into a comma list. It calls ConsultasEmpresaS200.GetEmpresasTestProjects on the first company's
 * database and lists the returned rows under one heading per "Pantalla" value. No rows yields
 * OK/Green with Getbody's text; any row yields Error/Red at severity 160 with MensajeError's
 * lead-in and the grouped list.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestProjects : DiagnosticBase
    {
        internal override string GetID() { return "5.1"; }

        internal override string GetName() { return "Proyectos"; }

        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de presupuestos en proyectos tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "Los mantenimientos de proyectos no están personalizados";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            // Previous screen value; a heading is emitted only when the current row's screen
            // differs from it.
            string textoAux = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            string listaEmpresas = "";
            // Comma-joined company codes in input order, e.g. 02, 04, 09 gives "02,04,09"; a
            // leading blank code is replaced by the next one.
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

            // Only the first entry's database is used; the list must not be empty or index 0
            // throws ArgumentOutOfRangeException.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                    = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = sourceCompaniesData[0].sqlDatabase
                    };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestProjects(sqlConnectionData,
                                                    listaEmpresas);
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // Grouping depends on row order. Rows sorted by screen give one heading each,
                    // and an unsorted screen value reappearing later gets a second heading. Rows
                    // (P,01),(P,02) give "<br/>P: <br/>01 - …<br/>02 - …<br/>".
                    if (textoAux != dt["Pantalla"].ToString())
                    {
                        contadorErrores += "<br/>" + dt["Pantalla"].ToString() + ": <br/>";
                        textoAux = dt["Pantalla"].ToString();
                    }

                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new System.Collections.Generic.List<IndividualTestResult>() { individualTestResult };
            // True exactly when the table was null or empty.
            if (string.IsNullOrWhiteSpace(contadorErrores))
            {

                individualTestResult._body = Getbody();

                diagnosticResult.DiagnosticResultText = new System.Collections.Generic.List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError() + contadorErrores;
                diagnosticResult.DiagnosticResultText = new System.Collections.Generic.List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                diagnosticResult.DiagnosticSeverityValue = 160;
            }

            return diagnosticResult;

        }
        /// <summary>
        /// Uses a single &lt;br/&gt; because each screen group opens with its own &lt;br/&gt;.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";

            mensaje = "Los siguientes mantenimientos de proyectos están personalizados" + pie;

            return mensaje;

        }

    }
}
