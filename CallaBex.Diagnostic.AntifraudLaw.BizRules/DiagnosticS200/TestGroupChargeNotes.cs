/*
 * Flags companies that have customers allowed to group charge notes into one invoice, and reports
 * them as a warning-level diagnostic. The company filter is fixed at construction and passed to
 * ConsultasEmpresaS200.GetEmpresasTestGroupNotes, with connection data for the first company's
 * database. Each returned row becomes a "code - name" line. No rows gives OK/Green with Getbody's
 * text; any row gives Error shown in Orange at severity 10, below the 160 used by the red tests.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestGroupChargeNotes : DiagnosticBase
    {
        /// <summary>
        /// Company filter forwarded untouched to the query; RunTest does not build it from
        /// sourceCompaniesData.
        /// </summary>
        private string _lisEmpresasFiltro = "";

        public TestGroupChargeNotes(string lisEmpresasFiltro)
        {
            this._lisEmpresasFiltro = lisEmpresasFiltro;
        }
        internal override string GetID() { return "2.2"; }

        internal override string GetName() { return "Agrupación de notas de cargo"; }

        internal override string GetDescription()
        {
            return "Comprobar si hay clientes que permitan agrupar notas de cargo";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "No se utilizan agrupaciones de notas de cargo en las facturas.";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";

            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // Only sourceCompaniesData[0].sqlDatabase is read, so the list must hold at least one
            // item or the index throws ArgumentOutOfRangeException.
            CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData sqlConnectionData
                 = new CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories.SqlConnectionData()
                 {
                     serverInstance = databaseServer,
                     userName = databaseUser,
                     userPassword = databasePassword,
                     database = sourceCompaniesData[0].sqlDatabase
                 };
            System.Data.DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestGroupNotes(sqlConnectionData,
                                                        this._lisEmpresasFiltro);
            // A null table is handled like an empty one and leads to the OK branch.
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // One line per row in table order, e.g. code 07 with name X gives "07 -
                    // X<br/>". Any row makes the text non-blank and so selects the error branch.
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            // Blank exactly when no rows were returned.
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
                // Orange with severity 10 rather than Red with 160, so this finding weighs far
                // less than the red checks.
                diagnosticResult.DiagnosticColor = TestResultColor.Orange;
                diagnosticResult.DiagnosticSeverityValue = 10;
            }


            return diagnosticResult;

          

        }
        /// <summary>
        /// The lead-in explains why the flag matters: charge notes from different VAT settlement
        /// periods must not be grouped together.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";

            mensaje = " Hay clientes que tienen la marca de agrupar notas de cargo, se debe tener en cuenta que no se debe agrupar " + pie +
                "notas de cargo que pertenecen a periodos de liquidación de IVA distintos, estos clientes están en las empresas: "
                  + pie + pie;

            return mensaje;

        }
    }



}
