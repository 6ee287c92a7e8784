/*
 * Reports a count returned from the IvaDatosFactura query for each selected company, as a
 * DiagnosticResult with ID 6.1. RunTest joins the company codes with commas and passes them, with
 * connection data, to ConsultasEmpresaS200.GetEmpresasTestTypeTransacVatInvoiceData. It writes
 * each row as an HTML line ending in its numero value. Both outcomes are Ignore with severity 0:
 * no rows gives the green "none used" text, and rows give a blue list.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestTypeTransacVatInvoiceData: DiagnosticBase
    {
        internal override string GetID()
        {
            return "6.1";
        }
        internal override string GetName()
        {
            return "Tipos de transacciones (IvaDatosFactura)";
        }

        internal override string GetDescription()
        {
            return "Cuantos tipos de transacciones se utilizan en la tabla IvaDatosFactura";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "No hay Tipos de transacciones utilizadas";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {

            string textoEmpresasAfectadas = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();


            // The codes are joined with commas, so 2 and 6 give "2,6". While the string is blank,
            // the next code overwrites it, so a blank first code never reaches the filter.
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

            // An empty sourceCompaniesData throws on the [0] index.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            DataTable allResults = new ConsultasEmpresaS200().GetEmpresasTestTypeTransacVatInvoiceData(connectionData, textoCodigoEmpresas);

            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Each line reads "code - name: numero<br/>", so company 2 named Demo with
                    // numero 3 gives "2 - Demo: 3<br/>". The numero value is printed as returned,
                    // and a DBNull value prints as an empty string.
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + ": " + dr["numero"].ToString() + "<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

            // Only a null or empty table leaves the text blank.
            if (string.IsNullOrWhiteSpace(textoEmpresasAfectadas))
            {
                ResultadoActual._body = Getbody();
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.Ignore;
                testResultLocal.DiagnosticColor = TestResultColor.Green;
                testResultLocal.DiagnosticSeverityValue = 0;
            }
            else
            {
                ResultadoActual._body = MensajeError() + textoEmpresasAfectadas;
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                // The severity stays 0 and the result stays Ignore here too, so any count is shown
                // but not scored.
                testResultLocal.DiagnosticTestResult = TestResult.Ignore;
                testResultLocal.DiagnosticColor = TestResultColor.Blue;
                testResultLocal.DiagnosticSeverityValue = 0;
            }


            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";

            // The heading is followed by a blank line, then one count line per returned row.
            return "El número de transacciones utilizadas en IvaDatosFactura es:" + newline +
                   newline;
                   
        }
    }
}
