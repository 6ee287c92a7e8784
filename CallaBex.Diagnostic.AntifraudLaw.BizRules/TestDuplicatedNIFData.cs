/*
 * Diagnostic test that flags customer tax IDs counted more than once in the company databases it
 * is given. RunTest builds one connection per company from the shared server credentials and asks
 * ConsultasClientesS50 for a per-ID occurrence count. It collects every ID whose count is above 1.
 * Whether any ID was found alone decides between a green OK result and a red Error result, each
 * with a single fixed message.
 */
using System;
using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Overrides the DiagnosticBase hooks. The ID, name and description returned here are copied
    /// into every DiagnosticResult this test produces.
    /// </summary>
    public class TestDuplicatedNIFData : BizRules.DiagnosticBase
    {
        //--------------------------------------------------------------------------------------------------------
        internal override String GetID()
        {
            return "2.1.1";
        }

        //--------------------------------------------------------------------------------------------------------
        internal override String GetDescription()
        {
            return "Comprobación de registros de clientes con NIF duplicados";
        }

        //--------------------------------------------------------------------------------------------------------
        internal override String GetName()
        {
            return "Registros NIF duplicados";
        }

        //--------------------------------------------------------------------------------------------------------
        internal override String GetLastTestedCompanyInCaseOfError()
        {
            // No company is named on error; every run answers with the empty string.
            return "";
        }

        //--------------------------------------------------------------------------------------------------------
        internal override DiagnosticResult RunTest(
            String databaseServer, 
            String databaseUser, 
            String databasePassword, 
            List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();
            result.DiagnosticName = this.GetName();
            result.DiagnosticDescription = this.GetDescription();
            result.DiagnosticID = this.GetID();

            ConsultasClientesS50 consultasClientesS50 = new ConsultasClientesS50();
            // Each entry pairs a duplicated ID with the database it came from. Only the list's
            // count is read later.
            List<Tuple<string, string>> clavesCifDuplicados = new List<Tuple<string, string>>();

            foreach(var sourceCompany in sourceCompaniesData)
            {
                // Only the database changes between companies; the server, user and password are
                // the caller's for all of them.
                DataAccess.Factories.SqlConnectionData sqlConnectionData = new DataAccess.Factories.SqlConnectionData
                {
                    serverInstance = databaseServer,
                    userName = databaseUser,
                    userPassword = databasePassword,
                    database = sourceCompany.sqlDatabase
                };
                // Each row is read for the ID in "cif" and its count in "occurences". The
                // connection targets one database at a time, so each count comes from that
                // database only.
                foreach (System.Data.DataRow drRetorno in consultasClientesS50.GetNIFClientesCountedS50(sqlConnectionData).Rows)
                {
                    // A count of 1 is a single customer, and 2 or more adds one entry for that ID.
                    // For example, rows counted 1, 3 and 2 add two entries.
                    if (Convert.ToInt32(drRetorno["occurences"]) > 1)
                    {
                        clavesCifDuplicados.Add(new Tuple<string, string>(Convert.ToString(drRetorno["cif"]), sourceCompany.sqlDatabase));
                    }
                }
            }

            // With no companies, or no counts above 1, the list stays empty and the result is OK.
            if (clavesCifDuplicados.Count == 0)
            {
                IndividualTestResult individualTestResult = new IndividualTestResult();

                individualTestResult._header = "";
                individualTestResult._body = "No se han encontrado datos de clientes con NIF duplicados.";

                result.DiagnosticResultText = new List<IndividualTestResult>();
                result.DiagnosticResultText.Add(individualTestResult);

                // Both branches point to the same help page under the base URL from
                // DiagnosticBase.
                result.DiagnosticHelpURI = BaseHelpUrl + "TestDuplicatedData.html";
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
                return result;
            }
            else
            {
                IndividualTestResult individualTestResult = new IndividualTestResult();

                individualTestResult._header = "";
                individualTestResult._body = "Se han encontrado datos de clientes con NIF duplicados.";

                result.DiagnosticResultText = new List<IndividualTestResult>();
                result.DiagnosticResultText.Add(individualTestResult);

                result.DiagnosticHelpURI = BaseHelpUrl + "TestDuplicatedData.html";
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Red;
                // Severity 160 marks the failed case; the OK branch uses 0.
                result.DiagnosticSeverityValue = 160;

                return result;
            }
        }
    }
}
