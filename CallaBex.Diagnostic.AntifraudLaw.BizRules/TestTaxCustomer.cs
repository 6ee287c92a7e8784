/*
 * Detects company groups that have customers lacking the fiscal data needed for invoicing. For
 * each group seen first, RunTest reads customer codes from the group's COMU database and quotes
 * them into an SQL IN list of excluded codes. It also quotes the group's company codes into a
 * second list and asks GetValueIdFiscal whether those companies return any fiscal id values. When
 * they do, an extra OR condition is passed to GetCliSinNif together with the excluded list, and a
 * true answer records the group's code and name in dictGrupos. An empty dictGrupos gives OK with
 * an explanatory body; otherwise the result is Error, blue and severity 10, and MensajeError lists
 * the groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestTaxCustomer : DiagnosticBase
    {
        /// <summary>
        /// Get the test ID
        /// </summary>
        /// <returns></returns>
        internal override string GetID()
        {
            return "5.1";
        }

        /// <summary>
        /// Get the description, which is the critiria for the test.
        /// </summary>
        /// <returns></returns>
        internal override string GetDescription()
        {
            return @"Si los clientes tienen todos los datos fiscales necesarios para poder emitir facturas correctamente";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        /// <summary>
        /// Get the Test name
        /// </summary>
        /// <returns></returns>
        internal override string GetName()
        {
            return @"Clientes sin datos fiscales";
        }

        /// <summary>
        /// Group code without COMU mapped to the trimmed group name. RunTest fills it, MensajeError
        /// prints it, and its count decides pass or fail.
        /// </summary>
        private Dictionary<string, string> dictGrupos = new Dictionary<string, string>();

        /// <summary>
        /// Run the test
        /// </summary>
        /// <param name="databaseServer"></param>
        /// <param name="databaseUser"></param>
        /// <param name="databasePassword"></param>
        /// <param name="sourceCompaniesData"></param>
        /// <returns></returns>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();

            // Fill common info
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();

            ConsultasCodComS50 obConsultasCodComS50 = new ConsultasCodComS50();
            ConsultasEmpresaS50 obConsultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasGestion obConsultasGestion = new ConsultasGestion();
            ConsultasClientesS50 obConsultasClientesS50 = new ConsultasClientesS50();

            // Raw group codes already processed, so each group is queried once.
            List<string> listaGrupos = new List<string>();

            //
            // Recorrer la lista de compañías
            // ================================
            foreach (var companyData in sourceCompaniesData)
            {
                if (!listaGrupos.Contains(companyData.grupoEmpresaS50))
                {
                    listaGrupos.Add(companyData.grupoEmpresaS50);

                    // BBDD Eurowinsys
                    SqlConnectionData connectionDataEurowinsys = new SqlConnectionData
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS"
                    };

                    // BBDD S50 Comunes del grupo.
                    SqlConnectionData connectionDataComun = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // BBDD S50 específica de la empresa.
                    SqlConnectionData connectionDataGrupo = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    // Codes come from the CLIENTE and DEUDOR fields of the common database. They
                    // are excluded from the missing-data check and reused inside the extra OR
                    // condition.
                    List<string> lsClientesDeudoresS50 = obConsultasCodComS50.GetDatosCamposS50(connectionDataComun, "CLIENTE, DEUDOR");

                    string s_clientesDeudoresS50 = string.Empty;

                    foreach(var elem in lsClientesDeudoresS50)
                    {
                        // Each code is wrapped in single quotes, with inner quotes doubled and
                        // null read as empty, and followed by ", ". Example: A and B'C build "'A',
                        // 'B''C', ", and the next step removes the last separator.
                        s_clientesDeudoresS50 += "'" + (elem ?? string.Empty).Replace("'", "''") + "', ";
                    }

                    // Drops the trailing ", ". With no codes the list holds only the empty code, so
                    // the IN list stays valid.
                    s_clientesDeudoresS50 = s_clientesDeudoresS50.Length > 0 ? s_clientesDeudoresS50.Substring(0, s_clientesDeudoresS50.Length - 2) : "''";

                    // Example result: " ('A', 'B''C')", with a leading space so it can follow IN
                    // directly.
                    string s_cliExceptS50 = " (" + s_clientesDeudoresS50 + ")";

                    // Always holds at least the current company; codes are taken as they appear
                    // and are not deduplicated.
                    List<string> listaEmpresasGrupoActual = (from x in sourceCompaniesData where x.grupoEmpresaS50 == companyData.grupoEmpresaS50 select x.codigoEmpresa).ToList();

                    if (listaEmpresasGrupoActual.Count > 0)
                    {
                        string serie = string.Empty;

                        foreach (var elem in listaEmpresasGrupoActual)
                        {
                            serie += "'" + (elem ?? string.Empty).Replace("'", "''") + "', ";
                        }

                        // Removes the final ", ". The list is never empty here, so the string has
                        // at least four characters and the cut stays in range.
                        serie = serie.Substring(0, serie.Length - 2);

                        string s_empresas = " (" + serie + ")";

                        // Companies of the group are looked up in the current company's database;
                        // only whether any values come back is used below.
                        List<string> lsIdFiscal = obConsultasGestion.GetValueIdFiscal(connectionDataGrupo, s_empresas);
                        string s_empYCli = string.Empty;

                        // El cliente sin decir nada se puede considerar consumidor final para contado cuando el código no es el que está en deudor.
                        // El nombre consumidor final no utiliza el campo nombre2.
                        s_empYCli = (lsIdFiscal.Count > 0) ? " OR (NOMBRE2 = '' AND CONTADO = 0 AND CODIGO NOT IN " + s_cliExceptS50 + ")" : "";

                        // GetCliSinNif receives the excluded list and the optional extra clause,
                        // both already formatted as SQL text; a true result marks the group as
                        // having customers without the required data.
                        if (obConsultasClientesS50.GetCliSinNif(connectionDataGrupo, s_cliExceptS50, s_empYCli))
                        {
                            string grupoActual = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                            // The guard on the stripped code lists a group seen with and without
                            // its COMU prefix once.
                            if (!dictGrupos.ContainsKey(grupoActual))
                                dictGrupos.Add(grupoActual, obConsultasEmpresaS50.GetNombreGrupoS50(grupoActual, connectionDataEurowinsys).Trim());
                        }
                    }

                } // Company group validation
            } // Recorrer la lista de compañías


            IndividualTestResult individualTestResult = new IndividualTestResult();

            individualTestResult._header = "";
            testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestTaxCustomer.html";

            // With no group recorded, the body still carries a message saying all customers have
            // the data.
            if (dictGrupos.Count == 0)
            {
                individualTestResult._body = "Todos los clientes tienen informados los datos fiscales necesarios para emitir facturas.";
                testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Results
                individualTestResult._body = MensajeError();
                testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

                testResult.DiagnosticTestResult = TestResult.Error;
                testResult.DiagnosticColor = TestResultColor.Blue;
                // Severity 10 here, compared with 5 in the series tests.
                testResult.DiagnosticSeverityValue = 10;
            }



            return testResult;
        }

        /// <summary>
        /// Builds HTML text: two explanatory sentences, a blank line, then one "code - name" line
        /// per entry in dictGrupos.
        /// </summary>
        private string MensajeError()
        {
            string Mensaje = string.Empty;

            string saltoLinea = "<br/>";

            Mensaje = "Se ha detectado que tienes clientes que no tienen informados todos los datos fiscales necesarios para emitir facturas en los siguientes grupos de empresa." + saltoLinea;
            Mensaje += "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude se incluyen datos fiscales de los clientes en las facturas certificadas por lo que hay que asegurar que todos los clientes a los que se pueda emitir facturas tengan la siguiente información: Nombre, NIF, Dirección, etc." + saltoLinea + saltoLinea;

            foreach (var elem in dictGrupos)
            {
                Mensaje += elem.Key + " - " + elem.Value + saltoLinea;

            }

            return Mensaje;
        }
    }
}
