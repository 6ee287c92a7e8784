/*
 * Checks whether sales invoice series or numbers in the two newest exercises of each company group
 * contain characters that are not accepted, leaving the actual test to GetSeriesDocumentosFra.
 * RunTest walks the companies once per group, resolves the group's COMU database and reads its
 * exercises. For each of the two newest exercises it opens a connection and passes the group's
 * company codes as an SQL IN list. The first positive answer ends both loops and produces an Error
 * with severity 10; with no positive answer the result is OK.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>Series o Números de facturas de venta con caracteres no válidos</summary>
    /// <remarks>
    /// Es posible agregar caracteres que no pueden usarse en el número de factura al certificar las facturas en cumplimiento con la Ley Antifraude. 
    /// El test comprueba que los documentos de venta no incluyen esta clase de caracteres
    /// </remarks>
    public class TestInvalidCharactersFra : DiagnosticBase
    {
        internal override string GetID()
        {
            return "1.8";
        }

        internal override string GetDescription()
        {
            return "Si existen Series de documentos o números de facturas de venta con caracteres no válidos";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Caracteres no válidos en Serie o número de factura";
        }

        /// <summary>
        /// An empty company list, or groups without exercises, never set tested, so the result is
        /// OK.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            var diagnosticResult = new DiagnosticResult();

            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // Becomes true as soon as any exercise reports invalid characters, and is checked at
            // the top of the company loop to stop early.
            bool tested = false;

            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasGestion consultasGestion = new ConsultasGestion();
            ConsultasDocumentosS50 consultasDocumentosS50 = new ConsultasDocumentosS50();
            ConsultasAsientosS50 consultasAsientosS50 = new ConsultasAsientosS50();


            List<string> listaEjercicios = new List<string>();
            List<string> listaGruposYaMirados = new List<string>();
            Dictionary<string, int> dictCantidadAsientos = new Dictionary<string, int>();
            Dictionary<string, int> dictCantidadFacturas = new Dictionary<string, int>();

         
            foreach (var companyData in sourceCompaniesData)
            {
                // Stops the outer loop once a finding exists, since the result only records found
                // or not found.
                if (tested)
                {
                    break;
                }

                listaEjercicios.Clear();

                // Each group is checked once and covers all its companies, so later companies of a
                // group already seen are skipped.
                if (!listaGruposYaMirados.Contains(companyData.grupoEmpresaS50))
                {
                    listaGruposYaMirados.Add(companyData.grupoEmpresaS50);

                    SqlConnectionData sqlConnectionEurowin = new SqlConnectionData
                    {
                        database = "EUROWINSYS",
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword
                    };

                    // The exercise list comes from the group database, which is always named with
                    // the COMU prefix.
                    SqlConnectionData sqlConnectionGrupo = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    SqlConnectionData sqlConnectionOneCompany = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase,
                    };

                    var ejerciciosDt = consultasEmpresaS50.GetEjerciciosEmpresasS50(sqlConnectionGrupo);

                    if (ejerciciosDt != null && ejerciciosDt.Rows.Count > 0)
                    {
                        // Keeps the two newest exercises by the any column in descending order; a
                        // group with only one exercise checks just that one.
                        ejerciciosDt.DefaultView.Sort = "any DESC";
                        ejerciciosDt = ejerciciosDt.DefaultView.ToTable();
                        listaEjercicios = ejerciciosDt.AsEnumerable().Select(x => x.Field<string>("conexion").ToString().Trim()).Take(2).ToList();
                    }

                    var codigoEmpresasDelGrupo = sourceCompaniesData.Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).Select(x => x.codigoEmpresa).ToList();

                    if (codigoEmpresasDelGrupo.Count != 0)
                    {
                        var empresas = string.Empty;

                        foreach (var empresa in codigoEmpresasDelGrupo)
                        {
                            // Quotes each code and doubles any single quote, so O'K becomes
                            // 'O''K', and a null code becomes ''.
                            empresas += "'" + (empresa ?? string.Empty).Replace("'", "''") + "', ";
                        }

                        // Removes the final comma and space. The list always holds at least the
                        // current company, so this never cuts into a code.
                        empresas = empresas.Substring(0, empresas.Length - 2);

                        foreach (var ejercicio in listaEjercicios)
                        {
                            SqlConnectionData sqlConnectionEjercicio = new SqlConnectionData
                            {
                                serverInstance = databaseServer,
                                userName = databaseUser,
                                userPassword = databasePassword,
                                database = ejercicio
                            };

                            string filtroEmpresas = " (" + empresas + ")";

                            // The exercise database name is passed both in the connection and as a
                            // parameter, together with the code list in parentheses.
                            tested = consultasDocumentosS50.GetSeriesDocumentosFra(sqlConnectionEjercicio, ejercicio, filtroEmpresas);

                            // Leaves the exercise loop, and the check at the head of the company
                            // loop then ends that loop too.
                            if (tested)
                            {
                                break;
                            }
                        }
                    }
                }
            }
           
            IndividualTestResult individualTest = new IndividualTestResult();

            individualTest._header = "";

            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestInvalidCharactersFra.html";

            if (!tested)
            {
                individualTest._body = "";

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTest._body = MensajeError();

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

                // A finding gives an Error shown in blue with severity 10, and the fixed message
                // does not name the affected companies.
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 10;
            }

            return diagnosticResult;
        }

        /// <summary>
        /// Genera el texto del mensaje de error.
        /// </summary>
        /// <returns></returns>
        private string MensajeError()
        {
            string msg = string.Empty;
            string newLine = "<br/>";

            // The message is HTML, with lines joined by <br/>.
            msg = "Existen facturas en las cuales has incluido en el número de factura caracteres que podrían dar problemas cuando se certifiquen facturas por la Ley Antifraude." + newLine;
            msg += "Cuando actives la facturación certificada para cumplir con la Ley Antifraude se incluyen controles para no usar determinados símbolos en las series o números de facturas.";

            return msg;
        }
    }
}
