/*
 * Checks, per company group, whether any sales invoice has an operation date later than its issue
 * date, and reports one pass-or-fail DiagnosticResult. RunTest handles each distinct
 * grupoEmpresaS50 once and reads the group's connection list from its COMU database. It keeps at
 * most two entries with the highest "any" value and runs
 * ConsultasDocumentosS50.GetFacturasIvaReper on each one with the group's company codes. The
 * shared flag starts true, and the first false result stops every remaining check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestFOperDifferentFExp : DiagnosticBase
    {
        #region Internal Methods

        internal override string GetID()
        {
            return "4.3";
        }

        internal override string GetDescription()
        {
            return "Si existen facturas cuya fecha de operación es posterior a la fecha de expedición";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Facturas de venta con fecha operación posterior a fecha de expedición";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();
            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();
            // Holds the most recent check result. When no group yields any connection, nothing is
            // checked and the test passes.
            bool test = true;

            ConsultasEmpresaS50 empresaS50 = new ConsultasEmpresaS50();
            ConsultasDocumentosS50 documentosS50 = new ConsultasDocumentosS50();
            List<string> conexiones = new List<string>();
            List<string> groups = new List<string>();
            


            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (!test)
                {
                    break;
                }
                // Cleared at the start of each pass so that a group with no connection rows runs
                // nothing, rather than reusing the list of an earlier group.
                conexiones.Clear();
                {

                    // Only the first entry of each group triggers work, since the group's codes
                    // are gathered from the whole input list.
                    if (!groups.Contains(companyData.grupoEmpresaS50))
                    {
                        groups.Add(companyData.grupoEmpresaS50);
                        // "COMU" is prefixed to the group name unless it already starts with it,
                        // e.g. "0001" becomes "COMU0001" and "COMU0001" is unchanged.
                        SqlConnectionData sqlConnectionStringDesti = new SqlConnectionData
                        {
                            serverInstance = databaseServer,
                            userName = databaseUser,
                            userPassword = databasePassword,
                            database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                        };

                        System.Data.DataTable dtConexiones = empresaS50.GetEjerciciosEmpresasS50(sqlConnectionStringDesti);
                        if (dtConexiones != null && dtConexiones.Rows.Count > 0)
                        {
                            // Sorts the rows by "any" from highest to lowest so that Take(2) keeps
                            // the connection names of the top two rows; with one row, one
                            // connection is kept.
                            dtConexiones.DefaultView.Sort = "any DESC";
                            dtConexiones = dtConexiones.DefaultView.ToTable();
                            conexiones = dtConexiones.AsEnumerable().Select(x => x.Field<string>("conexion").ToString().Trim()).Take<string>(2).ToList<string>();
                        }

                        List<string> codigosEmpresa = sourceCompaniesData.
                        Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).
                        Select(x => x.codigoEmpresa).ToList();

                        if (codigosEmpresa.Count != 0)
                        {
                            string empresasSentence = string.Empty;
                            foreach (string codigoempresa in codigosEmpresa)
                            {
                                // Quotes each code and doubles any quote inside it, with null
                                // becoming empty. For example, A1 and O'B give "'A1', 'O''B', ",
                                // whose trailing ", " is then dropped.
                                empresasSentence = empresasSentence + "'" + (codigoempresa ?? string.Empty).Replace("'", "''") + "', ";
                            }
                            empresasSentence = empresasSentence.Substring(0, empresasSentence.Length - 2);

                            foreach (string con in conexiones)
                            {
                                SqlConnectionData sqlConnectionStringEmpresa = new SqlConnectionData
                                {
                                    serverInstance = databaseServer,
                                    userName = databaseUser,
                                    userPassword = databasePassword,
                                    database = con
                                };
                                // The final list, e.g. " ('A1', 'O''B')", is handed unchanged to
                                // the query method.
                                string empresasQuery = " (" + empresasSentence + ")";    
                               
                                // Runs against the database named by con, and passes con itself
                                // too.
                                test = documentosS50.GetFacturasIvaReper(sqlConnectionStringEmpresa, con, empresasQuery);
                                if (!test)
                                {
                                    // Stops scanning this group's connections at the first
                                    // failure; the flag check at the top of the outer loop then
                                    // ends it as well.
                                    break;
                                }
                            }

                        }
                    }

                }


            }

            IndividualTestResult individualTestResult = new IndividualTestResult
            {
                _header = ""
            };
            result.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            result.DiagnosticHelpURI = BaseHelpUrl + "TestFOperDiferrentFExp.html";
            // Success: OK, green, severity 0. Failure: Error, blue, severity 5, with the fixed
            // text from MensajeError.
            if (test)
            {
                individualTestResult._body = "La fecha de operación de todas las facturas no es superior a la fecha de expedición.";
                result.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError();
                result.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 5;
            }

            return result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns a fixed two-part message joined by &lt;br/&gt;, describing the late operation
        /// dates and the check that certified invoicing will enforce.
        /// </summary>
        private string MensajeError()
        {
            string message = string.Empty;
            string newLine = "<br/>";
            message = "Se ha detectado que alguna de las facturas registradas la fecha de operación es posterior a la fecha de expedición."
            + newLine + "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude se realizarán controles para asegurar que la fecha de operación sea anterior a la fecha de expedición.";
            return message;
        }



        #endregion
    }
}
