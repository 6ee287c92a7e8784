/*
 * Reports a count returned from the IvaResumencliente query for each selected company, as a
 * DiagnosticResult with ID 6.2. RunTest joins the company codes with commas and passes them, with
 * connection data, to ConsultasEmpresaS200.GetEmpresasTestTypeTransactVatCustomerSummary. Each
 * returned row becomes an HTML line ending in its numero value. The result is Ignore with severity
 * 0 in both cases, green with the "none used" text when there are no rows and blue with the list
 * otherwise.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestTypeTransactVatCustomerSummary: DiagnosticBase
    {
        internal override string GetID()
        {
            return "6.2";
        }
        internal override string GetName()
        {
            return "Tipos de transacciones (IvaResumencliente)";
        }

        internal override string GetDescription()
        {
            return "Cuantos tipos de transacciones distintas se utilizan en la tabla de Ivaresumencliente";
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


            // Company codes are joined with commas, so 1, 2 and 9 give "1,2,9". A blank first code
            // is overwritten by the next one, because the check looks only at whether the string
            // is still blank.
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

            // At least one company is required, because the [0] index throws on an empty list.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            DataTable allResults = new ConsultasEmpresaS200().GetEmpresasTestTypeTransactVatCustomerSummary(connectionData, textoCodigoEmpresas);

            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Lines read "code - name: numero<br/>", so company 5 named Demo with numero
                    // 12 gives "5 - Demo: 12<br/>". A company returned in several rows appears
                    // once per row.
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + ": " + dr["numero"].ToString() +"<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

            // The green branch is taken only when the table is null or has no rows.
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
                // As in the green branch, the result is Ignore with severity 0, so the counts are
                // reported without raising the severity.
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
            return "El número de transacciones utilizadas en IvaResumencliente es:" + newline +
                   newline;
                   
        }
    }
}
