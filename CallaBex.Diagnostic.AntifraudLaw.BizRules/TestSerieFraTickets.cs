/*
 * Flags companies whose point-of-sale setup issues ticket summary invoices in a series that is
 * also used for tickets. For each company group seen for the first time, RunTest derives a TPV
 * database name from the current company's database. It then gathers the codes of every company in
 * the same group and asks GetSerieFraTpv about each one. Each hit stores a ready-made descriptive
 * line in dictTickets, with the group name read from EUROWINSYS and the company name from the
 * company database. MensajeError prints those lines after the loop; no hits gives OK and green,
 * any hit gives Error, blue and severity 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestSerieFraTickets : DiagnosticBase
    {
        /// <summary>
        /// Get the test ID
        /// </summary>
        /// <returns></returns>
        internal override string GetID()
        {
            return "4.7";
        }


        /// <summary>
        /// Get the description, which is the critiria for the test.
        /// </summary>
        /// <returns></returns>
        internal override string GetDescription()
        {
            return @"Si en la configuración de TPV la serie de facturas resumen de tickets es diferente de las series de tickets";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        /// <summary>
        /// Get the Test name
        /// </summary>
        /// <returns></returns>
        internal override string GetName()
        {
            return @"Facturación de tickets usando misma serie que tickets";
        }

        /// <summary>
        /// Key is the group code without COMU followed by the company code. Value is the finished
        /// "group - group name - company - company name" line that MensajeError prints unchanged.
        /// </summary>
        private Dictionary<string, string> dictTickets = new Dictionary<string, string>();

        /// <summary>
        /// Run the test
        /// </summary>
        /// <param name="databaseServer"></param>
        /// <param name="databaseUser"></param>
        /// <param name="databasePassword"></param>
        /// <param name="sourceCompaniesData"></param>
        /// <returns></returns>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();

            // Fill common info
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();

            ConsultasEmpresaS50 obConsultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasDocumentosS50 obConsultasDocumentosS50 = new ConsultasDocumentosS50();
            List<string> ListaCodigosS50 = new List<string>();

            // Raw group codes already handled. A later company of a known group is skipped
            // entirely, because all companies of that group were checked when it was first seen.
            List<string> listaGrupos = new List<string>();

            //
            // Recorrer la lista de compañías
            // ================================
            foreach (var companyData in sourceCompaniesData)
            {

                ListaCodigosS50.Clear();

                // Asegurar que sólo se procesan los grupos 1 vez.
                if (!listaGrupos.Contains(companyData.grupoEmpresaS50))
                {
                    listaGrupos.Add(companyData.grupoEmpresaS50);

                    // BBDD Eurowinsys
                    SqlConnectionData connectionDataEurowinsys = new SqlConnectionData
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS"
                    };

                    // BBDD tpv especifico.
                    SqlConnectionData connectionDataTPV = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = "TPV" + companyData.sqlDatabase.Substring(companyData.sqlDatabase.Length - 2).PadLeft(5, '0')
                    };

                    // BBDD S50 específica de la empresa.
                    SqlConnectionData connectionDataGrupo = new SqlConnectionData
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    // ###########################################
                    // Miramos si las empresas del grupo usan la serie de tickets para facturar tickets.

                    List<string> listaEmpresasGrupoActual = (from x in sourceCompaniesData where x.grupoEmpresaS50 == companyData.grupoEmpresaS50 select x.codigoEmpresa).ToList();

                    // The list always holds at least the current company, since it comes from the
                    // same source list by equal group code. Every company in it is checked against
                    // the TPV database named after the current company: the last two characters of
                    // its database name, left-padded with zeros to five and placed after TPV. A
                    // name ending in 07 gives TPV00007.
                    if (listaEmpresasGrupoActual.Count > 0)
                    {
                        foreach(var elem in listaEmpresasGrupoActual)
                        {
                            // Each company code is asked on the shared TPV connection; true counts
                            // as a hit for that company.
                            if (obConsultasDocumentosS50.GetSerieFraTpv(connectionDataTPV, elem))
                            {
                                // The COMU prefix is dropped for keys and display, so COMU05
                                // becomes 05 while 05 stays as it is.
                                string grupoActual = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;

                                // Both names are trimmed, and the company name is read from the
                                // current company's database even for other companies of the
                                // group. Example: group 05 named Norte and company 2 named Tienda
                                // give key 052 and value "05 - Norte - 2 - Tienda".
                                dictTickets.Add(grupoActual + elem, grupoActual + " - " + obConsultasEmpresaS50.GetNombreGrupoS50(grupoActual, connectionDataEurowinsys).Trim() + " - " + elem + " - " + obConsultasEmpresaS50.GetNombreEmpresaS50(elem, connectionDataGrupo).Trim());
                            }
                        }
                    }
                    // ###########################################

                } // Company group validation
            } // Recorrer la lista de compañías


            // One result entry with an empty header; each branch below fills its body and stores
            // it again in DiagnosticResultText.
            IndividualTestResult individualTestResult = new IndividualTestResult();

            individualTestResult._header = "";
            testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestSerieFraTickets.html";

            // Any stored line makes the test fail.
            if (dictTickets.Count == 0)
            {
                individualTestResult._body = "";
                testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualTestResult._body = MensajeError();
                testResult.DiagnosticResultText = new List<IndividualTestResult> { individualTestResult };

                testResult.DiagnosticTestResult = TestResult.Error;
                testResult.DiagnosticColor = TestResultColor.Blue;
                testResult.DiagnosticSeverityValue = 5;
            }

            return testResult;
        }

        /// <summary>
        /// Builds HTML text: two explanatory sentences, a blank line, then each stored value of
        /// dictTickets followed by &lt;br/&gt;; the keys are not printed.
        /// </summary>
        private string MensajeError()
        {
            string Mensaje = string.Empty;

            string saltoLinea = "<br/>";

            Mensaje = "Se ha detectado que tienes configurada como serie de facturación de tickets una serie que también usas para crear tickets en las siguientes empresas." + saltoLinea;
            Mensaje += "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude tendrás que usar una serie diferente a la de los tickets para realizar la facturación de tickets porque los tickets se deben certificar y las facturas resumen de tickets no." + saltoLinea + saltoLinea;

            foreach (var elem in dictTickets)
            {
                Mensaje += elem.Value + saltoLinea;

            }

            return Mensaje;
        }
    }
}
