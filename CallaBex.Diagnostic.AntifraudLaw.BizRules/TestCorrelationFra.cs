/*
 * Checks, per company group, whether sales invoice numbering and issue dates stay in step, and
 * turns the outcome into one DiagnosticResult. RunTest visits each distinct grupoEmpresaS50 once
 * and reads the group's connection list from its COMU database. It keeps the two connections with
 * the highest "any" value, and for each one asks ConsultasCodComS50 for invoice series and
 * ConsultasDocumentosS50 to verify correlation across the group's company codes. A shared flag
 * starts true, and the first false result stops every further check. MensajeError supplies the
 * failure text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestCorrelationFra : DiagnosticBase
    {
        #region Internal Methods

        internal override string GetID()
        {
            return "4.1";
        }

        internal override string GetDescription()
        {
            return "Si existen errores en la correlación de numeración y fecha de expedición de facturas de venta";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Correlación de númeración y fecha de expedición de facturas";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();
            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();
            // Stays true until a correlation check returns false; once it is false, both loops
            // stop and the result becomes an error. If no connection is checked at all, it stays
            // true and the test passes.
            bool test = true;
            ConsultasEmpresaS50 empresaS50 = new ConsultasEmpresaS50();
            ConsultasDocumentosS50 documentosS50 = new ConsultasDocumentosS50();
            ConsultasCodComS50 codComS50 = new ConsultasCodComS50();
            List<string> conexiones = new List<string>();
            List<string> groups = new List<string>();



            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (!test)
                {
                    break;
                }
                // Emptied first so that a group whose connection query returns no rows keeps an
                // empty list and runs no checks, rather than reusing the previous group's
                // connections.
                conexiones.Clear();

                // Each group is processed once; later companies of the same group are already
                // covered, because codigosEmpresa collects every company code of that group.
                if (!groups.Contains(companyData.grupoEmpresaS50))
                {
                    groups.Add(companyData.grupoEmpresaS50);
                    // The group's database name gets a "COMU" prefix unless it already has one,
                    // e.g. "0001" becomes "COMU0001" while "COMU0001" stays as is.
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
                        // Sorting by "any" descending and then taking two keeps only the
                        // connection names of the two rows with the highest "any" values; with a
                        // single row, only one is kept.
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
                        // Builds a SQL value list: each code is single-quoted with embedded quotes
                        // doubled and null treated as empty, e.g. A1 and O'B give 'A1', 'O''B',
                        // after the trailing ", " is cut off below.
                        foreach (string codigoempresa in codigosEmpresa)
                        {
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
                            // Wrapped in parentheses with a leading space, e.g. " ('A1', 'O''B')",
                            // and passed as-is to both query methods.
                            string empresasQuery = " (" + empresasSentence + ")";

                            // The series come from the group's COMU database, while the
                            // correlation check runs against the connection con; both are filtered
                            // by the same company list.
                            System.Collections.Generic.List<String> prisSeries = codComS50.GetSerieFactura(sqlConnectionStringDesti, empresasQuery);
                            test = documentosS50.GetCorrrelacionFra(sqlConnectionStringEmpresa, con, prisSeries, empresasQuery);
                            if (!test)
                            {
                                // Leaves the connection loop on the first failure; the outer loop
                                // then breaks on the flag at its next pass.
                                break;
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
            result.DiagnosticHelpURI = BaseHelpUrl + "TestCorrelationFra.html";
            // Success gives green with severity 0, and failure gives blue with severity 5. Either
            // way the body is one fixed message that names neither the failing company nor the
            // connection.
            if (test)
            {
                individualTestResult._body = "La correlación de numeración y fecha de expedición de facturas de venta es correcta.";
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
        /// Returns a fixed two-part message joined by &lt;br/&gt;, describing the mismatch and the
        /// checks that certified invoicing will enforce.
        /// </summary>
        private string MensajeError()
        {
            string message = string.Empty;
            string newLine = "<br/>";
            message = "Se ha detectado que en algunas de las facturas registradas no se cumple la correlación entre numeración y fecha de expedición de facturas de venta."
            + newLine + "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude se realizarán controles para asegurar la correlación de numeración y fecha expedición de facturas y no podrás informar el número de las facturas manualmente.";
            return message;
        }



        #endregion
    }
}
