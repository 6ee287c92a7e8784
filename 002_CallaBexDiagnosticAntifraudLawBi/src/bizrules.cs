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
    /// Reports whether the invoice-to-journal Excel import add-on (checked through
    /// GetInstaladoAddonImpasivencom) is installed in any company group being migrated. Each group
    /// database is queried only once, and every company of a group that has it is listed.
    /// </summary>
    public class TestImportInvoicesLedgerExcel : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.8";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on Importador Excel de facturas en asientos.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Importación de asientos de factura de venta usando Add-on Importador Excel de facturas en asientos";
        }

        /// <summary>
        /// A warning is raised if at least one source company belongs to a group with the add-on.
        /// With an empty list of source companies the result is OK.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            // The group display name is read from EUROWINSYS, while installation is checked in
            // each group's own COMU database.
            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            // This caches, per group code, whether the add-on was found. The add-on query then
            // runs once per group, and later companies of the same group reuse the answer. The raw
            // group code is the key, so "0001" and "COMU0001" would each be queried separately.
            Dictionary<string, bool> dictServidoresSQboPortal = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                // If the group was already checked, the company is listed only when the cached
                // answer is true. The group name is still looked up once for each listed company.
                if (dictServidoresSQboPortal.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictServidoresSQboPortal[companyData.grupoEmpresaS50])
                    {
                        // The group ID drops a leading "COMU". For example, "COMU0001" becomes
                        // "0001", and "0001" stays as it is.
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // Each line reads "group code - group name - company code - company name".
                        // Trim strips the padding from the stored name.
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    // The group database is always named with the "COMU" prefix. For example,
                    // "0001" connects to "COMU0001", and "COMU0001" is used unchanged.
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonImpasivencom(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        // The answer is cached before the company is listed, so the next company
                        // of this group takes the branch above.
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        // A false answer is cached as well, so a group without the add-on is never
                        // queried again.
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledImpasivencom.html";

            // An empty list means no group had the add-on. This also covers the case where there
            // were no source companies at all.
            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On Impasivencom no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // This is a warning but not an error. It uses blue and severity 0, the same
                // severity as the OK branch, so it does not raise the overall severity.
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on Importador Excel de facturas en asientos. Será necesario utilizar una serie marcada como \"No certificable\" para su correcto registro en Sage 50. El Addon Importador Excel de facturas en asientos se actualizará automáticamente para que pueda configurar una serie de facturación y automatizar su asignación, le informaremos cuando esté disponible.";

                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                testResult.DiagnosticColor = TestResultColor.Blue;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }

    /// <summary>
    /// This runs the same per-group cached check as the Excel journal importer, but it asks
    /// GetInstaladoAddonExcel about the document import add-on.
    /// </summary>
    public class TestImportInvoicesExcel : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.6";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on Importador de documentos.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Creación de documentos usando Add-on Importador de documentos";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            Dictionary<string, bool> dictServidoresSQboPortal = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                // A repeated group reuses the cached answer, so its COMU database is not queried
                // twice.
                if (dictServidoresSQboPortal.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictServidoresSQboPortal[companyData.grupoEmpresaS50])
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    // "COMU" is added unless the group code already carries it.
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonExcel(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledAddonExcel.html";

            // No matching group gives OK in green with severity 0.
            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On importación de Facturas no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // The warning is blue with severity 0, the same as for the other import add-ons
                // that only need a "No certificable" series.
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on Importador de documentos. Si lo utilizas para importar facturas de venta generadas por otra aplicación, será necesario utilizar una serie marcada como \"No certificable\" para su correcto registro en Sage 50. El Add-on Importador de documentos se actualizará automáticamente para que pueda configurar una serie de facturación y automatizar su asignación, le informaremos cuando esté disponible.";

                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                testResult.DiagnosticColor = TestResultColor.Blue;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }

    /// <summary>
    /// This is the same per-group cached check, for the eConnect add-on.
    /// </summary>
    public class TestImportInvoicesEConnect : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.5";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on eConnect.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Importación de facturas de venta o albaranes con facturas usando Add-on eConnect";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            Dictionary<string, bool> dictServidoresSQboPortal = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                if (dictServidoresSQboPortal.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictServidoresSQboPortal[companyData.grupoEmpresaS50])
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // Only the first company of each group triggers this query. Its result is
                    // cached for the rest of that group.
                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonEConnect(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledEConnect.html";

            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On eConnect no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // This message contains an HTML line break, so the body is rendered as markup.
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on Econnect. Si lo utilizas para importar facturas de venta o albaranes de venta con factura debes migrar al Add-on Econnector.<br/>Ponte en contacto con Sage o tu Partner.";

                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                // Orange is used here instead of blue, which sets eConnect apart from the add-ons
                // that only need a non-certifiable series. Severity still stays 0.
                testResult.DiagnosticColor = TestResultColor.Orange;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }

    /// <summary>
    /// This is the same per-group cached check, for the XDIARIO journal import add-on.
    /// </summary>
    public class TestImportAsientosXDiario : DiagnosticBase
    {
        internal override string GetID()
        {
            return "3.7";
        }

        internal override string GetDescription()
        {
            return "Si está instalado el Add-on XDIARIO.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Importación de asientos de factura de venta usando Add-on XDIARIO";
        }

        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult testResult = new DiagnosticResult();
            testResult.DiagnosticName = GetName();
            testResult.DiagnosticDescription = GetDescription();
            testResult.DiagnosticID = GetID();
            DataAccess.ConsultasEmpresaS50 dataAccessConsultasEmpresaS50 = new DataAccess.ConsultasEmpresaS50();

            SqlConnectionData dbAEmpresas = new SqlConnectionData()
            {
                userName = databaseUser,
                userPassword = databasePassword,
                serverInstance = databaseServer,
                database = "EUROWINSYS"
            };

            Dictionary<string, bool> dictServidoresSQboPortal = new Dictionary<string, bool>();
            List<string> empresasDelGrupo = new List<string>();
            foreach (SourceCompanyDataForTesting companyData in sourceCompaniesData)
            {

                if (dictServidoresSQboPortal.ContainsKey(companyData.grupoEmpresaS50))
                {
                    if (dictServidoresSQboPortal[companyData.grupoEmpresaS50])
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                }

                else
                {
                    SqlConnectionData sqlConnectionDataCompanyGroup = new SqlConnectionData()
                    {
                        serverInstance = databaseServer,
                        userName = databaseUser,
                        userPassword = databasePassword,
                        database = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50 : "COMU" + companyData.grupoEmpresaS50
                    };

                    // A missing add-on is cached as false, so later companies in this group are
                    // not listed.
                    if (dataAccessConsultasEmpresaS50.GetInstaladoAddonXDiario(sqlConnectionDataCompanyGroup))
                    {
                        string grupoID = companyData.grupoEmpresaS50.StartsWith("COMU") ? companyData.grupoEmpresaS50.Substring(4) : companyData.grupoEmpresaS50;
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, true);
                        empresasDelGrupo.Add(companyData.grupoEmpresaS50 + " - " + dataAccessConsultasEmpresaS50.GetNombreGrupoS50(grupoID, dbAEmpresas).Trim() + " - " + companyData.codigoEmpresa + " - " + companyData.nombreEmpresa);
                    }
                    else
                    {
                        dictServidoresSQboPortal.Add(companyData.grupoEmpresaS50, false);
                    }
                }
            }

            IndividualTestResult testResultTable = new IndividualTestResult();
            testResultTable._header = "";

            testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
            testResult.DiagnosticHelpURI = BaseHelpUrl + "TestInstalledXDiario.html";

            if (empresasDelGrupo.Count == 0)
            {
                testResultTable._body = "Add-On XDiario no está instalado.";
                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.OK;
                testResult.DiagnosticColor = TestResultColor.Green;
                testResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                testResultTable._body = "Se ha detectado que tiene instalado el Add-on XDIARIO. Si lo utilizas para importar asientos de facturas de venta generadas por otra aplicación, será necesario utilizar una serie marcada como \"No certificable\" para su correcto registro en Sage 50. El Add-on XDIARIO se actualizará automáticamente para que pueda configurar una serie de facturación y automatizar su asignación, le informaremos cuando esté disponible.";

                testResult.DiagnosticResultText = new List<IndividualTestResult>() { testResultTable };
                testResult.DiagnosticTestResult = TestResult.Warning;
                testResult.DiagnosticColor = TestResultColor.Blue;
                testResult.DiagnosticSeverityValue = 0;
            }

            return testResult;
        }
    }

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
