/*
 * Reports companies whose corrective-invoice setup is flagged by a database query. All company
 * codes are joined into one comma-separated string and passed, together with the first company's
 * database, to GetEmpresasTestConfigCorrectiveInvoices. Each returned row becomes a "code - name"
 * HTML line. If no lines are built the result is a green OK; otherwise it is a red error of
 * severity 160 that lists them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestConfigCorrectiveInvoices : DiagnosticBase
    {
        internal override string GetID()
        {
            return "2.6";
        }

        internal override string GetName()
        {
            return "Configuración facturas rectificativas";
        }

        internal override string GetDescription()
        {
            return "Comprobar la configuración de las facturas rectificativas";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        /// <summary>
        /// Body used only on the OK path.
        /// </summary>
        internal string Getbody()
        {
            string sResult = "La configuración de facturas rectificativas es correcta";

            return sResult;
        }



        /// <summary>
        /// The result depends only on whether the query returned rows. No per-company query is
        /// made; the whole list goes out in one call.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string sResultado = "";

            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            // Codes are joined with commas, for example "1", "7" and "12" become "1,7,12". While
            // the string is still blank, the next code replaces it without a comma, so a blank
            // first code followed by "7" gives "7".
            string sCodigoEmpresa = "";
            foreach (SourceCompanyDataForTesting sourceCompanyData in sourceCompaniesData)
            {
                if (String.IsNullOrWhiteSpace(sCodigoEmpresa))
                    sCodigoEmpresa = sourceCompanyData.codigoEmpresa;
                else
                    sCodigoEmpresa = sCodigoEmpresa + "," + sourceCompanyData.codigoEmpresa;
            }

            // Every company is checked through the first entry's sqlDatabase. An empty list makes
            // the [0] index throw before any query runs.
            SqlConnectionData conData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase,
            };

            ConsultasEmpresaS200 datEmpresasS200 = new ConsultasEmpresaS200();

            DataTable dt = datEmpresasS200.GetEmpresasTestConfigCorrectiveInvoices(conData, sCodigoEmpresa);

            // A null or empty table leaves sResultado empty, which leads to the OK path.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dtRow in dt.Rows)
                {
                    // Each row adds one line ending in <br/>, for example "3 - Name<br/>", in the
                    // order the rows come back.
                    sResultado = sResultado + dtRow["CodigoEmpresa"].ToString() + " - " + dtRow["empresa"].ToString() + "<br/>";
                }
            }


            IndividualTestResult individualResult = default;
            individualResult._header = "";
            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };

            // Whitespace-only text counts as empty, so the OK path needs no rows to have been
            // written.
            if (String.IsNullOrWhiteSpace(sResultado))
            {
                individualResult._body = Getbody();
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // Intro text with two breaks, followed by the company lines.
                individualResult._body = MensajeError() + sResultado;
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

            sResult = "No se ha definido una serie para las factura rectificativas en las siguientes empresas:" + nLineBreak + nLineBreak;

            return sResult;
        }

    }
}
