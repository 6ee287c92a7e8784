/*
 * Lists customised sales invoice print templates for the given companies and reports an error when
 * any exist. RunTest visits each distinct grupoEmpresaS50 once and fetches template rows for the
 * group's company codes from its COMU database. It groups the file names by company and stores one
 * readable line per company in dictDesigned, looking up the group name in EUROWINSYS and the
 * company name in the entry's sqlDatabase. The outcome depends only on whether dictDesigned ends
 * up empty. MensajeError reads the same dictionary to list the templates, so it must run after the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestDesignedPrintFra : DiagnosticBase
    {
        #region Internal Methods

        internal override string GetDescription()
        {
            return "Si existen plantillas de impresión de factura de venta personalizadas";
        }

        internal override string GetID()
        {
            return "2.1";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Diseños para impresión de facturas de venta personalizados";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();
            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();
            ConsultasCodComS50 codComS50 = new ConsultasCodComS50();
            ConsultasEmpresaS50 empresaS50 = new ConsultasEmpresaS50();

            List<string> groups = new List<string>();

            // The loop body is the single if statement below; repeat groups are skipped because
            // all their company codes are gathered the first time the group appears.
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
                if (!groups.Contains(companyData.grupoEmpresaS50))
                {
                    groups.Add(companyData.grupoEmpresaS50);
                    SqlConnectionData sqlConnectionStringDesti = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };
                    // Fixed EUROWINSYS database, used only to look up the group's name.
                    SqlConnectionData sqlConnectionStringConfigComu = new SqlConnectionData
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS"
                    };
                    // Uses the sqlDatabase of the first entry seen for this group, so the names
                    // for all of the group's company codes are looked up in that one database.
                    SqlConnectionData sqlConnectionStringEm = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    List<string> codigosEmpresa = sourceCompaniesData.
                    Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).
                    Select(x => x.codigoEmpresa).ToList();


                    if (codigosEmpresa.Count != 0)
                    {
                        string empresasSentence = string.Empty;
                        foreach (string codigoempresa in codigosEmpresa)
                        {
                            // Each code is single-quoted with embedded quotes doubled and null
                            // treated as empty. For example, A1 and O'B give " ('A1', 'O''B')"
                            // once the last ", " is trimmed and the parentheses are added.
                            empresasSentence = empresasSentence + "'" + (codigoempresa ?? string.Empty).Replace("'", "''") + "', ";
                        }
                        empresasSentence = empresasSentence.Substring(0, empresasSentence.Length - 2);
                        string empresasQuery = " (" + empresasSentence + ")";

                        System.Data.DataTable dtImpPerson = codComS50.GetImpresionPersonalizada(sqlConnectionStringDesti, empresasQuery);
                        // Maps each EMPRESA value to its FICHERO values joined by " , ". For
                        // example, rows (01, F1), (01, F2) and (02, F3) give 01 → "F1 , F2" and 02
                        // → "F3".
                        Dictionary<string, string> agrupacionEmpresas = new Dictionary<string, string>();
                        foreach (System.Data.DataRow row in dtImpPerson.Rows)
                        {
                            if (agrupacionEmpresas.ContainsKey(row["EMPRESA"].ToString()))
                            {
                                // Reads the value stored so far for this company so that the new
                                // file name is appended to it.
                                string valueToAdd = agrupacionEmpresas.Where(p => p.Key == row["EMPRESA"].ToString()).FirstOrDefault().Value;
                                agrupacionEmpresas[row["EMPRESA"].ToString()] = valueToAdd + " , " + row["FICHERO"].ToString().Trim();
                            }
                            else
                            {
                                agrupacionEmpresas.Add(row["EMPRESA"].ToString(), row["FICHERO"].ToString().Trim());
                            }

                        }


                        foreach (KeyValuePair<string, string> agrupacionEmpresa in agrupacionEmpresas)
                        {
                            // Strips a leading "COMU" so that the key and the label use the bare
                            // group code, e.g. "COMU0001" becomes "0001".
                            string strHelp = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                            // The key is the group code plus the company code; the value reads
                            // "group - group name - company - company name: files", with both
                            // looked-up names trimmed.
                            dictDesigned.Add(strHelp + agrupacionEmpresa.Key, strHelp + " - " + empresaS50.GetNombreGrupoS50(strHelp, sqlConnectionStringConfigComu).Trim() + " - " + agrupacionEmpresa.Key + " - " + empresaS50.GetNombreEmpresaS50(agrupacionEmpresa.Key, sqlConnectionStringEm).Trim() + ": " + agrupacionEmpresa.Value);
                        }
                    }

                }
            IndividualTestResult individualTestResult = new IndividualTestResult
            {
                _header = ""
            };
            result.DiagnosticResultText = new List<IndividualTestResult>() { individualTestResult };
            result.DiagnosticHelpURI = BaseHelpUrl + "TestDesignedPrintFra.html";
            // Any stored template makes the test an error with blue and severity 10; with none,
            // the result is OK, green and severity 0.
            if (dictDesigned.Count == 0)
            {
                individualTestResult._body = "No existen diseños para impresión de facturas de venta personalizados.";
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
                result.DiagnosticSeverityValue = 10;
            }

            return result;
        }
        #endregion

        #region Private properties

        /// <summary>
        /// Filled by RunTest and read by MensajeError; it is kept on the instance so the message
        /// can list what the loop found.
        /// </summary>
        Dictionary<string, string> dictDesigned = new Dictionary<string, string>();
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a message with &lt;br/&gt; breaks: fixed warning lines about the QR code and
        /// preprinted paper, then one line for each dictDesigned value.
        /// </summary>
        private string MensajeError()
        {
            string message = string.Empty;
            string newLine = "<br/>";
            message = "Existen Plantillas de diseño para la impresión de facturas de venta personalizado." + newLine;
            message = message + "Cuando actives Sistema de certificación para cumplir con la Ley Antifraude se modificarán las plantillas para incluir un código QR." + newLine;
            message = message + "Si trabajas con papel preimpreso deberías revisar las plantillas personalizadas para que el QR aparezca en el lugar adecuado y el resto de información se imprima correctamente." + newLine;
            message = message + "Plantillas de impresión personalizadas:" + newLine + newLine;
            foreach (KeyValuePair<string, string> kpValue in dictDesigned)
            {
                message = message + kpValue.Value + newLine;
            }

            return message;
        }
        #endregion
    }
}
