/*
 * Flags companies whose newest exercise returns more than numRegistos rows from
 * GetValidCheckEmpty, which is reported as invoices and entries imported straight into the
 * database. RunTest handles each company group once: it reads the group's exercises from its COMU
 * database and keeps only the newest one. In that exercise database it counts rows per EMPRESA for
 * the group's companies, but only when both C_ALBVEN and ASIENTOS have a VALIDCHECK column.
 * Companies over the threshold are stored in dictFra, which MensajeError lists. Any entry makes
 * the result an Error with severity 160.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>Facturas de venta y sus asientos importados directamente a base de datos</summary>
    /// <remarks>Alguns programes permeten importar fàcilment facturesi el seus assentaments insertant-los directament a bases de dades sense passar per cap gestió.
    /// 
    /// El test comprova si pel camp VALIDCHECK de la taula c_albven trobam facturas i que per el camp VALIDCHECK de la taula de asientos TAMBÉ ho estigui, en cas que siguin moltes (s'estableix un llindar per defecte a 10) considerarem que és una importació.</remarks>
    public class TestFraAsiImport : DiagnosticBase
    {
        /// <summary>
        /// Keyed by group code plus company code. The value is the display line "group - group name
        /// - company code - company name" that MensajeError prints, so RunTest must fill it before
        /// the message is built.
        /// </summary>
        private Dictionary<string, string> dictFra = new Dictionary<string, string>();

        /// <summary>
        /// The threshold is strict: a company with 11 rows is flagged, but one with exactly 10 is
        /// not.
        /// </summary>
        private const int numRegistos = 10;

        internal override string GetID()
        {
            return "1.5";
        }

        internal override string GetDescription()
        {
            return "Si se han importado facturas y asientos insertandos directamente en la base de datos";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Facturas de venta y sus asientos importados directamente a base de datos";
        }

        /// <summary>
        /// Companies are processed by group. The first company seen for a group triggers the checks
        /// for every company in that group, and later companies of the same group are skipped
        /// through listaGruposYaMirados.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            var diagnosticResult = new DiagnosticResult();

            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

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
                listaEjercicios.Clear();
                // Counts are reset for each company. Since a group is checked only once, each
                // filled count covers a single group.
                dictCantidadAsientos.Clear();

                if (!listaGruposYaMirados.Contains(companyData.grupoEmpresaS50))
                {
                    listaGruposYaMirados.Add(companyData.grupoEmpresaS50);

                    // EUROWINSYS is queried for the installation date and the group name.
                    SqlConnectionData sqlConnectionEurowin = new SqlConnectionData
                    {
                        database = "EUROWINSYS",
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword
                    };

                    // The group database name always carries the COMU prefix: group 001 becomes
                    // COMU001, and COMU001 is used as it is.
                    SqlConnectionData sqlConnectionGrupo = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // Connects to the database of the company that opened this group, and is used
                    // for the company-name lookup in the report.
                    SqlConnectionData sqlConnectionOneCompany = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase,
                    };

                    var ejerciciosDt = consultasEmpresaS50.GetEjerciciosEmpresasS50(sqlConnectionGrupo);

                    // The exercises are sorted by the any column in descending order and cut to
                    // one row, so only the newest exercise's database is checked. If there are no
                    // exercises the list stays empty and the group adds nothing.
                    if (ejerciciosDt != null && ejerciciosDt.Rows.Count > 0)
                    {
                        ejerciciosDt.DefaultView.Sort = "any DESC";
                        ejerciciosDt = ejerciciosDt.DefaultView.ToTable();
                        listaEjercicios = ejerciciosDt.AsEnumerable().Select(x => x.Field<string>("conexion").ToString().Trim()).Take(1).ToList();                                               
                    }

                    // Collects the codes of every input company in this group, including the
                    // current one, so the list always has at least one entry here.
                    var codigoEmpresasDelGrupo = sourceCompaniesData.Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).Select(x => x.codigoEmpresa).ToList();

                    if (codigoEmpresasDelGrupo.Count != 0)
                    {
                        var empresas = string.Empty;

                        foreach (var empresa in codigoEmpresasDelGrupo)
                        {
                            // Builds an SQL IN list with single quotes doubled. For example, codes
                            // 01 and O'K give '01', 'O''K', followed by a trailing comma and
                            // space, and a null code becomes ''.
                            empresas += "'" + (empresa ?? string.Empty).Replace("'", "''") + "', ";
                        }

                        // Drops the trailing comma and space left by the loop. The list holds at
                        // least one quoted code, so the string is always long enough to cut.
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

                            bool ContieneCampoValidCheck = consultasGestion.GetContainField("C_ALBVEN", "VALIDCHECK", sqlConnectionEjercicio);
                            bool ContieneCampoValidCheckAsientos = consultasGestion.GetContainField("ASIENTOS", "VALIDCHECK", sqlConnectionEjercicio);

                            // The query runs only when both tables have a VALIDCHECK column;
                            // otherwise this exercise adds no counts.
                            if (ContieneCampoValidCheck && ContieneCampoValidCheckAsientos)
                            {
                                string filtroEmpresas = " (" + empresas + ")";

                                // The installation date is looked up with the group code stripped
                                // of its COMU prefix, the opposite form to the one used for the
                                // group database name.
                                DateTime fechaInstalacion7790 = consultasEmpresaS50.GetFechaInstalacion7790(companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50, sqlConnectionEurowin);
                                var dtValidCheckEmptyFra = consultasDocumentosS50.GetValidCheckEmpty(sqlConnectionEjercicio, fechaInstalacion7790, filtroEmpresas);

                                // Each returned row adds one to the count for its EMPRESA value.
                                // For example, 12 rows with EMPRESA 01 give
                                // dictCantidadAsientos["01"] = 12.
                                foreach (DataRow row in dtValidCheckEmptyFra.Rows)
                                {
                                    if (dictCantidadAsientos.ContainsKey(row["EMPRESA"].ToString()))
                                    {
                                        dictCantidadAsientos[row["EMPRESA"].ToString()] += 1;
                                    }
                                    else
                                    {
                                        dictCantidadAsientos.Add(row["EMPRESA"].ToString(), 1);
                                    }
                                }                                                                 
                            }
                        }

                        // Only companies over the threshold reach dictFra. The group and company
                        // names are fetched here, once per flagged company.
                        foreach (var empresaCantidadFacturas in dictCantidadAsientos)
                        {
                            if (empresaCantidadFacturas.Value > numRegistos)
                            {
                                string grupo = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                                dictFra.Add(grupo + empresaCantidadFacturas.Key, grupo + " - " + consultasEmpresaS50.GetNombreGrupoS50(grupo, sqlConnectionEurowin).Trim() + " - " + empresaCantidadFacturas.Key + " - " + consultasEmpresaS50.GetNombreEmpresaS50(empresaCantidadFacturas.Key, sqlConnectionOneCompany).Trim());
                            }
                        }                        
                    }                   
                }
            }            

            IndividualTestResult individualTest = new IndividualTestResult();

            individualTest._header = "";

            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestFraAsiImportado.html";

            // With no flagged company the result is OK, shown in green with severity 0 and an
            // empty body.
            if (dictFra.Count == 0)
            {
                individualTest._body = "";

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // When companies are flagged the result is an Error shown in red with severity
                // 160, and the body lists every dictFra entry.
                individualTest._body = MensajeError();

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                diagnosticResult.DiagnosticSeverityValue = 160;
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

            // The message is HTML, with entries separated by <br/> and a blank line before the
            // company list.
            msg = "Se ha detectado que se están importando facturas y sus asientos directamente en base de datos." + newLine;
            msg += "Revisa los procesos de importación de datos que estás usando en las siguientes empresas:" + newLine + newLine;

            foreach (var item in dictFra)
            {
                msg += item.Value + newLine;
            }

            return msg;
        }
    }
}
