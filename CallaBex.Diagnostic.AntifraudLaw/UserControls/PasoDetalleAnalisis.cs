/*
 * Fills a grid with one row per diagnostic check that was not ignored, taken from one of two rule
 * singletons, and lets the user open per-check or full HTML reports. Each branch point reads
 * Settings.productoDiagnosticoDestino to pick oNegocioS50 or oNegocioS200, so every handler must
 * query the same object LoadData used. LoadData stores raw values in the cells: a color code, a
 * placeholder text and a hidden result index. dgResult_CellFormatting turns these into images and
 * tooltips at draw time. The click handlers use the hidden index to write an HTML file through
 * DiagnosticsHtmlHelper and show it in a modal Navegador dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CallaBex.S50.WizardBase.UserControls;

using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.Diagnostic.AntifraudLaw.Properties;
using Settings = CallaBex.Diagnostic.AntifraudLaw.BizRules.Settings;

namespace CallaBex.Diagnostic.AntifraudLaw.UserControls
{
    public partial class PasoDetalleAnalisis : WizardBaseUserControl
    {
        #region Atributos de la clase

        /// <summary>
        /// Both rule objects come from their Instance properties when the control is created. Every
        /// handler below reads stored results from them by result index and does not run any checks
        /// itself.
        /// </summary>
        DiagnosticsBizRuleS50 oNegocioS50 = DiagnosticsBizRuleS50.Instance;
        DiagnosticsBizRuleS200 oNegocioS200 = DiagnosticsBizRuleS200.Instance;

       
        
        #endregion

        #region Constructores

        public PasoDetalleAnalisis()
        {
            InitializeComponent();
           
        }

        #endregion

        #region Eventos

        private void PasoDetalleAnalisis_Load(object sender, EventArgs e)
        {
            // The grid is filled on Load, not in the constructor, so the results are read when the
            // step is first loaded rather than when the control is built.
            LoadData();            
            _Titulo = "";
        }

       
        #endregion

        #region Métodos

        public void LoadData()
        {
            // OK is only a starting value; both branches below overwrite it with the global
            // result.
            TestResult oTestResult = TestResult.OK;


            // The global result decides whether the "validado" column is shown. The column appears
            // only when the overall result is Validated.
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                oTestResult = DiagnosticsSavedResultsManager.GetGlobalResult(oNegocioS50.GetResultsForSendingDiagnostics());
            }
            else
            {
                oTestResult = DiagnosticsSavedResultsManager.GetGlobalResult(oNegocioS200.GetResultsForSendingDiagnostics());
            }

            ///si además de OK o error, hay algun error de validación       
            if (oTestResult == TestResult.Validated)
                dgResult.Columns["validado"].Visible = true;
            else
                dgResult.Columns["validado"].Visible = false;

            
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                for (int i = 0; i < oNegocioS50.GetResultsCount(); i++)
                {

                    // Ignored checks get no row. Because of this, a grid row index can differ
                    // from the result index.
                    if (Convert.ToInt32(oNegocioS50.GetDataFromResults(i, DiagnosticsBizRuleS50.ResultsColumn.testResult)) !=
                        Convert.ToInt32(TestResult.Ignore))
                    {

                        int row = dgResult.Rows.Add();
                        DataGridViewRow oDataGridRow;
                        oDataGridRow = dgResult.Rows[row];

                        oDataGridRow.Cells["analisis"].Value = oNegocioS50.GetDataFromResults(i, DiagnosticsBizRuleS50.ResultsColumn.testName).ToString();
                        // The color is stored as a plain int. dgResult_CellFormatting maps it to
                        // an image at draw time, so this image column never shows the stored
                        // number.
                        oDataGridRow.Cells["estado"].Value =
                            Convert.ToInt32(oNegocioS50.GetDataFromResults(i, DiagnosticsBizRuleS50.ResultsColumn.resultColor));
                        // This text is only a placeholder. CellFormatting draws the info icon in
                        // its place, and clicking a cell in this column opens the per-check
                        // report.
                        oDataGridRow.Cells["resultado"].Value = "Análisis";


                        //mostrar si esta validado
                        TestResultColor oTestColor = (TestResultColor)oNegocioS50.GetDataFromResults(i, DiagnosticsBizRuleS50.ResultsColumn.resultColor);

                        // The cell gets "Sí" only when the global result is Validated and this
                        // check is Orange, Yellow or Red. For example, a Red check under a
                        // Validated global result gets "Sí", while a Red check under an OK global
                        // result leaves the cell empty, and so does the hidden column.
                        if (oTestResult == TestResult.Validated)
                        {
                            if ((oTestColor == TestResultColor.Orange)
                                || (oTestColor == TestResultColor.Yellow)
                                || (oTestColor == TestResultColor.Red)
                                )
                                oDataGridRow.Cells["validado"].Value = "Sí";
                        }

                        // The hidden id keeps the result index i, not the grid row, and the
                        // formatting and click handlers read it back to query the rule object.
                        // Example: if result 1 is ignored, result 2 goes into grid row 1 with id
                        // 2.
                        oDataGridRow.Cells["id"].Value = i;
                    }

                }
            }
            else
            {
                // These are the same steps as the branch above, run against oNegocioS200 and its
                // ResultsColumn values.
                for (int i = 0; i < oNegocioS200.GetResultsCount(); i++)
                {

                    if (Convert.ToInt32(oNegocioS200.GetDataFromResults(i, DiagnosticsBizRuleS200.ResultsColumn.testResult)) !=
                        Convert.ToInt32(TestResult.Ignore))
                    {

                        int row = dgResult.Rows.Add();
                        DataGridViewRow oDataGridRow;
                        oDataGridRow = dgResult.Rows[row];


                        oDataGridRow.Cells["analisis"].Value = oNegocioS200.GetDataFromResults(i, DiagnosticsBizRuleS200.ResultsColumn.testName).ToString();
                        oDataGridRow.Cells["estado"].Value =
                            Convert.ToInt32(oNegocioS200.GetDataFromResults(i, DiagnosticsBizRuleS200.ResultsColumn.resultColor));
                        oDataGridRow.Cells["resultado"].Value = "Análisis";

                        //mostrar si esta validado
                        TestResultColor oTestColor = (TestResultColor)oNegocioS200.GetDataFromResults(i, DiagnosticsBizRuleS200.ResultsColumn.resultColor);

                        if (oTestResult == TestResult.Validated)
                        {
                            if ((oTestColor == TestResultColor.Orange)
                                || (oTestColor == TestResultColor.Yellow)
                                || (oTestColor == TestResultColor.Red)
                                )
                                oDataGridRow.Cells["validado"].Value = "Sí";
                        }

                        oDataGridRow.Cells["id"].Value = i;
                    }

                }
            }



        }

        #endregion

        #region Eventos

        ///Se dispara después de dibujar el control pero antes de mostrar el valor
        ///se dispara por cada celda que hay en el control
        private void dgResult_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {

                ///si el estado
            if (dgResult.Columns[e.ColumnIndex].Name == "estado")
            {
                // The stored int selects an image from imgList. For example, Green gives image 0,
                // Yellow gives 1, Orange gives 2 and Red gives 3. Images 1 and 2 carry the same
                // key name in the designer.
                switch (Convert.ToInt32(dgResult.Rows[e.RowIndex].Cells[e.ColumnIndex].Value))
                {
                    case (int)(TestResultColor.Green):
                        e.Value = imgList.Images[0];
                        break;

                    case (int)(TestResultColor.Yellow):
                        e.Value = imgList.Images[1];
                        break;

                    case (int)(TestResultColor.Orange):
                        e.Value = imgList.Images[2];
                        break;

                    case (int)(TestResultColor.Red):
                        e.Value = imgList.Images[3];
                        break;


                        ///para el S200
                    case (int)(TestResultColor.Blue):
                        // Blue uses image 5. No case selects image 4.
                        e.Value = imgList.Images[5];
                        break;

                    default:
                        // Any value that matches none of the listed colors shows the same image as
                        // Red.
                        e.Value = imgList.Images[3];
                        break;
                }

            }
            else if(dgResult.Columns[e.ColumnIndex].Name == "analisis")
            {
                DataGridViewCell cell = dgResult.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // The hidden id turns the grid row back into the result index, so the tooltip
                // describes the right check even after ignored results were skipped.
                int j = Convert.ToInt32(dgResult.Rows[e.RowIndex].Cells["id"].Value);

                // The tooltip text is reassigned each time this cell is formatted, from the
                // description stored for that result.
                if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
                    cell.ToolTipText = oNegocioS50.GetDataFromResults(j, DiagnosticsBizRuleS50.ResultsColumn.testDescription).ToString();
                else
                    cell.ToolTipText = oNegocioS200.GetDataFromResults(j, DiagnosticsBizRuleS200.ResultsColumn.testDescription).ToString();
                
            }
            else if (dgResult.Columns[e.ColumnIndex].Name == "resultado")
            {
                // Only the displayed value is replaced. The cell still holds the placeholder text.
                e.Value = Resources.icono_info_detallada;
            }
        }

        private void dgResult_SelectionChanged(object sender, EventArgs e)
        {
            // Clearing on every selection change means no row stays highlighted, even with
            // FullRowSelect.
            dgResult.ClearSelection();
        }

        private void dgResult_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the column header give RowIndex -1. Returning here avoids reading Rows[-1]
            // in the next line.
            if (e.RowIndex < 0) { return;  }

            int j = Convert.ToInt32(dgResult.Rows[e.RowIndex].Cells["id"].Value);

            if (dgResult.Columns[e.ColumnIndex].Name == "resultado")
            {
                
                if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
                {                        
                    var oHtml = new DiagnosticsHtmlHelper();
                    // This writes an HTML file for this one check from its resultText value. The
                    // "as" cast passes null if that value is not an IList<IndividualTestResult>.
                    oHtml.SaveHtmlDiagnosticResult(oNegocioS50.GetDataFromResults(j, DiagnosticsBizRuleS50.ResultsColumn.testName).ToString(),
                                    oNegocioS50.GetDataFromResults(j, DiagnosticsBizRuleS50.ResultsColumn.resultText) as IList<IndividualTestResult>);
                    var dialogResultado = new Navegador { Text = "Asistente de diagnóstico Ley Antifraude - " + oNegocioS50.GetDataFromResults(j, DiagnosticsBizRuleS50.ResultsColumn.testName).ToString() };
                    // The dialog's browser opens the file path that SaveHtmlDiagnosticResult
                    // recorded in _HtmlFile, so the save must come first.
                    dialogResultado.wb.Navigate(oHtml._HtmlFile);
                    dialogResultado.ShowDialog();
                    // A form shown with ShowDialog is not disposed when it closes, so it is
                    // disposed here after the modal call returns.
                    dialogResultado.Dispose();

                }
                else
                {
                    var oHtml = new DiagnosticsHtmlHelper();
                    oHtml.SaveHtmlDiagnosticResult(oNegocioS200.GetDataFromResults(j, DiagnosticsBizRuleS200.ResultsColumn.testName).ToString(),
                                    oNegocioS200.GetDataFromResults(j, DiagnosticsBizRuleS200.ResultsColumn.resultText) as IList<IndividualTestResult>);

                    var dialogResultado = new Navegador { Text = "Asistente de diagnóstico Ley Antifraude - " + oNegocioS200.GetDataFromResults(j, DiagnosticsBizRuleS200.ResultsColumn.testName).ToString() };
                    dialogResultado.wb.Navigate(oHtml._HtmlFile);
                    dialogResultado.ShowDialog();
                    dialogResultado.Dispose();

                }

               
                

            }            
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var oHtml = new DiagnosticsHtmlHelper();
            
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                // The full report gets a title with the date and time of the current diagnostics,
                // the global result recomputed from the same results, the selected companies, and
                // the full result list.
                oHtml.SaveHtmlDiagnosticResultFullReport
                   ("Resultados del Asistente de Diagnóstico Ley Antifraude &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" +
                       DiagnosticsSavedResultsManager.DateFromCurrentDiagnostics.ToShortDateString() + " " +
                       DiagnosticsSavedResultsManager.DateFromCurrentDiagnostics.ToShortTimeString(),
                        DiagnosticsSavedResultsManager.GetGlobalResult(oNegocioS50.GetResultsForSendingDiagnostics()),
                        oNegocioS50.GetSelectedCompanies(), oNegocioS50.GetResultsForSendingDiagnostics());
            }
            else
            {
                oHtml.SaveHtmlDiagnosticResultFullReport
                   ("Resultados del Asistente de Diagnóstico Ley Antifraude &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" +
                       DiagnosticsSavedResultsManager.DateFromCurrentDiagnostics.ToShortDateString() + " " +
                       DiagnosticsSavedResultsManager.DateFromCurrentDiagnostics.ToShortTimeString(),
                        DiagnosticsSavedResultsManager.GetGlobalResult(oNegocioS200.GetResultsForSendingDiagnostics()),
                        oNegocioS200.GetSelectedCompanies(), oNegocioS200.GetResultsForSendingDiagnostics());

            }


            var dialogResultado = new Navegador();
            dialogResultado.Text = "Asistente de diagnóstico Ley Antifraude - Resultado del análisis";
            dialogResultado.wb.Navigate(oHtml._HtmlFile);

            // Only the height grows, by half, and the width is kept. For example, a client height
            // of 400 becomes 600. Convert.ToInt32 rounds half-values to even, so 401 gives 601.5,
            // which becomes 602.
            dialogResultado.ClientSize = new Size(dialogResultado.ClientSize.Width, Convert.ToInt32(dialogResultado.ClientSize.Height * 1.5)) ;

            dialogResultado.ShowDialog();
            dialogResultado.Dispose();
        }

        private void dgResult_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report -1 for RowIndex or ColumnIndex. Returning early avoids indexing
            // Columns with a negative value.
            if (e.ColumnIndex < 0 || e.RowIndex < 0) { return;  }

            if (dgResult.Columns[e.ColumnIndex].Name == "resultado")
            {
                dgResult.Cursor = Cursors.Hand;
            }
        }
        private void dgResult_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // The cursor resets on leaving any cell, so the hand shows only while the pointer is
            // over a resultado cell.
            dgResult.Cursor = Cursors.Default;
        }
        #endregion

    }
}
