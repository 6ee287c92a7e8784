using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CallaBex.Diagnostic.AntifraudLaw;
using System.Data;
using System.Resources;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Flags groups whose sales documents carry on-account payments. It counts three entry types
    /// over the group's two latest fiscal years, per company code. The test fails once any single
    /// company has more than numRegistos occurrences.
    /// </summary>
    public class TestPaymentDocument : DiagnosticBase
    {
        /// <summary>
        /// This is the threshold per company, and the comparison is strict. A company with exactly
        /// 10 occurrences passes, and one with 11 fails. It is also used as the severity value on
        /// failure.
        /// </summary>
        const int numRegistos = 10;

        internal override string GetID()
        {
            return "4.4";
        }

        internal override string GetDescription()
        {
            return "Si se han realizado entregas a cuenta en documentos de venta";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Uso de entregas a cuenta en documentos";
        }

        Dictionary<string, string> dictAsi = new Dictionary<string, string>();
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();
            DataAccess.ConsultasGestion dataAccessConsultasGestion = new DataAccess.ConsultasGestion();
            DataAccess.ConsultasDocumentosS50 dataAccessConsultasDocumentos = new DataAccess.ConsultasDocumentosS50();
            DataAccess.ConsultasAsientosS50 dataAccessAsientos = new DataAccess.ConsultasAsientosS50();

            List<string> ejerciciosUltimos = new List<string>();
            List<string> dBasesEmpresa = new List<string>();
            List<string> dBasesError = new List<string>();
            Dictionary<string, int> errores = new Dictionary<string, int>();

            // Once set, no further companies or groups are examined. The loop exits at the start
            // of the next iteration.
            bool existeError = false;
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (existeError) break;

                // Each group is processed only once. The first company seen for a group triggers
                // the work for all of that group's companies.
                if (!dBasesEmpresa.Contains(companyData.grupoEmpresaS50))
                {
                    // The counts are reset per group, so the threshold applies to totals within
                    // one group. Counts are never added up across groups.
                    dBasesError.Clear();
                    errores.Clear();
                    ejerciciosUltimos.Clear();

                    dBasesEmpresa.Add(companyData.grupoEmpresaS50);

                    SqlConnectionData dbAEmpresas = new SqlConnectionData()
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS"
                    };

                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    SqlConnectionData sqlData = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    // Each row describes one fiscal year of the group. The "conexion" column holds
                    // the database name used below for that year.
                    DataTable dtGrupoEmpresas = dataAccessConsultasEmpresaS50.GetEjerciciosEmpresasS50(sqlConnectionDataCompanyGroup);

                    if (dtGrupoEmpresas != null && dtGrupoEmpresas.Rows.Count > 0)
                    {
                        // Sorting by the "any" column in descending order puts the newest years
                        // first. Take(2) then keeps the two latest, or just one if only one year
                        // exists.
                        dtGrupoEmpresas.DefaultView.Sort = "any DESC";
                        // DefaultView.ToTable materialises the sorted order so that AsEnumerable
                        // follows it.
                        dtGrupoEmpresas = dtGrupoEmpresas.DefaultView.ToTable();

                        ejerciciosUltimos = dtGrupoEmpresas.AsEnumerable().Select(x => x.Field<string>("conexion").ToString().Trim()).Take(2).ToList();
                    }

                    // Obtenemos los códigos de las empresas
                    List<string> listEmpresa = sourceCompaniesData.Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).Select(x => x.codigoEmpresa).ToList();

                    // The list always includes at least the current company, since it belongs to
                    // its own group. The check still guards the Substring below against an empty
                    // string.
                    if (listEmpresa.Count != 0)
                    {
                        // Añadimos las comillas para la consulta
                        string textQuery = string.Empty;
                        foreach (string s in listEmpresa) 
                        {
                            // Single quotes inside a code are doubled and null becomes empty, so
                            // each code is a valid SQL literal. For example, codes "01" and "O'N"
                            // build "'01', 'O''N', ".
                            textQuery += "'" + (s ?? string.Empty).Replace("'", "''") + "', ";
                        }
                        // This removes the trailing ", " left by the last item. From the example
                        // above it gives "'01', 'O''N'".
                        textQuery = textQuery.Substring(0, textQuery.Length - 2);

                        // Ejercicios de los últimos 2 años de los que ha consultado anteriormente
                        foreach (string ejercicio in ejerciciosUltimos)
                        {
                            // This wraps the quoted codes as an IN-style list, for example "
                            // ('01', 'O''N')".
                            string textFor = " (" + textQuery + ")";

                            SqlConnectionData sqlConnectionData = new SqlConnectionData()
                            {
                                serverInstance = databaseServer,
                                userName = databaseUser,
                                userPassword = databasePassword,
                                database = ejercicio
                            };

                            // The three entry types are queried separately. Their occurrences add
                            // up per company into the same total.
                            List<string> lstTiposApunte = new List<string>() { "ENTRE_PR", "ENTRE_PV", "ENTREGAS" };

                            foreach (string tipo in lstTiposApunte)
                            {
                                // Each returned row is expected to carry "empresa" and
                                // "concurrences" columns. ADO.NET resolves column names
                                // case-insensitively, so "empresa" and "EMPRESA" refer to the same
                                // column.
                                foreach (DataRow row in dataAccessConsultasDocumentos.GetEntregasCuenta(sqlConnectionData, ejercicio, tipo, textFor).Rows) 
                                {
                                    // Rows with zero occurrences are skipped, so a company only
                                    // gets a count if it actually used an entry type.
                                    if (Convert.ToInt32(row["concurrences"]) >= 1)
                                    {
                                        dBasesError.Add(row["empresa"].ToString());
                                        if (errores.ContainsKey(row["EMPRESA"].ToString()))
                                        {
                                            int suma = errores.Where(p => p.Key == row["EMPRESA"].ToString()).FirstOrDefault().Value;
                                            // Totals add up over entry types and years. For
                                            // example, 4 in ENTRE_PV for the latest year plus 7 in
                                            // ENTREGAS for the previous year gives 11, which is
                                            // over the threshold.
                                            errores[row["EMPRESA"].ToString()] = suma + Convert.ToInt32(row["concurrences"]);
                                        }
                                        else
                                            errores.Add(row["EMPRESA"].ToString(), Convert.ToInt32(row["concurrences"]));
                                    }
                                        
                                }
                            }
                        }
                        // The check runs after both years and all three types are summed, so a
                        // company is judged on its combined total for the group.
                        if (errores.Any())
                        {
                            foreach (var error in errores)
                            {
                                // The first company over the threshold is enough to stop checking.
                                // The remaining companies and groups are not evaluated.
                                if (error.Value > numRegistos)
                                {
                                    existeError = true;
                                    break;
                                }
                            }                            
                        }
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };

            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestPaymentDocument.html";

            // OK means no company in any group checked went over the threshold. Groups that come
            // after a failing one are never checked.
            if (existeError == false)
            {
                testResultTable._body = "";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                testResultTable._body = this.MensajeError();
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                // This check reports Error instead of Warning and uses a non-zero severity, though
                // it is still shown in blue.
                testResult.DiagnosticTestResult = TestResult.Error;
                testResult.DiagnosticColor = TestResultColor.Blue;
                // The severity equals the threshold constant, 10, and not the actual count found.
                testResult.DiagnosticSeverityValue = numRegistos;
            }

            return testResult;
        }
        /// <summary>
        /// The message body uses an HTML line break between its two sentences, like the other
        /// diagnostic texts.
        /// </summary>
        private string MensajeError()
        {
            string ret = string.Empty;

            string salto = "<br/>";

            return ("Estás realizando entregas a cuenta directamente en los documentos de venta sin generar una factura por la entrega." + salto + 
                "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude para poder realizar entregas a cuenta deberás activar la opción para realizarlas a nivel de cliente y generar la factura correspondiente.");
        }
    }
}
