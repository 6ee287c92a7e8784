/*
 * Checks whether any company group has electronic-invoice generation switched on and turns the
 * answer into one DiagnosticResult. RunTest walks the source companies and handles each group
 * once. For each group it reads the year table from the group's COMU database and keeps the
 * conexion names of the two rows with the highest any value. It then asks
 * ConsultasGestion.GetElectronicFra, table CFGFACT, whether any of the group's company codes has
 * EF_ENABL = 1 in those databases, and the first hit stops every loop. A hit gives a blue Error
 * result, otherwise the result is a green OK, and both have severity 0.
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
  public class TestWorkElectronicFra :DiagnosticBase
  {
        internal override string GetID()
        {
            return "6.5";
        }

        internal override string GetDescription()
        {
            return "Si se tiene activa la configuración para generar ficheros de factura electrónica";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            // Always empty, because RunTest keeps no record of which company it was testing when
            // something fails.
            return "";
        }

        internal override string GetName()
        {
            return "Emisión de facturas electrónicas activada";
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
            Dictionary<string, int> amountsToCompare = new Dictionary<string, int>();
            Dictionary<string, int> recordsCount = new Dictionary<string, int>();
            // Set once a year database reports enabled electronic invoicing; it ends the inner
            // loop directly and the outer loop through the check at its top.
            bool existWorks = false;

            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                if (existWorks)
                {
                    break;
                }

                // Reset for every company, so a group whose year table is null or empty scans no
                // databases instead of reusing the previous group's list.
                dbCompaniesO2005to2010.Clear();
                amountsToCompare.Clear();

                // Companies that share grupoEmpresaS50 are handled together, so only the first
                // company seen from each group triggers queries and the later ones are skipped.
                if (!groupCompanies.Contains(companyData.grupoEmpresaS50))
                {
                    groupCompanies.Add(companyData.grupoEmpresaS50);

                    SqlConnectionData sqlConnectionData = new SqlConnectionData() { userName = databaseUser, userPassword = databasePassword, serverInstance = databaseServer, database = "EUROWINSYS" };
                    // The group database gets a COMU prefix unless it already has one: group 042
                    // becomes COMU042, while COMU042 is used unchanged. A null group name throws
                    // on StartsWith.
                    SqlConnectionData sqlConnectionDataDBGroup = new SqlConnectionData() { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50 };
                    SqlConnectionData sqlConnectionDataDBCompany = new SqlConnectionData() { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = companyData.sqlDatabase };

                    DataTable companyYear = consultasEmpresaS50.GetEjerciciosEmpresasS50(sqlConnectionDataDBGroup);
                    if (companyYear != null && companyYear.Rows.Count > 0)
                    {
                        // Sorting the view by any descending and copying it back puts the highest
                        // any values first, so Take(2) keeps the conexion names of the top two
                        // rows; a one-row table yields one database.
                        companyYear.DefaultView.Sort = "any DESC";
                        companyYear = companyYear.DefaultView.ToTable();
                        dbCompaniesO2005to2010 = companyYear.AsEnumerable()
                        .Select(x => x.Field<string>("conexion").ToString().Trim())
                        .Take(2).ToList();
                    }

                    // Gathers every code in this group from the whole input, and the current
                    // company always matches its own group, so the list holds at least one code.
                    List<string> codCorporateCompanies = sourceCompaniesData.Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).Select(x => x.codigoEmpresa).ToList();
                    if (codCorporateCompanies.Count > 0)
                    {
                        string codCompanies = string.Empty;
                        foreach(string codCompany in codCorporateCompanies)
                        {
                             // Each code is quoted, with embedded quotes doubled and null turned
                             // into an empty string: codes 01 and O'B build '01', 'O''B', and the
                             // next line cuts the trailing comma and space.
                             codCompanies = codCompanies + "'"+(codCompany ?? string.Empty).Replace("'", "''")+"', ";
                        }
                        codCompanies = codCompanies.Substring(0, codCompanies.Length-2);

                        foreach (string groupCompany in dbCompaniesO2005to2010)
                        {
                            // The quoted code list plus the EF_ENABL = 1 condition is passed with
                            // the CFGFACT table name and the code count, against the database
                            // named by conexion.
                            string whereClauseOfertas = " (" + codCompanies +") AND EF_ENABL = 1";
                            SqlConnectionData sqlConnectionDataDBGroupCompany = new SqlConnectionData() { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = groupCompany };
                            bool hasElectronicFra = consultasS50.GetElectronicFra("CFGFACT", whereClauseOfertas, codCorporateCompanies.Count, sqlConnectionDataDBGroupCompany);

                            // One enabled configuration in any scanned database is enough, so the
                            // remaining year is skipped and the outer loop stops on its next pass.
                            if (hasElectronicFra)
                            {
                                existWorks = true;
                                break;
                            }

                        }
                    }
                }
            }


            // The same IndividualTestResult, with an empty header, is filled in by whichever
            // branch runs below.
            IndividualTestResult individualResult = new IndividualTestResult();
            individualResult._header = "";
            result.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
            result.DiagnosticHelpURI = BaseHelpUrl + "TestWorkElectronicFra.html";

            // No group reported enabled electronic invoicing, so the result is green OK with an
            // empty body.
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
                // A match is reported as Error, but it is coloured blue with severity 0, and the
                // body warns that certification data will also be included in electronic invoices.
                individualResult._body = "Se ha detectado que emites facturas electrónicas, ten en cuenta que al activar la facturación certificada para cumplir con la Ley Antifraude también se incluirá en la factura electrónica información de la certificación.";
                result.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 0;
            }


            return result;
        }
  }
}
