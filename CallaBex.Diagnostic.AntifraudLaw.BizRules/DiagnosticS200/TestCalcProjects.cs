using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Diagnostic 5.2. Fails when the project calculations have customised scripts in any selected
    /// company.
    /// </summary>
    public class TestCalcProjects : DiagnosticBase
    {
        internal override string GetID() { return "5.2"; }

        internal override string GetName() { return "Cálculo de proyectos"; }

        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de proyectos tiene personalizaciones";
        }

        internal override string GetLastTestedCompanyInCaseOfError() { return ""; }

        internal string Getbody()
        {
            return "El cálculo de proyectos no está personalizado";
        }

        /// <summary>
        /// sourceCompaniesData must have at least one entry. Only the first entry's database is
        /// opened, and all companies are queried there.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string contadorErrores = "";
            string textoAux = "";
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            string listaEmpresas = "";
            // Comma-joins the codes, e.g. "1,2,3". Blank codes at the start leave no empty slot,
            // because a blank filter is overwritten.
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

            SqlConnectionData sqlConnectionData = new SqlConnectionData()
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase
            };
            DataTable empre = new ConsultasEmpresaS200().GetEmpresasTestCalcProjects(sqlConnectionData, listaEmpresas);
            // No table or no rows means nothing is customised, so the test passes.
            if (empre != null && empre.Rows.Count > 0)
            {
                // Consecutive rows of the same calculation share one heading.
                foreach (DataRow dt in empre.Rows)
                {
                    // Grouping depends on the query's row order. Rows of one calculation that are
                    // not adjacent repeat the heading. textoAux starts empty, so a first row with
                    // an empty Calculo gets no heading.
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
                // Each group after the heading begins with its own <br/>, which separates the
                // blocks.
                individualTestResult._body = "El cálculo de proyectos está personalizado<br/>" + contadorErrores;
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                // Red with severity 160, against green and 0 when no row is returned.
                diagnosticResult.DiagnosticSeverityValue = 160;
            }

            return diagnosticResult;
        }
    }
}
