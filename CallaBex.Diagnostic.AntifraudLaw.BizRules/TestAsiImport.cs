/*
 * Diagnostic test 1.6, which lists companies with more than ten accounting entries returned by
 * GetValidCheckEmpty from their group's newest fiscal-year database. RunTest handles each group
 * once. For each group it finds the newest year database in the group's common database and checks
 * that its ASIENTOS table has a VALIDCHECK column. It then reads the install date from the system
 * database and counts the returned rows per EMPRESA. Flagged companies go into dictAsi, which
 * MensajeError turns into an HTML message. The result is Error when any company is listed and OK
 * otherwise, with severity 0 in both cases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Test que comprueba que los asientos son importados por el proceso de importación o por proceso "manual"
    /// </summary>
    public class TestAsiImport : DiagnosticBase
    {
        /// <summary>
        /// Keyed by group code plus company code, so the same company in the same group is listed
        /// once; each run clears it first.
        /// </summary>
        private Dictionary<string,string> dictAsi = new Dictionary<string,string>();
        /// <summary>
        /// Threshold per company: 11 or more returned rows flag it, while exactly 10 does not.
        /// </summary>
        private const int numRegistos = 10;

        
        #region Miembros de DiagnosticBase

        internal override string GetID()
        {
            return "1.6";
        }

        internal override string GetDescription()
        {
            return "Si se han importado asientos insertandos directamente en la base de datos";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Asientos importados directamente a base de datos";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult toReturn = new DiagnosticResult();
            toReturn.DiagnosticName = GetName();
            toReturn.DiagnosticDescription = GetDescription();
            toReturn.DiagnosticID = GetID();
            // Cleared so that a reused instance reports only this run's companies.
            dictAsi.Clear();
            ConsultasEmpresaS50 consultasEmp = new ConsultasEmpresaS50();
            ConsultasGestion consultasGestion = new ConsultasGestion();
            ConsultasAsientosS50 consultasASI = new ConsultasAsientosS50();
            // Esta lista retendrá los ejercios que se testean, por asegurar con no hacerlo dos veces
            List<string> ejerciciosTesteados = new List<string>();
            List<string> gruposTesteados = new List<string>();
            // Row counts keyed by EMPRESA code, rebuilt for each group.
            Dictionary<string, int> asientosPorgrupo = new Dictionary<string, int>();

            foreach (var companyData in sourceCompaniesData)
            {
                // Both lists are reset for each company; when the year query returns no rows, the
                // cleared list means no year is checked for that group.
                ejerciciosTesteados.Clear();
                asientosPorgrupo.Clear();
                // Only the first selected company of each group drives the queries; the other
                // companies in that group are covered through lstEmpComun.
                if (!gruposTesteados.Contains(companyData.grupoEmpresaS50))
                {
                    gruposTesteados.Add(companyData.grupoEmpresaS50);

                    SqlConnectionData connectionDataCommon = new SqlConnectionData
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS"
                    };

                    // The group's common database is the group code with a COMU prefix: group 001
                    // gives COMU001, and a group already named COMU001 is used as it is.
                    SqlConnectionData connectionDataComun = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    SqlConnectionData connectionDataCompany = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    // Obtenemos el ultimo ejercicio de la empresa para no obtener asientos por esto (anteriores a la instalación del 7790)
                    DataTable dt = consultasEmp.GetEjerciciosEmpresasS50(connectionDataComun);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Sorting by the any column in descending order and taking one row keeps
                        // only the newest year's conexion value, so the loop below runs at most
                        // once.
                        dt.DefaultView.Sort = "any DESC";
                        dt = dt.DefaultView.ToTable();

                        ejerciciosTesteados = dt.AsEnumerable()
                        .Select(x => x.Field<string>("conexion").ToString().Trim())
                        .Take(1).ToList();
                    }
                    // Obtenemos las empresas de la comunidad
                    List<string> lstEmpComun = sourceCompaniesData
                        .Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50)
                        .Select(x => x.codigoEmpresa).ToList();

                    // Always true, since the current company belongs to its own group.
                    if (lstEmpComun.Count > 0)
                    {
                        string empresas = string.Empty;

                        foreach(string s in lstEmpComun)
                        {
                            empresas = empresas + "'" + s + "', ";
                        }
                        // Drops the trailing comma and space: codes A and B give 'A', 'B', which
                        // becomes the filter ('A', 'B').
                        empresas = empresas.Substring(0, empresas.Length - 2);

                        // Asientos por ejercicio
                        foreach (string ejercicios in ejerciciosTesteados)
                        {
                            SqlConnectionData connectionDataCommonEjer = new SqlConnectionData
                            {
                                serverInstance = databaseServer,
                                userName = databaseUser,
                                userPassword = databasePassword,
                                database = ejercicios
                            };

                            if (consultasGestion.GetContainField("ASIENTOS", "VALIDCHECK", connectionDataCommonEjer))
                            {
                                // The system-database lookup takes the group code without the COMU
                                // prefix, so COMU001 is passed as 001.
                                DateTime fechaInstalacion = consultasEmp.GetFechaInstalacion7790(companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50, connectionDataCommon);

                                string filtro = " (" + empresas + ")";

                                DataTable dtAsientos = consultasASI.GetValidCheckEmpty(connectionDataCommonEjer, fechaInstalacion, filtro);

                                // Each returned row adds one to its company's count; for example,
                                // 12 rows for company 0001 give that company a count of 12.
                                foreach (DataRow dr in dtAsientos.Rows)
                                {
                                    if (asientosPorgrupo.ContainsKey(dr["EMPRESA"].ToString()))
                                    {
                                        asientosPorgrupo[dr["EMPRESA"].ToString()] += 1;
                                    }
                                    else
                                    {
                                        asientosPorgrupo.Add(dr["EMPRESA"].ToString(), 1);
                                    }
                                }
                            }
                        }

                        foreach (var kvp in asientosPorgrupo)
                        {
                            if (kvp.Value > numRegistos)
                            {
                                string grupo = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                                // The key is the unprefixed group code followed by the company
                                // code, so 001 and 0001 give 0010001. The value joins group code,
                                // group name, company code and company name with a spaced dash.
                                dictAsi.Add(grupo + kvp.Key, grupo + " - " + 
                                    consultasEmp.GetNombreGrupoS50(grupo, connectionDataCommon).Trim() + 
                                    " - " + kvp.Key + " - " +
                                    consultasEmp.GetNombreEmpresaS50(kvp.Key, connectionDataCompany).Trim());
                            }
                        }
                    }
                }
            }

                // TEST RESULT
                IndividualTestResult iTestResult = new IndividualTestResult();
                // The header stays empty; the list is replaced below with the same single item
                // once the body is set.
                iTestResult._header = "";
                toReturn.DiagnosticResultText = new List<IndividualTestResult>() { iTestResult };
                // Help page name appended to BaseHelpUrl.
                toReturn.DiagnosticHelpURI = BaseHelpUrl + "TestAsiImportado.html";

                // RESULTADOS
                if (dictAsi.Count == 0)
                {
                    iTestResult._body = ""; 
                    toReturn.DiagnosticResultText = new List<IndividualTestResult>() { iTestResult };
                    toReturn.DiagnosticTestResult = TestResult.OK;
                    toReturn.DiagnosticColor = TestResultColor.Green;
                    toReturn.DiagnosticSeverityValue = 0;
                }
                else
                {
                    iTestResult._body = MensajeError();
                    toReturn.DiagnosticResultText = new List<IndividualTestResult>() { iTestResult };
                    toReturn.DiagnosticTestResult = TestResult.Error;
                    toReturn.DiagnosticColor = TestResultColor.Blue;
                    toReturn.DiagnosticSeverityValue = 0;
                }

                return toReturn;
        }
        /// <summary>
        /// Builds an HTML message with &lt;br/&gt; line breaks: two fixed lines, a blank line, then
        /// one line per flagged company in dictAsi's enumeration order.
        /// </summary>
        private string MensajeError()
        {
            string toReturn = string.Empty;
            string br = "<br/>";

            toReturn = "Se ha detectado que se están importando asientos directamente en base de datos." + br;
            toReturn = toReturn + "Revisa los procesos de importación de datos que estás usando en las siguientes empresas:" + br + br;
            foreach (var kvp in dictAsi)
            {
                toReturn = toReturn + kvp.Value + br;
            }
            return toReturn;
        }
        #endregion
    }
}
