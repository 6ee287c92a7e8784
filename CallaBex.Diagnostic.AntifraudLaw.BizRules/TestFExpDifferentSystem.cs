/*
 * Checks, per company group, whether any sales invoice has an issue date that differs from the day
 * it was created, and reports the outcome as one DiagnosticResult. RunTest visits each distinct
 * grupoEmpresaS50 once and reads its connection list from the group's COMU database. It keeps up
 * to two connections with the highest "any" value and asks
 * ConsultasDocumentosS50.GetFacturasAsientos to check each one for the group's company codes. A
 * shared flag starts true, and the first false result ends both loops and turns the result into an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestFExpDifferentSystem : DiagnosticBase
    {
        #region Internal Methods

        internal override string GetID()
        {
            return "4.2";
        }

        internal override string GetDescription()
        {
            return "Si existen facturas cuya fecha de expedición sea anterior o posterior a la fecha en la que se ha creado el asiento";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Facturas creadas con fecha de expedición diferente a la del sistema";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();
            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();
            // Holds the latest check result. If no connection is checked at all, it stays true and
            // the test passes.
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
                // Cleared first so that a group whose connection query gives no rows checks
                // nothing, instead of reusing the previous group's connections.
                conexiones.Clear();
                {

                    // Each group is handled once; all of its company codes are collected from the
                    // full input list below.
                    if (!groups.Contains(companyData.grupoEmpresaS50))
                    {
                        groups.Add(companyData.grupoEmpresaS50);
                        // Group database name: "COMU" is prefixed unless it is already there, e.g.
                        // "0001" becomes "COMU0001".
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
                            // A descending sort on "any" followed by Take(2) keeps the connections
                            // of the two highest rows; fewer rows give fewer connections.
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
                                // Each code is single-quoted, with inner quotes doubled and null
                                // treated as empty. For example, A1 and O'B give "'A1', 'O''B', "
                                // before the final ", " is removed.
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
                                // The parenthesised list is passed unchanged to the check, e.g. "
                                // ('A1', 'O''B')".
                                string empresasQuery = " (" + empresasSentence + ")";
                                
                                // Each check runs against the connection's own database, and con
                                // is also passed by name.
                                test = documentosS50.GetFacturasAsientos(sqlConnectionStringEmpresa, con, empresasQuery);
                                if (!test)
                                {
                                    // Leaves the connection loop on the first failure; the outer
                                    // loop breaks on the flag at its next pass.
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
            result.DiagnosticHelpURI = BaseHelpUrl + "TestFExpDiferrentSystem.html";
            // A pass gives green with severity 0; a failure gives blue with severity 5 and
            // MensajeError's text as the body. The body never names which company failed.
            if (test)
            {
                individualTestResult._body = "La fecha de expedición de las facturas de venta coincide con la fecha en la que se crearon.";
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
        /// Returns a fixed message in two parts joined by &lt;br/&gt;, describing the mismatch and
        /// the check that certified invoicing will add.
        /// </summary>
        private string MensajeError()
        {
            string message = string.Empty;
            string newLine = "<br/>";
            message = "Se ha detectado que en algunas de las facturas registradas la fecha de expedición es diferente a la del día en que se crearon."
            + newLine + "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude se realizarán controles para asegurar que no se pueda indicar como fecha de expedición de facturas una fecha diferente a la del día en que se van a crear.";
            return message;
        }



        #endregion
    }
}
