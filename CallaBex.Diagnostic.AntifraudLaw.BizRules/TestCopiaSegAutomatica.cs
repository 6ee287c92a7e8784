/*
 * Checks whether automatic backup is enabled for any company group. For each distinct group it
 * queries the group table in EUROWINSYS with a WHERE clause built from that group's code. The
 * first query that returns rows ends the search with a green OK. If no query returns rows,
 * including when the company list is empty, the result is an error shown in blue with severity 0
 * and an advisory message.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestCopiaSegAutomatica : DiagnosticBase
    {
        internal override string GetID()
        {
            return "1.1";
        }
        internal override string GetDescription()
        {
            return "Activación copia de seguridad automática en los grupos de empresa";
        }

        internal override string GetName()
        {
            return "Copia de seguridad automática activada";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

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
            // Stays false for an empty company list and becomes true at the first group whose
            // query returns rows.
            bool test = false;

            // Groups already queried, so each group code is sent only once even when several
            // companies share it.
            List<string> Gruplst = new List<string>();

            foreach (SourceCompanyDataForTesting sourceCompanyData in sourceCompaniesData)
            {
                if (!Gruplst.Contains(sourceCompanyData.grupoEmpresaS50))
                {
                    Gruplst.Add(sourceCompanyData.grupoEmpresaS50);

                    // Every query goes to EUROWINSYS; only the WHERE text changes from one group
                    // to the next.
                    SqlConnectionData conData = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = "EUROWINSYS",
                    };

                    // The code is written as a SQL string literal with single quotes doubled, so
                    // O'B becomes 'O''B', and a null group is sent as ''. The whole clause text is
                    // handed to GetGruposEmpresasS50.
                    string sqlWhere = "WHERE codigo = '" + (sourceCompanyData.grupoEmpresaS50 ?? "").Replace("'", "''") + "' AND copia = 1 OR copiatodos = 1";

                    DataTable dt = datConsultas.GetGruposEmpresasS50(conData, sqlWhere);
                    // A null or empty table means this group does not qualify, and the loop moves
                    // on to the next group.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        test = true;
                        break;
                    }
                }
            }


            IndividualTestResult individualResult = default;
            individualResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };

            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestCopySegAutomatic.html";



            if (test)
            {
                individualResult._body = "Tienes configurada copia de seguridad automática en algún grupo de empresa.";
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualResult._body = MensajeError();
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                // A missing backup is reported as Error but in blue with zero severity, so it does
                // not carry the weight of the red failures.
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }

            return diagnosticResult;
        }

        /// <summary>
        /// Fixed advisory text with &lt;br/&gt; breaks; it names no group.
        /// </summary>
        string MensajeError()
        {
            string sResult = string.Empty;

            string nLineBreak = "<br/>";

            sResult = "Se ha detectado que no tienes configurada copia de seguridad automática en ningún grupo de empresa." + nLineBreak;
            sResult = sResult + "Por seguridad, es importante realizar copias de seguridad periódicamente." + nLineBreak;
            sResult = sResult + "Puedes configurar fácilmente las copias en el mantenimiento de grupos de empresa.";

            return sResult;
        }


    }
}
