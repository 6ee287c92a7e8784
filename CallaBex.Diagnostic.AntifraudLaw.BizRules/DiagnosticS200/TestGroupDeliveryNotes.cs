/*
 * Flags companies that have customers allowed to group delivery notes into one invoice, and
 * reports them as a warning-level diagnostic. The company filter is fixed at construction and sent
 * to ConsultasEmpresaS200.GetEmpresasTestGroupNotes, using connection data built for the first
 * company's database. Every returned row becomes a "code - name" HTML line. An empty result gives
 * OK/Green with Getbody's text, and any row gives Error in Orange at severity 10.
 */
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestGroupDeliveryNotes : DiagnosticBase
    {
        /// <summary>
        /// Company filter passed unchanged to the query; the codes in sourceCompaniesData are not
        /// used to build it.
        /// </summary>
        private string _lisEmpresasFiltro = "";

        public TestGroupDeliveryNotes(string lisEmpresasFiltro)
        {
            this._lisEmpresasFiltro = lisEmpresasFiltro;
        }
        internal override string GetID() { return "2.1"; }

        internal override string GetName() { return "Agrupación de Albaranes"; }

        internal override string GetDescription()
        {
            return "Comprobar si hay clientes que permitan agrupar albaranes";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "No se utiliza la agrupación de albaranes en las facturas";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // The database name comes from the first list entry only, so an empty
            // sourceCompaniesData throws ArgumentOutOfRangeException here.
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
            // Null and empty tables both leave contadorErrores empty.
            if (empre != null && empre.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dt in empre.Rows)
                {
                    // For each row, code 12 and name Y produce "12 - Y<br/>", so a single row
                    // already makes the text non-blank.
                    contadorErrores += dt["CodigoEmpresa"].ToString() + " - " + dt["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualTestResult = new IndividualTestResult();
            individualTestResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            // True exactly when the query produced no rows.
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
                // Warning level: Orange at severity 10, where the red tests in this folder use
                // 160.
                diagnosticResult.DiagnosticColor = TestResultColor.Orange;
                diagnosticResult.DiagnosticSeverityValue = 10;
            }

            return diagnosticResult;
            
        }
        /// <summary>
        /// The lead-in states the rule behind the check: delivery notes from different VAT
        /// settlement periods must not be grouped together.
        /// </summary>
        private string MensajeError()
        {
            string mensaje = string.Empty;
            string pie = "<br/>";


            mensaje = " Hay clientes que tienen la marca de agrupar albaranes, se debe tener en cuenta que no se debe agrupar " + pie +
                 "albaranes que pertenecen a periodos de liquidación de IVA distintos, estos clientes están en las empresas: "
                      + pie + pie;

            return mensaje;

        }

    }



}
