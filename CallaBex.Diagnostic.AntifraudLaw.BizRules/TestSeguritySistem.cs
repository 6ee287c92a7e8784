/*
 * Finds company groups whose installed custom modules use a library that fails the check against
 * the installed functions-library version. It reads that version once from the file in the
 * terminal folder. Then, for each distinct group, it queries the group's COMU database for custom
 * modules and tests each library in turn. The first failing library in a group marks the test
 * failed, records the group code and its name from EUROWINSYS in dNoAdaptados, and moves on to the
 * next group. MensajeError then lists every recorded group.
 */
using CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestSeguritySistem : DiagnosticBase
    {
        /// <summary>
        /// Filled from DiagnosticsBizRuleS50.Instance the first time RunTest finds it empty, then
        /// kept for the object's lifetime.
        /// </summary>
        string PathSage50Terminal = "";
        /// <summary>
        /// Maps group code without the COMU prefix to the trimmed group name. It is a field that is
        /// never cleared, so groups recorded by an earlier RunTest on the same object remain and
        /// are listed again.
        /// </summary>
        Dictionary<string, string> dNoAdaptados = new Dictionary<string, string>();

        internal override string GetID()
        {
            return "1.4";
        }
        internal override string GetDescription()
        {
            return "Si existen personalizaciones no adaptadas al nuevo sistema de seguridad";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Nuevo sistema de seguridad en personalizaciones";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            if (String.IsNullOrEmpty(PathSage50Terminal))
                PathSage50Terminal = DiagnosticsBizRuleS50.Instance.PathSage50Terminal;

            // Read once before the loop; every library in every group is checked against this same
            // version string.
            string sVerLibreria50 = IniAndExeTools.GetVersionLibreria50(Path.Combine(PathSage50Terminal, DiagnosticsBizRuleS50.FunctionsLibrary));


            ConsultasEmpresaS50 datConsultas = new ConsultasEmpresaS50();
            // A separate connection to EUROWINSYS, used only to look up the names of failing
            // groups.
            SqlConnectionData conDataS50 = new SqlConnectionData
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS",
            };

            ConsultasCodComS50 datCodCom = new ConsultasCodComS50();

            // Starts true; a single failing library in any group sets it to false.
            bool test = true;

            List<string> Gruplst = new List<string>() ;
            
            foreach (SourceCompanyDataForTesting sourceCompanyData in sourceCompaniesData)
            {
                if (!Gruplst.Contains(sourceCompanyData.grupoEmpresaS50))
                {
                    Gruplst.Add(sourceCompanyData.grupoEmpresaS50);

                    // Group database name, for example "0002" becomes "COMU0002" and "COMU0002" is
                    // kept as it is.
                    SqlConnectionData conData = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = sourceCompanyData.grupoEmpresaS50.StartsWith("COMU") ? sourceCompanyData.grupoEmpresaS50 : "COMU" + sourceCompanyData.grupoEmpresaS50,
                    };

                    DataTable dt = datCodCom.GetModulosPersonalizados(conData);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Library names are trimmed before the check, so trailing spaces in
                            // the column do not affect the result.
                            if (!IniAndExeTools.LibreriaReferencias50(row["libreria"].ToString().Trim(), sVerLibreria50))
                            {
                                test = false;
                                // Strips the four-letter COMU prefix, so "COMU0002" and "0002"
                                // share the key "0002".
                                string sGrupo = sourceCompanyData.grupoEmpresaS50.StartsWith("COMU") ? sourceCompanyData.grupoEmpresaS50.Substring(4) : sourceCompanyData.grupoEmpresaS50;
                                // A group already listed, with or without its prefix or from an
                                // earlier run of this object, stops the row loop here, which also
                                // keeps Add below from throwing on a duplicate key.
                                if (dNoAdaptados.ContainsKey(sGrupo))
                                    break;

                                // The group name is trimmed before storing, and the break means
                                // only one failing library is recorded per group.
                                dNoAdaptados.Add(sGrupo, datConsultas.GetNombreGrupoS50(sGrupo, conDataS50).Trim());
                                break;
                            }
                        }
                    }
                }
            }


            IndividualTestResult individualResult = default;
            individualResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };

            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestSisSeguridad.html";


            if (test)
            {
                individualResult._body = "No se han detectado personalizaciones que necesiten adaptarse al nuevo sistema de seguridad.";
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

        string MensajeError()
        {
            string sResult = string.Empty;

            string nLineBreak = "<br/>";

            sResult = "Se han detectado personalizaciones instaladas en tu aplicación en los siguientes grupos de empresa." + nLineBreak;
            sResult = sResult + "Contacta con Sage o con tu Partner para que se revisen y asegurar que se adaptan al nuevo sistema de seguridad." + nLineBreak + nLineBreak;

            // Lines are written in dictionary enumeration order, each as "code - name<br/>", after
            // the two-line introduction.
            foreach (var item in dNoAdaptados)
            {
                sResult = sResult + item.Key + " - " + item.Value + nLineBreak;

            }

            return sResult;
        }


    }
}
