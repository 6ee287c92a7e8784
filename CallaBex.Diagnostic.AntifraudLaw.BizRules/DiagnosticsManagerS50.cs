using System;
using System.Collections.Generic;
using System.Threading;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Builds and runs the readiness checks for the S50 product. Its check list is fixed and does
    /// not depend on the database or on company types.
    /// </summary>
    public class DiagnosticsManagerS50
    {
        #region Local fields

        private string _databaseServer;
        private string _databaseUser;
        private string _databasePassword;

        private List<DiagnosticBase> _diagnostics;
        private List<Type> _diagnosticsToIgnoreIfOK;
        /// <summary>
        /// Only TestConfiguracionRegional is in this list, and it is also on the ignore-if-OK list.
        /// Because of that, a failure of that check stops the run.
        /// </summary>
        private List<Type> _diagnosticsCriticalToAbortProcess;
        private List<DiagnosticBase.SourceCompanyDataForTesting> _originCompaniesToTest;

        public ReportProgressCallBack _reportProgressCallBack;

        public static int progressSendData;

        #endregion Local fields

        #region ctors
        public DiagnosticsManagerS50(String databaseServer, String databaseUser, String databasePassword,
            List<DiagnosticBase.SourceCompanyDataForTesting> sourceCompaniesToTest, ReportProgressCallBack reportProgressCallBack)
        {
            //constructor
            this._diagnostics = new List<DiagnosticBase>();
            this._diagnosticsToIgnoreIfOK = new List<Type>();
            this._diagnosticsCriticalToAbortProcess = new List<Type>();
            // Nothing here touches the database, so an empty company list only matters once the
            // checks run.
            this._databaseServer = databaseServer;
            this._databaseUser = databaseUser;
            this._databasePassword = databasePassword;
            this._originCompaniesToTest = sourceCompaniesToTest;
            this._reportProgressCallBack = reportProgressCallBack;

            // 0) Configuración regional
            this._diagnostics.Add(new TestConfiguracionRegional());
            
            // 00 Copia seguridad automatica
            this._diagnostics.Add(new TestCopiaSegAutomatica());
            
            // 1) Módulos de Informática de Gestión de Sage Contaplus (código 47) Compatibilidad con terminales
            this._diagnostics.Add(new TestCompatibleTerminals());
            
            // 2) Versión de instalación de programa
            this._diagnostics.Add(new TestVersion());
            
            // 2.1) Seguridad del sistea
            this._diagnostics.Add(new TestSeguritySistem());
            
            // 3) Importación de asientos en facturación
            this._diagnostics.Add(new TestFraAsiImport());

            // 3.2)  Importación de asientos
            this._diagnostics.Add(new TestAsiImport());

            // 4.1) Cuentas con el mismo NIF
            this._diagnostics.Add(new TestDuplicateNIFEmpresas());

            // 5.1) Caracteres no válidos en series de facturación
            this._diagnostics.Add(new TestInvalidCharactersFra());

            // 5.2) Control de serie seleccionada automáticamente
            this._diagnostics.Add(new TestDesignedPrintFra());

            // 5.3) Correltación
            this._diagnostics.Add(new TestCorrelationFra());

            // 6) Parámetros de la facturación
            this._diagnostics.Add(new TestFExpDifferentSystem());
            this._diagnostics.Add(new TestFOperDifferentFExp());
            
            this._diagnostics.Add(new TestPaymentDocument());
            this._diagnostics.Add(new TestSerieFra());
            this._diagnostics.Add(new TestSerieFraRectif());
            this._diagnostics.Add(new TestSerieFraTickets());
            this._diagnostics.Add(new TestTaxCustomer());
            this._diagnostics.Add(new TestVersionFacturacion());
            this._diagnostics.Add(new TestVersionAsesor());
            this._diagnostics.Add(new TestWorkFra());
            this._diagnostics.Add(new TestWorkTickets());
            this._diagnostics.Add(new TestWorkElectronicFra());
            
            // 7) Extreme Personalización avanzada de la ficha de clientes
            this._diagnostics.Add(new TestPersonalizedAddons());

            // 8) Personalización avanzada de pantalla de facturación
            this._diagnostics.Add(new TestPersonalizedInvoiceScreen());

            // 9) Personalización avanzada de la fctwzi
            this._diagnostics.Add(new TestPersonalizedMassiveInvoices());

            // 10) Importar documentos con eConnect
            this._diagnostics.Add(new TestImportDocsEConnector());

            // 11) Importar asientos del diario con eConnect
            this._diagnostics.Add(new TestImportAsientosXDiario());

            // 12) Importar Facturas de venta con eConnect
            this._diagnostics.Add(new TestImportInvoicesEConnect());

            // 12.1) Importar Facturas de venta con Hoja de cálculo
            this._diagnostics.Add(new TestImportInvoicesExcel());
            
            // 12.2) Importar Libros registros de facturación con Hoja de cálculo
            this._diagnostics.Add(new TestImportInvoicesLedgerExcel());

            #region Consideramos determinados test que no serán mostrados como válidos por ser falsos positivos

            // Comentar si no queremos que se muestren los test OK
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestConfiguracionRegional));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestFraAsiImport));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestAsiImport));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestInvalidCharactersFra));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestPaymentDocument));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestSerieFra));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestSerieFraRectif));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestSerieFraTickets));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestVersionFacturacion));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestVersionAsesor));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestWorkFra));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestWorkTickets));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestWorkElectronicFra));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestImportDocsEConnector));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestImportAsientosXDiario));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestImportInvoicesEConnect));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestImportInvoicesExcel));
            this._diagnosticsToIgnoreIfOK.Add(typeof(TestImportInvoicesLedgerExcel));

            // A check here only stops the run if it is also on the ignore-if-OK list. Removing
            // TestConfiguracionRegional from that list with RemoveToIgnore turns off the abort.
            this._diagnosticsCriticalToAbortProcess.Add(typeof(TestConfiguracionRegional));

            #endregion
        }
        #endregion

        /// <summary>
        /// Permite volver a mostrar en los informes del sistema diagnosticos que se habían ocultado
        /// </summary>
        /// <param name="type"></param>
        public void RemoveToIgnore(Type type)
        {
            if (this._diagnosticsToIgnoreIfOK != null)
            {
                if (this._diagnosticsToIgnoreIfOK.Contains(type))
                {
                    this._diagnosticsToIgnoreIfOK.Remove(type);
                }
            }
        }
        /// <summary>
        /// Permite eliminar de la visualización de los informes del sistema ciertos diagnosticos que no se desee que se muestren
        /// </summary>
        /// <param name="type"></param>
        public void AddToIgnore(Type type)
        {
            if (!this._diagnosticsToIgnoreIfOK.Contains(type))
            {
                this._diagnosticsToIgnoreIfOK.Add(type);
            }
        }

        #region public methods

        /// <summary>
        /// Works the same way as the S200 manager. Failures become Error results, and the run stops
        /// early only when a critical check fails.
        /// </summary>
        public IList<DiagnosticResult> RunDiagnostics()
        {
            //execute method

            //result list instance
            List<DiagnosticResult> diagnosticResults = new List<DiagnosticResult>();
            //for progress indicator
            decimal progressPercentage = new decimal();
            progressPercentage = 0;
            int totalExecutedTests = 0;

            if (this._reportProgressCallBack != null)
            {
                //informamos del inicio de las pruebas
                this._reportProgressCallBack.Invoke(@"Comenzando pruebas", Convert.ToInt32(progressPercentage));
            }

            //execute tests
            foreach (DiagnosticBase diagnostic in this._diagnostics)
            {
                try
                {
                    if (this._reportProgressCallBack != null)
                    {
                        //pase como primer parámetro un string con el nombre
                        this._reportProgressCallBack.Invoke(@"Ejecutando diagnóstico: " + diagnostic.GetDescription(),
                            Convert.ToInt32(progressPercentage));
                    }
                    DiagnosticResult result = diagnostic.RunTest(this._databaseServer, this._databaseUser, this._databasePassword,
                        this._originCompaniesToTest);
                    if (this._diagnosticsToIgnoreIfOK.Contains(diagnostic.GetType()))
                    {
                        if (result.DiagnosticTestResult != TestResult.OK)
                        {
                            diagnosticResults.Add(result);
                            // Because of the break, the results list holds only the checks that
                            // ran before this one and this one itself, so the caller gets a
                            // shorter list.
                            if (this._diagnosticsCriticalToAbortProcess.Contains(diagnostic.GetType()))
                            {
                                //no se puede continuar porque ha fallado un test crítico (Ej versión de instalación errónea)
                                break;
                            }
                        }
                        else
                        {
                            result.DiagnosticTestResult = TestResult.Ignore;
                            diagnosticResults.Add(result);
                        }
                    }
                    else
                    {
                        diagnosticResults.Add(result);
                    }
                }
                catch (Exception ex)
                {
                    //ERROR en el test, normalmente en la ejecución de la consulta SQL!
                    DiagnosticResult newResult = new DiagnosticResult();
                    newResult.DiagnosticName = diagnostic.GetName();
                    newResult.DiagnosticDescription = diagnostic.GetDescription();
                    newResult.DiagnosticTestResult = TestResult.Error;
                    newResult.DiagnosticColor = TestResultColor.Orange;

                    IndividualTestResult individualTestError = new IndividualTestResult();
                    if (!String.IsNullOrWhiteSpace(diagnostic.GetLastTestedCompanyInCaseOfError()))
                        individualTestError._header = "Error al realizar el diagnóstico en la empresa " + diagnostic.GetLastTestedCompanyInCaseOfError();
                    else
                        individualTestError._header = "Error al realizar el diagnóstico";
                    individualTestError._body = "Mensaje devuelto: " + ex.Message;
                    newResult.DiagnosticResultText = new List<IndividualTestResult>()
                    {
                        individualTestError
                    };
                    newResult.DiagnosticHelpURI = DiagnosticBase.BaseHelpUrl + "TestGenericError.html";
                    newResult.DiagnosticSeverityValue = 0;

                    string logMessage = @"Error indeterminado al realizar el diagnostico " + diagnostic.GetID() + @" - " + diagnostic.GetName();
                    if (!String.IsNullOrWhiteSpace(diagnostic.GetLastTestedCompanyInCaseOfError()))
                        logMessage += @" en la empresa " + diagnostic.GetLastTestedCompanyInCaseOfError();
                    LogWriterHelper.LogWriterHelper.WriteDebugLine(logMessage);
                    LogWriterHelper.LogWriterHelper.WriteDebugLine(LogWriterHelper.LogWriterHelper.ProcessException(ex));

                    diagnosticResults.Add(newResult);
                }
                // A check that throws counts as done too, so the progress keeps up with failures.
                totalExecutedTests += 1;
                progressPercentage = ((Convert.ToDecimal(totalExecutedTests) / Convert.ToDecimal(this._diagnostics.Count)) *
                    Convert.ToDecimal(100));
            }
            //Check result
            if (this._reportProgressCallBack != null)
            {
                //mete un delegado para comunicar con la ventana
                this._reportProgressCallBack.Invoke(@"Pruebas finalizadas", 96);
                Thread.Sleep(1000);
            }
            return diagnosticResults;
        }
        #endregion

        #region Delegates
        public delegate void ReportProgressCallBack(String taskStatus, int taskPercentageCompleted);
        #endregion
    }
}
