/*
 * Builds an ordered list of diagnostic checks for a set of source companies and runs them one by
 * one against a SQL database, collecting one result per check that runs. The constructor reads the
 * newest application version from the first company's database and asks that database which of the
 * companies are of each type. It then adds each check only when its company list is non-empty or
 * the version passes a threshold. RunDiagnostics walks the list in insertion order, reports
 * progress through an optional callback, and turns thrown exceptions into orange Error results
 * with a debug log entry. A type-based ignore list relabels OK results as Ignore instead of
 * dropping them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Each instance is fully configured by its constructor, which queries the database, so
    /// building one can throw before RunDiagnostics is ever called.
    /// </summary>
    public class DiagnosticsManagerS200
    {
        #region Local fields

        /// <summary>
        /// These three values are handed unchanged to every check's RunTest call, so each check
        /// opens its own connections with them.
        /// </summary>
        private string _databaseServer;
        private string _databaseUser;
        private string _databasePassword;

        /// <summary>
        /// The order of Add calls in the constructor is the execution order and the order of the
        /// returned results.
        /// </summary>
        private List<DiagnosticBase> _diagnostics;
        /// <summary>
        /// Types listed here still produce a result when they pass, but the result is relabelled
        /// TestResult.Ignore rather than omitted.
        /// </summary>
        private List<Type> _diagnosticsToIgnoreIfOK;
        /// <summary>
        /// RunDiagnostics consults this list only for types that are also in the ignore list and
        /// did not return OK.
        /// </summary>
        private List<Type> _diagnosticsCriticalToAbortProcess;
        /// <summary>
        /// The whole list is passed to every check, while the constructor uses only the first
        /// entry's database for its own queries.
        /// </summary>
        private List<DiagnosticBase.SourceCompanyDataForTesting> _originCompaniesToTest;

        /// <summary>
        /// Built once in the constructor and used only there and in GetFilterEmpresas, always
        /// pointing at the first company's database.
        /// </summary>
        private SqlConnectionData connectionData;

        /// <summary>
        /// Public and nullable: every invocation in RunDiagnostics is guarded, so a null callback
        /// simply disables progress reporting.
        /// </summary>
        public ReportProgressCallBack _reportProgressCallBack;

        public static int progressSendData;

        #endregion Local fields

        #region ctors
        public DiagnosticsManagerS200(String databaseServer, String databaseUser, String databasePassword,
            List<DiagnosticBase.SourceCompanyDataForTesting> sourceCompaniesToTest, ReportProgressCallBack reportProgressCallBack)
        {
            //constructor
            this._diagnostics = new List<DiagnosticBase>();
            // Both lists are created here, before any other step, so AddToIgnore and the checks in
            // RunDiagnostics never see a null list.
            this._diagnosticsToIgnoreIfOK = new List<Type>();
            this._diagnosticsCriticalToAbortProcess = new List<Type>();
            this._databaseServer = databaseServer;
            this._databaseUser = databaseUser;
            this._databasePassword = databasePassword;
            // The list is stored as given; an empty or null list makes the connection setup just
            // below throw when it reads the first element.
            this._originCompaniesToTest = sourceCompaniesToTest;
            this._reportProgressCallBack = reportProgressCallBack;

            // These start empty and stay empty if no company matches, which is what keeps the
            // type-specific checks out of the list further down.
            var codigoEmpGES = "";
            var codigoEmpGFP = "";
            var tienesistemaGesOGFP = "";

            // Stays 0 when the version query returns no rows, which leaves every version-gated
            // check out.
            int versionID = 0;
            //definimos la conexión
            this.connectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = this._originCompaniesToTest[0].sqlDatabase
            };
            // Sorted descending with top 1, so at most one row comes back. The dots are stripped
            // in SQL so the version can be parsed as a single integer.
            DataTable dtversion = new ConsultasGenericas().Consultar(this.connectionData, "select top 1 replace(sysversion,'.','') as versionApp from lsysaplicaciones order by sysversion desc");
            // A null or empty table leaves versionID at 0 rather than failing.
            if (dtversion != null && dtversion.Rows.Count > 0)
            {
                foreach (DataRow dr in dtversion.Rows)
                {
                    // A value such as "1.2.3" arrives as "123". Convert.ToInt32 throws on
                    // non-digit text or on a number too large for an int, and that exception
                    // escapes the constructor.
                    versionID = Convert.ToInt32(dr["versionApp"].ToString().Trim());
                }
            }

            #region Aquí se rellena con todos los códigos de las empresas con el parametro que llega pocr GES de facturación (convertido el enum a un parametro  y todos los que hay que sepan aplicaciones separados por comas
            // Must run after connectionData is assigned, because GetFilterEmpresas queries through
            // it. Each call returns a comma-separated list of matching company codes, or an empty
            // string.
            codigoEmpGES = this.GetFilterEmpresas("GES");
            codigoEmpGFP = this.GetFilterEmpresas("GFP");
            // An empty type skips the database filter, so this holds every company code passed in,
            // whatever its type.
            tienesistemaGesOGFP = this.GetFilterEmpresas("");
            #endregion
            //AQUI se agregan todos los test que van a ejecutarse
            
            // 0) Mandatory checks
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage200)
            {
                // Settings.productoDiagnosticoDestino is read at construction time, so changing it
                // later does not affect an already built manager.
                this._diagnostics.Add(new TestLastVersion("Sage 200", "1.1"));
            }
            else
            {
                this._diagnostics.Add(new TestLastVersion("Sage Despachos Connected", "1.2"));
            }
            // These checks are added unconditionally, for every company set and version.
            this._diagnostics.Add(new TestCurrency());
            this._diagnostics.Add(new TestDecimal());
            this._diagnostics.Add(new TestRelationalIntegrity());
                
            // Group Deliverynotes
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // Added only when at least one company was reported as GES; the GFP branch below
                // works the same way with its own list.
                this._diagnostics.Add(new TestGroupDeliveryNotes(codigoEmpGES));
            }
            // Group Chargenotes
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                this._diagnostics.Add(new TestGroupChargeNotes(codigoEmpGFP));
            }
                
            // 1.1) Fecha de actualización de factura
            this._diagnostics.Add(new TestUpdateDateInvoice());
                
            // 2) Facturas de compra - Método abonar cuentas sin IVA
            this._diagnostics.Add(new TestDeliveriesAccountWithoutVAT());
                
            // 3) Corrective Invoices Test - Factura correctiva
            this._diagnostics.Add(new TestCorrectiveInvoice());

            // 3.2) Test for Config corrective invoices
            this._diagnostics.Add(new TestConfigCorrectiveInvoices());
                
            // 3.1) Clientes 
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // The paired GES and GFP checks share a class and differ only in their ID, the
                // sysid condition text and the company list they receive.
                this._diagnostics.Add(new TestCustomerData("3.1", " sysid = 'Gen_mntclientes'", codigoEmpGES));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                this._diagnostics.Add(new TestCustomerData("3.2", " sysid = 'GFP_MNTClientes'", codigoEmpGFP));
            }
            
            // 4.1) Test Sales Offer
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // The second argument is a condition fragment built from sysid comparisons joined
                // with or. Its leading and trailing spaces are kept as written.
                this._diagnostics.Add(new TestSalesOffer("4.1", @" sysid = 'GES_MdtOfertasVentas' or sysid = 'GES_MdtOfertasVentas_S1' or sysid  ='GES_MdtOfertasVentasLineas' or sysid = 'GES_MdtOfertasVentasLineas_S1' ", codigoEmpGES));
            }
            // 4.2) Test Sales Offer - Despachos
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                // Passed codigoEmpGFP, so this variant runs only over companies of the GFP type.
                this._diagnostics.Add(new TestSalesOffer("4.2", @" sysid = 'GFP_MntOfertasDespacho' or sysid = 'GFP_MntOfertasLineasDespacho' ", codigoEmpGFP));
            }
            // 4.3) Test Calc Sales Offers
            this._diagnostics.Add(new TestCalcSalesOffers());
                
            // 4.3) Test Sales Order - Pedido de venta
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // Order checks are added only for GES companies; there is no GFP counterpart in
                // this list.
                this._diagnostics.Add(new TestSalesOrders(codigoEmpGES));
            }
                
            // 4.4) Test Calc Sales Order
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestCalcSalesOrders(codigoEmpGES));
            }
                
            // 4.5) Test Sales Deliverys Notes - Albaran
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestSalesDeliveryNotes(codigoEmpGES));
            }
                
            // 4.6) Test Charges Notes - Albaran
                if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
                {
                    // Gated on the GFP list even though the surrounding checks use the GES list.
                    this._diagnostics.Add(new TestChargeNotes(codigoEmpGFP));
                }
                
            // 4.7) Test Calc Sales Notes
            this._diagnostics.Add(new TestCalcSalesNotes());
                
            // 4.9) Test Sales Invoice - Factura de Venta
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // IDs 4.9 and 4.10 come from the same class, so a maintainer adding a variant must
                // pick an ID not already used in this list.
                this._diagnostics.Add(new TestSalesInvoice("4.9", " sysid = 'GES_mntFacturascliente'", codigoEmpGES));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                this._diagnostics.Add(new TestSalesInvoice("4.10", " sysid = 'GFP_MntFacturasCliente'", codigoEmpGFP));
            }
                
            // 4.11) Test Calc Sales Invoice
            this._diagnostics.Add(new TestCalcSalesInvoice());
                
            // 4.12) Test Facturas Manual
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // These conditions filter on sysGrupoInformes instead of sysid, with a different
                // group name per company type.
                this._diagnostics.Add(new TestSalesInvoiceReports("4.12", " sysGrupoInformes ='Facturas'",codigoEmpGES));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                this._diagnostics.Add(new TestSalesInvoiceReports("4.13", " sysGrupoInformes ='FacturasDespacho'", codigoEmpGFP));
            }
            // 5.1) Test Proyectos
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // Added without arguments, so any company filtering is left to the check itself;
                // only its inclusion depends on a GES company existing.
                this._diagnostics.Add(new TestProjects());
            }
            
            // 5.2) Test Calc Proyectos
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestCalcProjects());
            }
                
            // 5.3) Test Expedientes
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestExpedients("5.3", @"sysid = 'EXP_MntCabeceraExpediente' or sysid = 'EXP_MntImputaciones' or sysid  ='EXP_MntTareas'", codigoEmpGES));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                // Unlike 5.3, this condition mixes GFP sysid values with an EXP one.
                this._diagnostics.Add(new TestExpedients("5.4", @"sysid = 'GFP_MntCabeceraExpediente' or sysid = 'GFP_MntImputaciones' or sysid = 'EXP_MntTareas'", codigoEmpGFP));
            }
            // 5.5) Test Calc Expedientes
            {
                // The bare braces carry no condition, so this check is always added.
                this._diagnostics.Add(new TestCalcExpedients());
            }
                
            // 5.6) Test Contrato de Clientes
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestSalesContract("5.6", @"sysid = 'FPE_MdtContratosClientes' or sysid = 'FPE_MdtContratosClientesLineas'", codigoEmpGES));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                this._diagnostics.Add(new TestSalesContract("5.7", @"sysid = 'GFP_MdtContratosClientes' or sysid = 'GFP_MdtContratosClientesLineas'", codigoEmpGFP));
            }
            
            // 5.8) Test Calc Contratos
            this._diagnostics.Add(new TestCalcSalesContract());
                
            // 6.1) Provisiones
            if (!String.IsNullOrWhiteSpace(codigoEmpGFP))
            {
                // Provisions are checked only when a GFP company exists.
                this._diagnostics.Add(new TestProvisions(codigoEmpGFP));
            }
                
            this._diagnostics.Add(new TestProcessInvoicingFunc());
                
            // The comparison is numeric on the concatenated digits of the version string. A
            // version with fewer digits yields a smaller number regardless of the digit values,
            // e.g. "1.2.3" gives 123.
            if (versionID > 1597000)
            {
                this._diagnostics.Add(new TestTypeTransacVatInvoiceData()); 
            }
                
            // Added unconditionally, unlike the version-gated check just above.
            this._diagnostics.Add(new TestTypeTransactVatCustomerSummary());
                
            this._diagnostics.Add(new TestTransacItem());
                
            // 7.4) CRTFacturasVariosTiposDeIva
            this._diagnostics.Add(new TestMultiTypeVat());
                
            // Added for every company set, like the VAT checks around it.
            this._diagnostics.Add(new TestIRPF());
                
            this._diagnostics.Add(new TestSurcharge()); 
                
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // Each TestVarios entry differs only in company list, ID, label, condition, table
                // name and the message text passed last. Copying one of them is how a new check of
                // this kind is added.
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.5", "Portes", @" ImportePortes>0 "," resumencliente "
                    , @"No hay facturas que utilicen importe de portes"));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.6", "Fletes"," ImporteFletes_>0 "," resumencliente "
                    ,@"No hay facturas que utilicen importe de fletes"));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.7", "Seguro"," ImporteSeguro_>0 "," resumencliente "
                    ,@"No hay facturas que utilicen importe de seguro"));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.8", "Aduana"," GastosAduana_>0 "," resumencliente "
                    ,@"No hay facturas que utilicen importe de aduana"));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.9", "Financiación"," ImporteFinanciacion>0 "," resumencliente "
                    ,@"No hay facturas que utilicen importe de financiación"));
            }
            // Receives the unfiltered list of every company, so it is added and run even when no
            // company is GES or GFP.
            this._diagnostics.Add(new TestVarios(tienesistemaGesOGFP, "7.10", "Descuentos cabecera"," ImporteDescuento >0 "," resumencliente "
                ,@"No hay facturas que utilicen importe de descuentos en la cabecera"));
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                // This condition and the next ones target LineasAlbaranCliente instead of
                // resumencliente, and add an EjercicioFactura check.
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.11", "Envases"," ImporteEnvases_ > 0 and ejerciciofactura > 0 "," LineasAlbaranCliente "
                    ,@"No hay facturas que utilicen importe de envases"));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.12", "Lotes"," FormulaLote > 0 And EjercicioFactura > 0 "," LineasAlbaranCliente "
                    ,@" No hay facturas que utilizan lotes"));
            }
            if (!String.IsNullOrWhiteSpace(codigoEmpGES))
            {
                this._diagnostics.Add(new TestVarios(codigoEmpGES, "7.13", "Regalos"," LineasAlbaranCliente.LineasPosicionRegalo <> '00000000-0000-0000-0000-000000000000' "," LineasAlbaranCliente "
                    ,@"No hay facturas que utilicen líneas con regalo"));
            }
            // Also takes the unfiltered list of all companies, so it runs regardless of company
            // type.
            this._diagnostics.Add(new TestVarios(tienesistemaGesOGFP, "8.1", "IVA incluido en el precio"," ivaincluido =-1 And EjercicioFactura > 0 "," LineasAlbaranCliente "
                ,@"No hay facturas que utilicen IVA incluido en las líneas"));
            this._diagnostics.Add(new TestVarios(tienesistemaGesOGFP, "8.2", "IVA incluido en el cliente"," ivaincluido =-1 "," resumencliente "
                ,@"No hay facturas que utilicen IVA incluido en la cabecera"));
            // Shares the version gate used at 231, so both checks appear together or not at all.
            if (versionID > 1597000)
            {
            // The table argument carries extra trailing spaces, and is passed as written.
            this._diagnostics.Add(new TestVarios(tienesistemaGesOGFP, "8.3", "IVA operaciones exentas","  CausaExencion <> '' "," IvaResumenCliente  "
                ,@"No hay facturas que utilicen operaciones de IVA operaciones exentas"));
            }
            // ------------------------------------------------------------------------------

            this._diagnosticsToIgnoreIfOK.Add(typeof(TestCurrency));
            // Only these three types are hidden when OK by default. Callers can change that with
            // AddToIgnore and RemoveToIgnore before calling RunDiagnostics.
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestDecimal));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestCorrectiveInvoice));
        }
        #endregion

        /// <summary>
        /// Allows some diagnostics to be shown again in the system report
        /// </summary>
        /// <param name="type"></param>
        public void RemoveToIgnore(Type type)
        {
            // The constructor always creates the list, so the null check never changes the outcome
            // here.
            if (this._diagnosticsToIgnoreIfOK != null)
            {
                // List.Remove already tolerates a missing item; the Contains check makes the
                // intent explicit.
                if (this._diagnosticsToIgnoreIfOK.Contains(type))
                {
                    this._diagnosticsToIgnoreIfOK.Remove(type);
                }
            }
        }
        /// <summary>
        /// Allows to avoid some diagnostics to be shown in the system report because be considered as false-positive
        /// </summary>
        /// <param name="type"></param>
        public void AddToIgnore(Type type)
        {
            // Prevents duplicate entries, so a single RemoveToIgnore call is always enough to undo
            // it.
            if (!this._diagnosticsToIgnoreIfOK.Contains(type))
            {
                this._diagnosticsToIgnoreIfOK.Add(type);
            }
        }

        #region public methods

        /// <summary>
        /// Returns one result per check that ran, in list order. A check that throws still yields
        /// an Error entry, so only a critical abort leaves later checks without results.
        /// </summary>
        public IList<DiagnosticResult> RunDiagnostics()
        {
            //execute method

            //result list instance
            List<DiagnosticResult> diagnosticResults = new List<DiagnosticResult>();
            //for progress indicator
            decimal progressPercentage = new decimal();
            // Starts at 0 so the first callback reports 0 percent before any check has run.
            progressPercentage = 0;
            int totalExecutedTests = 0;

            // The start message goes out once, even when the diagnostics list is empty.
            if (this._reportProgressCallBack != null)
            {
                //informamos del inicio de las pruebas
                this._reportProgressCallBack.Invoke(@"Comenzando pruebas", Convert.ToInt32(progressPercentage));
            }

            //execute tests
            foreach (DiagnosticBase diagnostic in this._diagnostics)
            {
                // The progress callback is inside the try, so an exception thrown by the callback
                // is recorded as an Error result for the current check.
                try
                {
                    // The progress value sent here is the one computed after the previous check.
                    // For example, with 8 checks, 4/8*100 = 50 is sent as the fifth starts.
                    if (this._reportProgressCallBack != null)
                    {
                        //pase como primer parámetro un string con el nombre
                        this._reportProgressCallBack.Invoke(@"Ejecutando diagnóstico: " + diagnostic.GetDescription(),
                            Convert.ToInt32(progressPercentage));
                    }
                    // Checks receive the full company list and credentials, not the filtered
                    // codes; any type filtering comes from their constructor arguments.
                    DiagnosticResult result = diagnostic.RunTest(this._databaseServer, this._databaseUser, this._databasePassword,
                        this._originCompaniesToTest);
                    // Matching uses the exact runtime type, so a subclass of an ignored type is
                    // not treated as ignored.
                    if (this._diagnosticsToIgnoreIfOK.Contains(diagnostic.GetType()))
                    {
                        // Anything other than OK, including Error returned without throwing, is
                        // kept with its original status.
                        if (result.DiagnosticTestResult != TestResult.OK)
                        {
                            // Added before the abort check, so the failing critical result is the
                            // last entry returned.
                            diagnosticResults.Add(result);
                            // Reached only for types in both lists, so a type listed as critical
                            // but not as ignored never stops the run.
                            if (this._diagnosticsCriticalToAbortProcess.Contains(diagnostic.GetType()))
                            {
                                //Cannot continue because critical test failed.
                                break;
                            }
                        }
                        else
                        {
                            // The returned result object itself is modified, so it keeps its other
                            // fields but loses its OK status.
                            result.DiagnosticTestResult = TestResult.Ignore;
                            diagnosticResults.Add(result);
                        }
                    }
                    else
                    {
                        // Types outside the ignore list are reported with whatever status they
                        // returned.
                        diagnosticResults.Add(result);
                    }
                }
                catch (Exception ex)
                {
                    //ERROR al ejecutar un test, suele estar relacionado con algún problema con la consulta SQL
                    DiagnosticResult newResult = new DiagnosticResult();
                    // The name and description come from the check itself, so the error row lines
                    // up with where its normal result would have appeared.
                    newResult.DiagnosticName = diagnostic.GetName();
                    newResult.DiagnosticDescription = diagnostic.GetDescription();
                    newResult.DiagnosticTestResult = TestResult.Error;
                    // Thrown errors get Orange and severity 0, regardless of what the check would
                    // have reported on success.
                    newResult.DiagnosticColor = TestResultColor.Orange;

                    IndividualTestResult individualTestError = new IndividualTestResult();
                    // GetLastTestedCompanyInCaseOfError is called again for the log message. A
                    // blank value switches both the header and the log to the form without a
                    // company.
                    if (!String.IsNullOrWhiteSpace(diagnostic.GetLastTestedCompanyInCaseOfError()))
                        individualTestError._header = "Error al realizar el diagnóstico en la empresa " + diagnostic.GetLastTestedCompanyInCaseOfError();
                    else
                        individualTestError._header = "Error al realizar el diagnóstico";
                    // Only the exception message reaches the report; the full exception goes to
                    // the debug log below.
                    individualTestError._body = "Mensaje devuelto: " + ex.Message;
                    newResult.DiagnosticResultText = new List<IndividualTestResult>()
                    {
                        individualTestError
                    };
                    // Every thrown error points to the same generic help page instead of one
                    // specific to the check.
                    newResult.DiagnosticHelpURI = DiagnosticBase.BaseHelpUrl + "TestGenericError.html";
                    newResult.DiagnosticSeverityValue = 0;

                    string logMessage = @"Error indeterminado al realizar el diagnostico " + diagnostic.GetID() + @" - " + diagnostic.GetName() ;
                    if (!String.IsNullOrWhiteSpace(diagnostic.GetLastTestedCompanyInCaseOfError()))
                        logMessage += @" en la empresa " + diagnostic.GetLastTestedCompanyInCaseOfError();
                    // Two log lines are written: a summary with the check ID and name, then the
                    // processed exception text.
                    LogWriterHelper.LogWriterHelper.WriteDebugLine(logMessage);
                    LogWriterHelper.LogWriterHelper.WriteDebugLine(LogWriterHelper.LogWriterHelper.ProcessException(ex));

                    // Added after logging, so a failure inside the logging calls would escape this
                    // catch and end the whole run.
                    diagnosticResults.Add(newResult);
                }
                // A check that throws counts as done too. The value is sent before the next check
                // starts, so the last check's own share never shows up until the final 96.
                totalExecutedTests += 1;
                // Decimal arithmetic avoids integer truncation. With 3 checks, after one the value
                // is 33.33..., which Convert.ToInt32 rounds to 33 when it is next sent.
                progressPercentage = ((Convert.ToDecimal(totalExecutedTests) / Convert.ToDecimal(this._diagnostics.Count)) *
                    Convert.ToDecimal(100));
            }
            //Check result
            if (this._reportProgressCallBack != null)
            {
                //reinforces the sent of the complete percentage
                this._reportProgressCallBack.Invoke(@"Pruebas finalizadas", 96);
                // Blocks the calling thread for one second, only when a callback is set, before
                // the results are returned.
                Thread.Sleep(1000);
            }
            // A critical abort returns the partial list with no further progress message after the
            // 96.
            return diagnosticResults;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Joins every company code with commas. When a type is given, it replaces that list with
        /// the codes the database reports for that type, e.g. codes 1 and 5 with only 5 of the type
        /// give "5".
        /// </summary>
        private string GetFilterEmpresas(String tipoEmpresa = "")
        {
            var codigoEmpGFP = "";
            foreach (var item in this._originCompaniesToTest)
            {
                if (String.IsNullOrWhiteSpace(codigoEmpGFP))
                {
                    // The first code starts the list and later ones are appended after a comma; a
                    // blank code does not count as a start, so the next code replaces it.
                    codigoEmpGFP = item.codigoEmpresa;
                }
                else
                {
                    codigoEmpGFP = codigoEmpGFP + @"," + item.codigoEmpresa;
                }
            }


            if (!String.IsNullOrWhiteSpace(tipoEmpresa))
            {
                // Sends the full comma-joined list and the type through connectionData, so the
                // constructor must have set connectionData before any call.
                DataTable convDT = new ConsultasEmpresaS200().GetTipoEmpresas(this.connectionData, codigoEmpGFP, tipoEmpresa);
                // Cleared before reading rows, so a null or empty result yields an empty string
                // and keeps the dependent checks out of the list.
                codigoEmpGFP = "";
                if (convDT != null && convDT.Rows.Count > 0)
                {
                    foreach (DataRow dr in convDT.Rows)
                    {
                        if (String.IsNullOrWhiteSpace(codigoEmpGFP))
                        {
                            // Takes the codes in the order the query returns them, using the
                            // CodigoEmpresa column.
                            codigoEmpGFP = dr["CodigoEmpresa"].ToString();
                        }
                        else
                        {

                            codigoEmpGFP = codigoEmpGFP + @"," + dr["CodigoEmpresa"].ToString();
                        }
                    }
                }
            }
            // An empty type returns all codes, a non-empty type returns only the matching ones,
            // and an empty string means none matched.
            return codigoEmpGFP;
        }
        #endregion

        #region Delegates
        /// <summary>
        /// The progress value is an int percentage. RunDiagnostics sends at most 96 as its final
        /// value, never 100.
        /// </summary>
        public delegate void ReportProgressCallBack(String taskStatus, int taskPercentageCompleted);
        #endregion
    }
}
