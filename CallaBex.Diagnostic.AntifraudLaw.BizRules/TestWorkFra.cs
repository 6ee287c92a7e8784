/*
 * Decides whether the companies issue sales invoices by counting rows in C_FACTUVEN for each
 * group's company codes. RunTest handles each group once. It reads the group's year table from the
 * COMU database, keeps the conexion names of the two rows with the highest any value, and sums
 * GetExistenFra counts across those databases. When one group's running total exceeds
 * numRegistros, the search stops and a blue Error result with severity 0 is returned; otherwise
 * the result is green OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System.Windows.Forms;
using HtmlAgilityPack;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
  public class TestWorkFra:DiagnosticBase
  {
        /// <summary>
        /// The per-group count must be strictly greater than this value, so a total of exactly 10
        /// still ends as OK.
        /// </summary>
        const int numRegistros = 10;
        internal override string GetID()
        {
            return "6.3";
        }

        internal override string GetDescription()
        {
            return "Si se han emitido facturas de venta";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            // Always empty, because no failing company is tracked during RunTest.
            return "";
        }

        internal override string GetName()
        {
            return "Emites facturas de venta";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();
            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();
            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasGestion consultasS50 = new ConsultasGestion();
            ConsultasDocumentosS50 consultasDocumentosS50 = new ConsultasDocumentosS50();
            ConsultasAsientosS50 consultasAsientosS50 = new ConsultasAsientosS50();
            List<string> dbCompaniesO2005to2010 = new List<string>();
            List<string> groupCompanies = new List<string>();
            List<string> companyYears = new List<string>();
            Dictionary<string,int> amountsToCompare = new Dictionary<string,int>();
            Dictionary<string,int> recordsCount = new Dictionary<string,int>();
            // Becomes true when a group's count passes the threshold, and it ends both the inner
            // loop and the outer loop.
            bool existWorks = false;

            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (existWorks)
                {
                    break;
                }

                // Cleared for each company, so a group with a null or empty year table scans
                // nothing instead of reusing earlier names.
                dbCompaniesO2005to2010.Clear();
                amountsToCompare.Clear();

                // Only the first company of each grupoEmpresaS50 triggers queries; the later
                // members are already covered by the code list built below.
                if (!groupCompanies.Contains(companyData.grupoEmpresaS50))
                {
                    groupCompanies.Add(companyData.grupoEmpresaS50);

                    SqlConnectionData sqlConnectionData = new SqlConnectionData() { userName = databaseUser, userPassword = databasePassword, serverInstance = databaseServer, database = "EUROWINSYS" };
                    // COMU is prepended unless it is already present, e.g. 042 becomes COMU042. A
                    // null group name throws here.
                    SqlConnectionData sqlConnectionDataDBGroup = new SqlConnectionData() { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50 };
                    SqlConnectionData sqlConnectionDataDBCompany = new SqlConnectionData() { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = companyData.sqlDatabase };

                    DataTable companyYear = consultasEmpresaS50.GetEjerciciosEmpresasS50(sqlConnectionDataDBGroup);
                    if (companyYear != null && companyYear.Rows.Count > 0)
                    {
                        // The descending sort on any followed by Take(2) keeps the conexion names
                        // of the two highest rows, or of one row if only one exists.
                        companyYear.DefaultView.Sort = "any DESC";
                        companyYear = companyYear.DefaultView.ToTable();
                        dbCompaniesO2005to2010 = companyYear.AsEnumerable()
                        .Select(x => x.Field<string>("conexion").ToString().Trim())
                        .Take(2).ToList();
                    }

                    // Every code in the current group is collected, and the current company always
                    // matches itself, so at least one code is present.
                    List<string> codCorporateCompanies = sourceCompaniesData.Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).Select(x => x.codigoEmpresa).ToList();
                    if (codCorporateCompanies.Count > 0)
                    {
                        string codCompanies = string.Empty;
                        foreach(string codCompany in codCorporateCompanies)
                        {
                             // Codes are quoted with inner quotes doubled and null as empty, e.g.
                             // 01 and O'B become '01', 'O''B' after the trailing comma is trimmed.
                             codCompanies = codCompanies + "'"+(codCompany ?? string.Empty).Replace("'", "''")+"', ";
                        }
                        codCompanies = codCompanies.Substring(0, codCompanies.Length - 2);

                        // Declared inside the group block, so counts from different groups are
                        // never added together and only one group's year databases are summed.
                        int recordsCounter = 0;
                        foreach (string groupCompany in dbCompaniesO2005to2010)
                        {
                            // The clause is only the parenthesized code list with no extra
                            // condition, and the table name C_FACTUVEN is passed separately.
                            string whereClauseOfertas = " (" + codCompanies +")";
                            
                            SqlConnectionData sqlConnectionDataDBGroupCompany = new SqlConnectionData() { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = groupCompany };
                            recordsCounter =  recordsCounter + consultasS50.GetExistenFra("C_FACTUVEN", whereClauseOfertas, sqlConnectionDataDBGroupCompany);

                            // The total is checked after each database: 6 rows then 5 rows gives
                            // 11, which passes, while 6 then 4 gives 10, which does not.
                            if (recordsCounter > numRegistros)
                            {
                                existWorks = true;
                                break;
                            }

                        }
                    }
                }
            }


            // One IndividualTestResult with an empty header is shared by both outcomes below.
            IndividualTestResult individualResult = new IndividualTestResult();
            individualResult._header = "";
            result.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
            result.DiagnosticHelpURI = BaseHelpUrl + "TestWorkFra.html";

            // The threshold was never passed, so the result is green OK with an empty body.
            if (!existWorks)
            {
                individualResult._body = "";
                result.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Passing the threshold is reported as Error but coloured blue with severity 0,
                // and the body asks the user to activate certified invoicing.
                individualResult._body = "Se ha detectado que emites facturas, ten en cuenta que tendrás que activar la facturación certificada para cumplir con la Ley Antifraude.";
                result.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 0;
            }


            return result;
        }
  }
}
