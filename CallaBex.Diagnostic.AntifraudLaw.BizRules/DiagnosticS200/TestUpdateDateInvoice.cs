/*
 * Asks the database which of the selected companies have invoices flagged by the date check and
 * turns the answer into a DiagnosticResult. RunTest joins the company codes into one
 * comma-separated string and passes it to ConsultasEmpresaS200.GetEmpresasTestUpdateDateInvoice.
 * It then writes one line per returned company, and any such line makes the result an error.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestUpdateDateInvoice : DiagnosticBase
    {
        internal override string GetID()
        {         
                return "2.3";
        }

        internal override string GetName()
        {
            return "Modificación de fechas en la factura";
        }

        internal override string GetDescription()
        {
            return "Revisar que no exista ninguna factura en los 2 últimos años que tenga una fecha operación superior a la fecha de expedición";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal string Getbody()
        {
            return "Se detecta que todas las fechas de las facturas son correctas.";
        }


        /// <summary>
        /// All companies are queried in the database named by the first entry, so the list must not
        /// be empty or indexing throws.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string empreSareas = "";

            DiagnosticResult result = new DiagnosticResult();

            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();

            string codigosempresa = "";
            // Codes "1", "5" and "12" give "1,5,12". A blank first code is overwritten by the next
            // one, because the accumulator still counts as blank.
            foreach (var codigo in sourceCompaniesData)
            {
                if (string.IsNullOrWhiteSpace(codigosempresa))
                {
                    codigosempresa = codigo.codigoEmpresa;
                }
                else
                {
                    codigosempresa = codigosempresa + "," + codigo.codigoEmpresa;
                }

            }

            SqlConnectionData dataconn;
            dataconn = new SqlConnectionData { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = sourceCompaniesData[0].sqlDatabase };

            ConsultasEmpresaS200 consultas = new ConsultasEmpresaS200();

            var listaDatosarea = consultas.GetEmpresasTestUpdateDateInvoice(dataconn, codigosempresa);

            if (listaDatosarea != null && listaDatosarea.Rows.Count > 0)
            {

                foreach (DataRow dr in listaDatosarea.Rows)
                {
                    // Each flagged company becomes "code - name<br/>", so two rows give two HTML
                    // lines that are appended to the error message.
                    empreSareas = empreSareas + dr["CodigoEmpresa"].ToString() + " - " + dr["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult individualtest = new IndividualTestResult();

            individualtest._header = "";
            
            // The struct is copied into the list here, so each branch rebuilds the list once _body
            // has been set.
            result.DiagnosticResultText = new List<IndividualTestResult>() { individualtest };

            // An empty company list, whether the query returned null or no rows, is the only way
            // to reach the OK result.
            if (string.IsNullOrWhiteSpace(empreSareas))
            {
                individualtest._body = Getbody();
                result.DiagnosticResultText = new List<IndividualTestResult>() { individualtest };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualtest._body = MensajeError() + empreSareas;
                result.DiagnosticResultText = new List<IndividualTestResult>() { individualtest };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Red;
                // Unlike the version check, this failure is shown in red and carries a severity of
                // 160.
                result.DiagnosticSeverityValue = 160;
            }

            return result;
        }

        private string MensajeError()
        {
            string string_return = "<br/>";
            // The two trailing breaks leave a blank line before the company list that RunTest
            // appends.
            return  "En las siguientes empresas se han detectado facturas en las que la fecha de la operación es superior a la fecha de expedición."+ string_return + "Este comportamiento no se permite en la Ley Antifraude. " + string_return + string_return;
        }

    }
}
