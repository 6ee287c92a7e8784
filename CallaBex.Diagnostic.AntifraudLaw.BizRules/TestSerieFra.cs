/*
 * Lists the companies that have no document series set up for sales invoices. Each distinct group
 * is handled once. The codes of all its companies in sourceCompaniesData go into one query against
 * the group's common database, and any code missing from the returned list is reported. Reported
 * companies are stored in the dictEmp field with a display line, and MensajeError later builds the
 * HTML message from those lines. An empty dictEmp gives OK; otherwise the result is an Error shown
 * in blue with severity 0.
 */
using System.Collections.Generic;
using System.Linq;

using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{

    #region Prueba 4.5

    public class TestSerieFra : DiagnosticBase
    {

        internal override string GetID()
        {
            return "4.5";
        }
        internal override string GetDescription()
        {
            return "Si está configurada la opción para trabajar con series de documentos en facturas de venta";
        }
        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        internal override string GetName()
        {
            return "Trabajar con series en factura de ventas";
        }

        /// <summary>
        /// dictEmp is filled by the loop and read both by the count check and by MensajeError, so
        /// the message must be built after the loop finishes.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult result = new DiagnosticResult();

            result.DiagnosticName = this.GetName();
            result.DiagnosticDescription = this.GetDescription();
            result.DiagnosticID = this.GetID();

            ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();
            ConsultasCodComS50 consultasCodComercial = new ConsultasCodComS50();

            // Group codes already handled, compared as exact strings. A later company from a known
            // group is skipped, because its code was already sent with the first company of that
            // group.
            List<string> myLstGroup = new List<string>();
            List<string> myLstEmp = new List<string>();


            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {
                myLstEmp.Clear();

                if (!myLstGroup.Contains(companyData.grupoEmpresaS50))
                {
                    myLstGroup.Add(companyData.grupoEmpresaS50);

                    // System database connection used for group names, rebuilt for each new group
                    // with the same values.
                    SqlConnectionData sqlDataSE = new SqlConnectionData()
                    {
                        userName = databaseUser,
                        userPassword = databasePassword,
                        serverInstance = databaseServer,
                        database = "EUROWINSYS",
                    };

                    SqlConnectionData sqlDataCOM = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // This company database is taken from the first company seen in the group, and
                    // it serves the name lookup for every code reported in that group.
                    SqlConnectionData sqlDataEMP = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.sqlDatabase
                    };

                    // Collects the codes of every company in this group, the current company
                    // included, so the list always holds at least one code.
                    List<string> lstEmp = sourceCompaniesData.Where(x => x.grupoEmpresaS50 == companyData.grupoEmpresaS50).Select(x => x.codigoEmpresa).ToList();

                    if (lstEmp.Count > 0)
                    {
                        // Builds an SQL value list: codes "01" and "O'B" give "'01', 'O''B', ".
                        // Quotes inside a code are doubled, and a null code becomes an empty
                        // string.
                        string codempresas = string.Empty;
                        foreach (string empresa in lstEmp)
                        {
                            codempresas += "'" + (empresa ?? string.Empty).Replace("'", "''") + "', ";
                        }
                        // Removing the last two characters drops the trailing ", ", which gives "
                        // ('01', 'O''B')" for the example above.
                        codempresas = codempresas.Substring(0, codempresas.Length - 2);
                        string myCodEmp = " (" + codempresas + ")";

                        // Codes in lst count as configured with series; the check below reports
                        // every group code that is missing from it.
                        List<string> lst = consultasCodComercial.GetSerieFactura(sqlDataCOM, myCodEmp);

                        foreach (string emp in lstEmp)
                        {
                            // An exact string comparison, so a code returned with different
                            // padding or casing counts as missing.
                            if (!lst.Contains(emp))
                            {
                                string grupEmp = (companyData.grupoEmpresaS50.StartsWith("COMU")) ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                                // The key is the stripped group code followed by the company code,
                                // for example "01" + "002" gives "01002". The company name comes
                                // from GetNombreEmpresaS50 rather than from companyData.
                                dictEmp.Add(grupEmp + emp, grupEmp + " - " + consultasEmpresaS50.GetNombreGrupoS50(grupEmp, sqlDataSE).Trim() + " - " + emp + " - " + consultasEmpresaS50.GetNombreEmpresaS50(emp, sqlDataEMP).Trim());
                            }
                        }
                    }
                }
            }

            result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "" } };

            result.DiagnosticHelpURI = BaseHelpUrl + "TestSerieFra.html";

            if (dictEmp.Count == 0)
            {
                // OK carries an empty body; only the error branch produces a message.
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = "" } };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                result.DiagnosticResultText = new List<IndividualTestResult>() { new IndividualTestResult() { _header = "", _body = MensajeError()} };
                result.DiagnosticTestResult = TestResult.Error;
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 0;
            }

            return result;
        }

        /// <summary>
        /// Holds the display line for each company found without series, keyed by stripped group
        /// code plus company code. It is written by RunTest and read by MensajeError.
        /// </summary>
        private Dictionary<string, string> dictEmp = new Dictionary<string, string>();

        /// <summary>
        /// Two fixed sentences and a blank line come first, then one dictEmp value per line, in the
        /// dictionary's enumeration order. Lines are joined with &lt;br/&gt;, the separator the
        /// result bodies use.
        /// </summary>
        private string MensajeError()
        {
            string message = string.Empty;
            string newLine = "<br/>";


            message = "Se ha detectado que no tienes configurado trabajar con series de documentos en las siguientes empresas." + newLine;
            message += "Ten en cuenta que cuando actives la facturación certificada para cumplir con la Ley Antifraude pasarás a trabajar con series en las facturas de venta." + newLine + newLine;

            foreach (KeyValuePair<string, string> pair in dictEmp)
            {
                message = message + pair.Value + newLine;
            }
            return message;
        }
    }

    #endregion Prueba 4.5

}
