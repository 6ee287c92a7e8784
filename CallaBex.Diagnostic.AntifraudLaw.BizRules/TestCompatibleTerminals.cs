/*
 * Reports whether the application has been run within the last 60 days from a terminal that fails
 * the compatibility rule. It first checks that the FWORK table in the shared EUROWINSYS database
 * has a SOVERSION field; if it does not, the test is reported as not applicable. Otherwise it
 * reads the terminal table and keeps the terminals that fail the rule. Then, for each distinct
 * company group, it asks that group's COMU database whether any of those terminals were used
 * recently. The first recent usage stops every loop and gives a red error; finding none gives a
 * green OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestCompatibleTerminals : DiagnosticBase
    {
        /// <summary>
        /// Look-back window in days. The cutoff is computed as DateTime.Now minus this value each
        /// time the date filter is evaluated, so only usages strictly later than 60 days before
        /// that moment count.
        /// </summary>
        private const int nDias = 60;
        /// <summary>
        /// OS names compared whole and case-sensitively against the trimmed SOVERSION value. For
        /// example, "Windows XP " matches after trimming, but "windows xp" does not.
        /// </summary>
        private List<string> lstSONoCompatibles = new List<string> { "Windows 3.1", "Windows 95", "Windows 98", "Windows ME",
                                                                 "Windows NT 3.51", "Windows NT 4.0", "Windows 2000", "Windows XP",
                                                                 "Windows 2003", "Windows Vista / Windows 2008 Server",
                                                                 "Windows 7 / Windows 2008 Server R2", "Windows 8 / Windows 2012 Server",
                                                                 "Windows 8.1 / Windows 2012 Server R2" };

        /// <summary>
        /// The identifier, name and description are fixed strings that RunTest copies into the
        /// result.
        /// </summary>
        internal override string GetID()
        {
            return "1.2";
        }
        internal override string GetDescription()
        {
            return "Acceso a Sage 50 últimos 60 días con ordenador no compatible";
        }

        internal override string GetName()
        {
            return "Terminales compatibles con Sage 50";
        }

        /// <summary>
        /// This test never records a company, so this always returns an empty string.
        /// </summary>
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        /// <summary>
        /// Outcome order: if OperativoExe is false the result is Ignore/Blue; otherwise, if test is
        /// false it is OK/Green; otherwise it is Error/Red with severity 160. The method depends on
        /// the EUROWINSYS query succeeding before any group database is opened.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer
                                                , string databaseUser
                                                , string databasePassword
                                                , List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            ConsultasEmpresaS50 datConsultas = new ConsultasEmpresaS50();

            List<string> lstCompanies = new List<string>();

            // Becomes true at the first recent usage found. Once set, the inner loop breaks and
            // the check at the top of the outer loop ends it too.
            bool test = false;
            // Cleared only when the FWORK table lacks SOVERSION. In that case no terminal or group
            // query runs at all.
            bool OperativoExe = true;

            // The terminal list is read from the shared EUROWINSYS database, not from a company
            // database.
            SqlConnectionData conData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = "EUROWINSYS",
            };

            if (!datConsultas.Get_Tables_Fields(conData, "FWORK", "SOVERSION"))
                OperativoExe = false;
            else
            {
                DataTable dt = datConsultas.GetTerminales(conData);

                // If there are no rows, or the returned table has no SOVERSION column, nothing is
                // collected, test stays false and the outcome is OK.
                if (dt.Rows.Count > 0 && dt.Columns.Contains("SOVERSION"))
                {
                    // Deferred LINQ query, so it is evaluated once by Any and again by the
                    // foreach. A terminal is kept when VALOR is anything other than 2, or when its
                    // trimmed SOVERSION is in the list. For example, VALOR 2 with "Windows 10" is
                    // dropped, while VALOR 2 with "Windows XP" is kept.
                    var filteredTemrinals =
                           dt.AsEnumerable()
                          .Where(x => Convert.ToInt32(x["VALOR"]) != 2
                                 || lstSONoCompatibles.Contains(Convert.ToString(x["SOVERSION"]).Trim()));

                    if (filteredTemrinals.Any())
                    {
                        foreach (var item in filteredTemrinals)
                        {
                            // This list collects terminal names from the TERMINAL column; these
                            // names are passed one by one to GetUsuarios below.
                            lstCompanies.Add(Convert.ToString(item["TERMINAL"]));
                        }
                    }


                    // Groups already queried. Several companies can share one group, and each
                    // group database is queried only once.
                    List<string> Gruplst = new List<string>();

                    if (lstCompanies.Any())
                    {
                        foreach (SourceCompanyDataForTesting sourceCompanyData in sourceCompaniesData)
                        {
                            // Carries the inner loop's break out to the outer loop, so no further
                            // groups are opened after a match.
                            if (test) //He encontrado una terminal 
                                break;
                            if (!Gruplst.Contains(sourceCompanyData.grupoEmpresaS50))
                            {
                                Gruplst.Add(sourceCompanyData.grupoEmpresaS50);

                                // conData is reused and now points at the group database. Group
                                // "0001" becomes "COMU0001", while "COMU0001" is used as it is.
                                conData = new SqlConnectionData
                                {
                                    serverInstance = databaseServer,
                                    userName = databaseUser,
                                    userPassword = databasePassword,
                                    database = sourceCompanyData.grupoEmpresaS50.StartsWith("COMU") ? sourceCompanyData.grupoEmpresaS50 : "COMU" + sourceCompanyData.grupoEmpresaS50,
                                };

                                foreach (string sNombreTerminal in lstCompanies)
                                {
                                    // One query runs per terminal per group. A null table is
                                    // skipped and the next terminal is tried.
                                    DataTable dt2 = datConsultas.GetUsuarios(sNombreTerminal, conData);
                                    if (dt2 != null)
                                    {
                                        // The comparison is strictly later than the cutoff, so a
                                        // usage at exactly the cutoff does not count.
                                        // Field<DateTime> expects ULT_FECHA to hold a DateTime
                                        // value.
                                        var filteredData = dt2.AsEnumerable()
                                          .Where(x => DataRowExtensions.Field<DateTime>(x, "ULT_FECHA") > DateTime.Now.AddDays(-nDias));
                                        if (filteredData.Any())
                                        {
                                            test = true;
                                            break;
                                        }
                                    }

                                }
                            }
                        }

                    }
                }
            }


            // The value starts from default and its fields are set one by one, so each branch
            // below puts it into a fresh list after setting _body. The list made here holds the
            // header-only value until a branch replaces it.
            IndividualTestResult individualResult = default;
            individualResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };

            // The help page is set for every outcome, including the not-applicable one.
            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestCompatibleTerminal.html";

            if (!OperativoExe) //No aplica (fondo azul)
            {
                individualResult._body = "No aplica. Análisis no compatible con la versión.";
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Ignore;
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else if (!test)
            {
                individualResult._body = "Todos los terminales con los que has ejecutado Sage 50 en los últimos 60 días son compatibles.";
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualResult._body = MensajeError();
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                diagnosticResult.DiagnosticSeverityValue = 160;
            }

            return diagnosticResult;
        }

        /// <summary>
        /// Fixed HTML text with &lt;br/&gt; breaks. It does not name the terminals or groups that
        /// matched.
        /// </summary>
        string MensajeError()
        {
            string sResult = string.Empty;

            string nLineBreak = "<br/>";

            sResult = "Has ejecutado Sage 50 en los últimos 60 días con algún terminal que no es compatible." + nLineBreak;
            sResult = sResult + "Asegúrate que todos los ordenadores que utilizas para ejecutar Sage 50 tengan instalado Windows 10 / Windows Server 2016 o una versión superior, ";
            sResult = sResult + "ya que en caso contrario no podrás actualizar Sage 50 a la versión que incluye el sistema de certificación de facturas necesario para cumplir con la Ley Antifraude.";

            return sResult;
        }

        /// <summary>
        /// TimeSpan.Days gives whole days truncated toward zero. For example, a span of 2.9 days
        /// gives 2, and fecha1 earlier than fecha2 gives a negative count.
        /// </summary>
        private int DiferenciaFechas(DateTime fecha1, DateTime fecha2)
        {
            TimeSpan ts = fecha1 - fecha2;
            int total_dias = ts.Days;
            return total_dias;
        }


    }
}
