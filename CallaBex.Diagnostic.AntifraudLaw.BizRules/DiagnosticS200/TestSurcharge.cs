/*
 * Finds which of the selected companies have invoices with a surcharge and lists them in a
 * DiagnosticResult with ID 7.4. RunTest joins the company codes with commas and passes them, with
 * connection data, to ConsultasEmpresaS200.GetEmpresasTestSurcharge. It then writes one HTML line
 * per returned row. Both outcomes report TestResult.Ignore with severity 0; only the text and the
 * colour differ, green for none and blue for some.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestSurcharge: DiagnosticBase
    {
        internal override string GetID()
        {
            return "7.4";
        }
        internal override string GetName()
        {
            return "Recargo";
        }

        /// <summary>
        /// The description is empty, so DiagnosticDescription is set to an empty string.
        /// </summary>
        internal override string GetDescription()
        {
            return "";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "No hay facturas con recargo";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {

            string textoEmpresasAfectadas = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();


            // The company codes are joined with commas, so 1 and 20 give "1,20". A blank first
            // code is replaced by the next one rather than joined, because the string still tests
            // as blank.
            string textoCodigoEmpresas = "";
            foreach (SourceCompanyDataForTesting sce in sourceCompaniesData)
            {
                //Relleno el código de las empresas a mostrar en la consulta
                if (string.IsNullOrWhiteSpace(textoCodigoEmpresas))
                {
                    textoCodigoEmpresas = sce.codigoEmpresa;
                }
                else
                {
                    textoCodigoEmpresas = textoCodigoEmpresas + "," + sce.codigoEmpresa;
                }

            }

            // An empty sourceCompaniesData throws on the [0] index before the query runs.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            DataTable allResults = new ConsultasEmpresaS200().GetEmpresasTestSurcharge(connectionData, textoCodigoEmpresas);

            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Each row becomes one "code - name<br/>" line. A null or empty table leaves
                    // the text empty.
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + "<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

            if (string.IsNullOrWhiteSpace(textoEmpresasAfectadas))
            {
                ResultadoActual._body = Getbody();
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                // Ignore and severity 0 are set in both branches, so finding surcharges changes
                // only the colour and the message, not the outcome.
                testResultLocal.DiagnosticTestResult = TestResult.Ignore;
                testResultLocal.DiagnosticColor = TestResultColor.Green;
                testResultLocal.DiagnosticSeverityValue = 0;
            }
            else
            {
                // MensajeError ends with two breaks, which leaves a blank line before the company
                // list.
                ResultadoActual._body = MensajeError() + textoEmpresasAfectadas;
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.Ignore;
                testResultLocal.DiagnosticColor = TestResultColor.Blue;
                testResultLocal.DiagnosticSeverityValue = 0;
            }


            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";

            return "En las siguientes empresas tiene facturas con recargo:" + newline +
                   newline;
                   
        }
    }
}
