/*
 * Checks, across the selected companies, whether relational integrity is switched off, and reports
 * the outcome as a single DiagnosticResult. RunTest joins the company codes into a comma-separated
 * list and builds connection data from the supplied server credentials. It hands both to
 * ConsultasEmpresaS200.GetEmpresasTestRelationalIntegrity and turns each returned row into an HTML
 * line that names a company. No rows gives an OK result with the Getbody text; any row gives an
 * Error whose body is the MensajeError heading followed by that list.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestRelationalIntegrity: DiagnosticBase
    {   
        internal override string GetID()
        {
            return "1.5";
        }
        internal override string GetName()
        {
            return "Integridad relacional";
        }
        internal override string GetDescription()
        {
            return "Al tener la integridad relacional activada no permite la modificación de datos de los datos de gestión, contabilidad, cartera, sociedades e impresos oficiales cuando tiene un origen en otra aplicación";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal string Getbody()
        {
            return "Tiene activada la integridad relacional, no permitiendo modificar asientos contables con origen en gestión y cartera";
        }
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {

            string textoEmpresasAfectadas = "";

            DiagnosticResult testResultLocal = new DiagnosticResult();
            testResultLocal.DiagnosticName = GetName();
            testResultLocal.DiagnosticDescription = GetDescription();
            testResultLocal.DiagnosticID = GetID();
                       

            // Builds the company filter by joining codes with commas, so codes 1, 5 and 12 give
            // "1,5,12". While the string is still blank, the next code replaces it instead of
            // being joined to it. So if the first code is " " and the second is 7, the result is
            // "7".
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

            // sourceCompaniesData must hold at least one entry. An empty list makes the [0] index
            // throw before any query runs.
            SqlConnectionData connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase //It must be any valid company, because it will only be used to test the connection at the begining.
            };


            
            DataTable allResults = new ConsultasEmpresaS200().GetEmpresasTestRelationalIntegrity(connectionData, textoCodigoEmpresas);
            // A null table is handled the same as an empty one, so both end in the OK branch
            // below.
            if (allResults != null && allResults.Rows.Count > 0)
            {
                foreach (DataRow dr in allResults.Rows)
                {
                    // Each row adds "code - name<br/>", for example "3 - Demo<br/>". The text
                    // stays empty only when no row came back, and that is what the branch below
                    // tests.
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
                testResultLocal.DiagnosticTestResult = TestResult.OK;
                testResultLocal.DiagnosticColor = TestResultColor.Green;
                testResultLocal.DiagnosticSeverityValue = 0;
            }
            else
            {
                // The Error body puts the MensajeError heading first and the affected company
                // lines after it. The result is orange with severity 20, a fixed value that does
                // not grow with the number of companies listed.
                ResultadoActual._body = MensajeError() + textoEmpresasAfectadas;
                testResultLocal.DiagnosticResultText = new List<IndividualTestResult>() { ResultadoActual };
                testResultLocal.DiagnosticTestResult = TestResult.Error;
                testResultLocal.DiagnosticColor = TestResultColor.Orange;
                testResultLocal.DiagnosticSeverityValue = 20;
            }


            return testResultLocal;
        }


        string MensajeError()
        {
            string newline = "<br/>";


            return "Se ha detectado que en la configuración de la empresa tiene desactivada la integridad relacional, y por tanto " +
                   newline +
                   "los asientos contables con origen en Gestión y Cartera permiten su modificación en las siguientes empresas: " +
                   newline + newline;
        }


    }

}
