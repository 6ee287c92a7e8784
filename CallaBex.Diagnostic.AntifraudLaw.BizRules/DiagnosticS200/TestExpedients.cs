/*
 * Checks whether expedient maintenance screens carry customizations in a set of companies. The
 * test id, an SQL filter string and a company filter list are fixed at construction and passed
 * unchanged to ConsultasEmpresaS200.GetEmpresasTestExpedients; the id also picks the display name.
 * RunTest groups the returned rows under one heading per "Pantalla" value. It yields OK/Green when
 * no rows come back, or Error/Red at severity 160 with the grouped list otherwise.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestExpedients : DiagnosticBase
    {
        /// <summary>
        /// Reported by GetID; the value "5.3" also selects the first of the two names in GetName.
        /// </summary>
        private string _idTest = "";
        /// <summary>
        /// Forwarded as-is to the query together with _lisEmpresasFiltro; this class never reads or
        /// checks either value.
        /// </summary>
        private string _filtroSql = "";
        private string _lisEmpresasFiltro = "";

        public TestExpedients(string idTest, string filtroSql, string lisEmpresasFiltro)
        {
            this._idTest = idTest;
            this._filtroSql = filtroSql;
            this._lisEmpresasFiltro = lisEmpresasFiltro;
        }

        internal override string GetID() { return this._idTest; }

        internal override string GetName()
        {
            // Exact, case-sensitive comparison; any other id, including an empty one, yields the
            // internal-management name.
            if (this._idTest == "5.3")
                return "Expedientes Gestión";

            return "Expedientes Gestión interna"; 
        }

        internal override string GetDescription()
        {
            return "Comprobar si la pantalla de expedientes tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "Los mantenimientos de Expedientes no están personalizados";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            string textoAux = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // The company filter comes from the constructor, not from sourceCompaniesData. That
            // list is read only for the first entry's database, so it must not be empty.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                {
                    serverInstance = databaseServer,
                    userName = databaseUser,
                    userPassword = databasePassword,
                    database = sourceCompaniesData[0].sqlDatabase
                };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestExpedients(sqlConnectionData,
                                                                this._lisEmpresasFiltro, this._filtroSql);
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // A heading is written whenever the screen differs from the previous row, so
                    // rows must arrive sorted by screen to get one heading per screen. Rows
                    // (A,01),(A,02),(B,01) give "<br/>A: <br/>01 - …<br/>02 - …<br/><br/>B:
                    // <br/>01 - …<br/>". Because textoAux starts empty, a first row with an empty
                    // screen gets no heading.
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
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            // Blank only when the table was null or had no rows, because each row appends at least
            // a company line.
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
        /// A single &lt;br/&gt; is enough here because each screen group already starts with its
        /// own &lt;br/&gt;.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";

            mensaje = "Los siguientes mantenimientos de expedientes están personalizados" + pie;

            return mensaje;
           
        }
    }
}
