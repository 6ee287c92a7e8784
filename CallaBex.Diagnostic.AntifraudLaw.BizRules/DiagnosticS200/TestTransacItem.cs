/*
 * Lists which selected companies use per-item transactions, as a DiagnosticResult with ID 7.1.
 * RunTest builds a comma-separated code list from sourceCompaniesData and queries
 * ConsultasEmpresaS200.GetEmpresasTestTransacItem with it and the connection data. It writes each
 * returned row as an HTML company line. The result is Ignore with severity 0 either way: green
 * with no rows, blue with rows.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestTransacItem: DiagnosticBase
    {
        internal override string GetID()
        {
            return "7.1";
        }
        internal override string GetName()
        {
            return "Utiliza transacción por artículo";
        }

        internal override string GetDescription()
        {
            return "Si en la configuración de la empresa se utiliza transacción por artículo";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "No se utiliza transacción por artículo";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {

            string textoEmpresasAfectadas = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();


            // The filter is the company codes joined by commas, so 3, 4 and 8 give "3,4,8". While
            // the string is still blank, a code overwrites it, so a blank first code is dropped.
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

            // Needs at least one company, because the [0] index throws on an empty list.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };

            DataTable allResults = new ConsultasEmpresaS200().GetEmpresasTestTransacItem(connectionData, textoCodigoEmpresas);

            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Rows become "code - name<br/>" lines in the order the query returns them,
                    // and a company returned twice is listed twice.
                    textoEmpresasAfectadas = textoEmpresasAfectadas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + "<br/>";
                }
            }

            IndividualTestResult ResultadoActual = new IndividualTestResult();
            ResultadoActual._header = "";
            testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };

            // Only a missing or empty table leaves the text blank, because every row adds visible
            // characters.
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
                // Ignore and severity 0 are kept even when companies are found. The blue colour
                // and the company list are what show the finding.
                testResultLocal.DiagnosticTestResult = TestResult.Ignore;
                testResultLocal.DiagnosticColor = TestResultColor.Blue;
                testResultLocal.DiagnosticSeverityValue = 0;
            }


            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";

            // The heading ends in two breaks, so a blank line comes before the list.
            return "En las siguientes empresas tiene la configuración de transacción por artículo:" + newline +
                   newline;
                   
        }
    }
}
