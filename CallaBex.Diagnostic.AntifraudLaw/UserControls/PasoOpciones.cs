/*
 * Lets the user pick the installation to diagnose and the companies to include, then start a new
 * diagnostic or reopen a saved one. For the S50 target a terminal folder is chosen and checked by
 * cboTerminalProcessLeave; for the other targets a server and a database are checked by
 * ValidateParamsS200. Both paths put a DataTable into bindingSource1, which feeds gridEmpresa, and
 * FillGridEmpresa then renames and styles the columns by position. The state is held in the shared
 * oNegocioS50 and oNegocioS200 objects and in the static DiagnosticsSavedResultsManager, which
 * records the chosen mode and saved file. Before each new list is assigned, the source is set to
 * null and the grid's rows and columns are cleared, so no columns remain from the previous table.
 */
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.S50.WizardBase;
using CallaBex.S50.WizardBase.UserControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace CallaBex.Diagnostic.AntifraudLaw.UserControls
{
    public partial class PasoOpciones : WizardBaseUserControl
    {
        #region declaracions
        /// <summary>
        /// The shared instances from Instance hold the paths, connection data and error text that
        /// every handler here reads and writes, so a value set in one handler is seen by all the
        /// others.
        /// </summary>
        DiagnosticsBizRuleS50 oNegocioS50 = DiagnosticsBizRuleS50.Instance;
        DiagnosticsBizRuleS200 oNegocioS200 = DiagnosticsBizRuleS200.Instance;
        /// <summary>
        /// Every company list reaches gridEmpresa through this source. DataBinding connects the
        /// two, and each reload replaces DataSource with a new DataTable.
        /// </summary>
        BindingSource bindingSource1 = new BindingSource();
        #endregion

        #region Methods
        public PasoOpciones()
        {
            // The designer columns made here are cleared and replaced by generated columns the
            // first time a table is bound.
            InitializeComponent();
        }

        #region Methods-aux
        /// <summary>
        /// Genera la grid de las empresas del Sage.
        /// </summary>
        /// <returns>Devuelve si se genero corretamente.</returns>
        bool FillGridEmpresa()
        {
            // bOK is set once and never changed, so every caller gets true back. A failed load
            // shows up only as a warning box, or as text left in oNegocioS200.MsgError.
            bool bOK = true;
            // Reloading the grid enables the select-all box, which the designer creates disabled.
            chSelectAll.Enabled = true;
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                // DataSource goes to null and the grid's rows and columns are cleared first, so
                // that assigning the new table generates one fresh column per table column. The
                // indexes below depend on those columns.
                bindingSource1.DataSource = null;
                gridEmpresa.Rows.Clear();
                gridEmpresa.Columns.Clear();
                bindingSource1.DataSource = oNegocioS50.GetEmpresasS50(true, true, true, true);

                // A count above zero is the only test that the table loaded. The code then reaches
                // index 8, so the table must have at least nine columns, in the order sel, code,
                // name, NIF, group, group name, two hidden columns, validated.
                if (gridEmpresa.Columns.Count > 0)
                {
                    gridEmpresa.Columns[0].HeaderText = "";
                    // These names ("sel", "validada" and the rest) are what the other handlers use
                    // to find cells, as in Cells["validada"] and Columns.Contains("validada").
                    // Renaming a column here breaks those lookups.
                    gridEmpresa.Columns[0].Name = "sel";
                    gridEmpresa.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
                    gridEmpresa.Columns[0].Width = 30;
                    gridEmpresa.Columns[1].HeaderText = "Código";
                    gridEmpresa.Columns[1].Name = "codigo";
                    gridEmpresa.Columns[1].SortMode = DataGridViewColumnSortMode.Automatic;
                    gridEmpresa.Columns[1].Width = 60;
                    gridEmpresa.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    gridEmpresa.Columns[2].HeaderText = "Nombre Empresa";
                    gridEmpresa.Columns[2].Name = "nombre";
                    gridEmpresa.Columns[2].SortMode = DataGridViewColumnSortMode.Automatic;
                    gridEmpresa.Columns[3].HeaderText = "NIF";
                    gridEmpresa.Columns[3].Name = "NIF";
                    gridEmpresa.Columns[3].SortMode = DataGridViewColumnSortMode.Automatic;
                    gridEmpresa.Columns[3].Width = 75;
                    gridEmpresa.Columns[4].HeaderText = "Grupo";
                    gridEmpresa.Columns[4].Name = "grupo";
                    gridEmpresa.Columns[4].SortMode = DataGridViewColumnSortMode.Automatic;
                    gridEmpresa.Columns[4].Width = 60;
                    gridEmpresa.Columns[5].HeaderText = "Nombre grupo";
                    gridEmpresa.Columns[5].Name = "NombreGrupo";
                    gridEmpresa.Columns[5].SortMode = DataGridViewColumnSortMode.Automatic;
                    gridEmpresa.Columns[5].Width = 150;
                    // Columns 6 and 7 stay in the table and the grid but are hidden from the user.
                    gridEmpresa.Columns[6].Visible = false;
                    gridEmpresa.Columns[7].Visible = false;
                    gridEmpresa.Columns[8].HeaderText = "Validada";
                    gridEmpresa.Columns[8].Name = "validada";
                    gridEmpresa.Columns[8].SortMode = DataGridViewColumnSortMode.Automatic;
                    gridEmpresa.Columns[8].Width = 60;
                }
                else
                {
                    MessageBox.Show("No se pudieron obtener las empresas de la instalación indicada.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // With a saved diagnostic open, the table that CargarEmpresasDiagnosticoPrevio
                // bound is kept, and the code below only restyles it.
                if (!oNegocioS200.IsOldDiagnostic)
                {
                    bindingSource1.DataSource = null;
                    gridEmpresa.Rows.Clear();
                    gridEmpresa.Columns.Clear();
                    bindingSource1.DataSource = oNegocioS200.GetEmpresas(true);
                }

                // When MsgError is set, both the styling and the warning are skipped. The error
                // stays in MsgError for radioButtons_Click or the other callers to show.
                if (string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
                {
                    if (gridEmpresa.Columns.Count > 0)
                    {
                        // The layout for the other targets has seven columns: sel, code, name,
                        // NIF, territory, a hidden column 5 and validated at index 6.
                        gridEmpresa.Columns[0].HeaderText = "";
                        gridEmpresa.Columns[0].Name = "sel";
                        gridEmpresa.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
                        gridEmpresa.Columns[0].Width = 30;
                        gridEmpresa.Columns[1].HeaderText = "Código";
                        gridEmpresa.Columns[1].Name = "codigo";
                        gridEmpresa.Columns[1].SortMode = DataGridViewColumnSortMode.Automatic;
                        gridEmpresa.Columns[1].Width = 75;
                        gridEmpresa.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        gridEmpresa.Columns[2].HeaderText = "Nombre Empresa";
                        gridEmpresa.Columns[2].Name = "nombre";
                        gridEmpresa.Columns[2].SortMode = DataGridViewColumnSortMode.Automatic;
                        gridEmpresa.Columns[3].HeaderText = "NIF";
                        gridEmpresa.Columns[3].Name = "NIF";
                        gridEmpresa.Columns[3].SortMode = DataGridViewColumnSortMode.Automatic;
                        gridEmpresa.Columns[4].HeaderText = "Territorio";
                        gridEmpresa.Columns[4].Name = "territorio";
                        gridEmpresa.Columns[4].SortMode = DataGridViewColumnSortMode.Automatic;
                        gridEmpresa.Columns[4].Width = 75;
                        gridEmpresa.Columns[5].Visible = false;
                        gridEmpresa.Columns[6].HeaderText = "Validada";
                        gridEmpresa.Columns[6].Name = "validada";
                        gridEmpresa.Columns[6].SortMode = DataGridViewColumnSortMode.Automatic;
                        gridEmpresa.Columns[6].Width = 60;
                    }
                    else
                    {
                        MessageBox.Show("No se pudieron obtener las empresas de la instalación indicada.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            // This brings the header box in line with the loaded rows without running its handler.
            CheckAllCompaniesSelectedCheckbox();
            return bOK;
        }

        #endregion

        #region Methods-events

        /// <summary>
        /// Click en el boton que asigna la carpeta de la empresa a analizar y en caso de no 
        /// escoger ninguna devuelve el foco al combo de terminales.
        /// </summary>
        /// <param name="sender">Origen.</param>
        /// <param name="e">Parámetros.</param>
        void btnExplorar_Click(object sender, EventArgs e)
        {
            // The dialog opens at the terminal path currently stored, or at the dialog's default
            // if that path is empty.
            folderBrowserDialog1.SelectedPath = oNegocioS50.PathSage50Terminal;
            // Cancelling leaves the stored path as it was and sends focus back to the terminal
            // combo.
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
            {
                cboTerminal.Focus();
                return;
            }
            string sPath = folderBrowserDialog1.SelectedPath;
            // A valid folder is stored and shown, and the grid reloads. The check for saved
            // diagnostics runs later, when focus leaves the combo: its Validating handler calls
            // cboTerminalProcessLeave, which sees that the Tag differs from the new text.
            if (oNegocioS50.ValidatePathSage50Terminal(sPath))
            {
                oNegocioS50.PathSage50Terminal = sPath;
                cboTerminal.Text = oNegocioS50.PathSage50Terminal;
                txtServidor.Text = oNegocioS50.GetPathServidorS50();
                // An empty server path hides the version label. Otherwise the label reads "Versión
                // " followed by the version text.
                if (string.IsNullOrWhiteSpace(txtServidor.Text))
                {
                    lblVersion.Visible = false;
                }
                else
                {
                    lblVersion.Text = "Versión " + oNegocioS50.GetVersionS50();
                    lblVersion.Visible = true;
                }
                FillGridEmpresa();
            }
            else
            {
                MessageBox.Show(this, "No se ha podido encontrar un Terminal de Sage 50 en la ruta especificada.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The chained assignment clears both the stored path and the combo text. Leaving
                // the combo then fails in cboTerminal_Validating, unless focus is going to the
                // browse, cancel or back button.
                cboTerminal.Text = oNegocioS50.PathSage50Terminal = "";
            }
            cboTerminal.Focus();
        }

        /// <summary>
        /// Check de todas las empresas.
        /// </summary>
        /// <param name="sender">Origen.</param>
        /// <param name="e">Parámetros.</param>
        void chSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Before ticking every row, check that all rows share one "validada" value. Validated
            // and non-validated companies may not be in one diagnostic, so a mixed grid refuses
            // "select all" and the box goes back to the state of the rows.
            if (gridEmpresa.Columns.Contains("validada"))
            {
                // sValidada keeps the first row's value, and an empty string means no value has
                // been read yet. For rows "Sí", "Sí", "No", the third row differs, so bInvalidRows
                // becomes true and the loop stops.
                string sValidada = "";
                bool bInvalidRows = false;
                for (int i = 0; i < gridEmpresa.Rows.Count; i++)
                {
                    if (string.IsNullOrEmpty(sValidada))
                    {
                        sValidada = gridEmpresa.Rows[i].Cells["validada"].Value.ToString();
                    }
                    else if (sValidada != gridEmpresa.Rows[i].Cells["validada"].Value.ToString())
                    {
                        bInvalidRows = true;
                        break;
                    }
                }
                if (bInvalidRows)
                {
                    MessageBox.Show(this, "No se pueden seleccionar todas las empresas. No se puede diagnosticar empresas Validadas y No validadas en un mismo diagnóstico.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The box goes back to what the rows show. CheckAllCompaniesSelectedCheckbox
                    // detaches this handler while it does so, so the handler does not run again.
                    CheckAllCompaniesSelectedCheckbox();
                    return;
                }
            }
            // For the S50 target, the flag is written into the "sel" column of the DataTable rows
            // that GetEmpresasS50 returns, not into grid cells. The null check skips the loop when
            // no table comes back.
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                if (oNegocioS50.GetEmpresasS50(false, false, true, true) != null)
                {
                    for (int i = 0; i < oNegocioS50.GetEmpresasS50(false, false, true, true).Rows.Count; i++)
                    {
                        oNegocioS50.GetEmpresasS50(false, false, true, true).Rows[i]["sel"] = chSelectAll.Checked;
                    }
                }
            }
            else
            {
                // For the other targets, the cells of the checkbox column are set directly.
                for (int i = 0; i < gridEmpresa.Rows.Count; i++)
                {
                    gridEmpresa.Rows[i].Cells[0].Value = chSelectAll.Checked;
                }
            }
        }

        private void CheckAllCompaniesSelectedCheckbox()
        {
            // This ends true only when every row is ticked. An empty grid also
            // leaves it true, because the loop never runs.
            bool allCompaniesSelected = true;
            // Convert.ToBoolean turns a null cell value into false, so a cell that was never set
            // counts as unselected. For example, rows [true, null] leave the box unchecked.
            foreach (DataGridViewRow row in gridEmpresa.Rows)
            {
                if (!Convert.ToBoolean(row.Cells[0].Value))
                {
                    allCompaniesSelected = false;
                    break;
                }
            }
            // The handler is detached while Checked is set; otherwise chSelectAll_CheckedChanged
            // would run and write the computed value back into every row. It is attached again
            // right after.
            this.chSelectAll.CheckedChanged -= new System.EventHandler(this.chSelectAll_CheckedChanged);
            chSelectAll.Checked = allCompaniesSelected;
            this.chSelectAll.CheckedChanged += new System.EventHandler(this.chSelectAll_CheckedChanged);
        }

        /// <summary>
        /// Evento load del UC.
        /// </summary>
        /// <param name="sender">Origen.</param>
        /// <param name="e">Parámetros.</param>
        void PasoOpciones_Load(object sender, EventArgs e)
        {
            // The grid must be connected to bindingSource1 before any of the fills below assign a
            // table.
            DataBinding();

            // The saved diagnostic choice stays hidden until a saved diagnostic is found for the
            // chosen path or server.
            panel1.Visible = false;
            _Titulo = "";

            lblEmpresas.ForeColor = lblRutas.ForeColor = System.Drawing.Color.FromArgb(1, 127, 100);
            // This runs before any data is loaded. For the non-S50 targets it checks radioButton2,
            // and ValidateParamsS200 copies that into IsOldDiagnostic, so the saved mode is tried
            // first.
            SwitchStateLoadObjects();
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                // Recupera el path S50 para el diagnóstico
                if (Settings.parametrosDiagnosticador.ContainsKey("pathS50"))
                {
                    string sPathSage50 = Settings.parametrosDiagnosticador["pathS50"];
                    // Quitarle el último backslash
                    if (sPathSage50.EndsWith(@"\"))
                    {
                        // A path such as "X:\dir\" becomes "X:\dir".
                        sPathSage50 = sPathSage50.Substring(0, sPathSage50.Length - 1);
                    }
                    oNegocioS50.PathSage50Terminal = sPathSage50;
                    if (!string.IsNullOrWhiteSpace(oNegocioS50.PathSage50Terminal))
                    {
                        // A terminal given as a parameter is the only choice: it is added as the
                        // sole item, and the combo and the browse button are disabled.
                        cboTerminal.Items.Add(oNegocioS50.PathSage50Terminal);
                        cboTerminal.Enabled = false;
                        btnExplorar.Enabled = false;
                    }
                }
                else
                {
                    // Without the parameter, the combo lists the terminals from CargarTerminales,
                    // and PathSage50Terminal keeps whatever value it held before.
                    List<string> arTerminales = oNegocioS50.CargarTerminales();
                    foreach (string sTerminal in arTerminales)
                    {
                        cboTerminal.Items.Add(sTerminal);
                    }
                }

                cboTerminal.Text = oNegocioS50.PathSage50Terminal;
                txtServidor.Text = oNegocioS50.GetPathServidorS50();
                if (string.IsNullOrWhiteSpace(txtServidor.Text))
                {
                    lblVersion.Visible = false;
                }
                else
                {
                    lblVersion.Text = "Versión " + oNegocioS50.GetVersionS50();
                    lblVersion.Visible = true;
                }

                // Only a valid path is processed at load. The Tag is still null at this point, so
                // cboTerminalProcessLeave always runs in full: it fills the grid and looks for
                // saved diagnostics.
                if (oNegocioS50.ValidatePathSage50Terminal(cboTerminal.Text))
                {
                    cboTerminalProcessLeave();
                }

                if (Settings.parametrosDiagnosticador.ContainsKey("terminal"))
                {
                    // When a "terminal" parameter is present, DropDownList stops free typing and
                    // the browse button is disabled, so only listed terminals can be picked.
                    cboTerminal.DropDownStyle = ComboBoxStyle.DropDownList;
                    btnExplorar.Enabled = false;
                }
            }
            else
            {
                // Si el parámetro isSmeos viene con valor 1 es un diagnóstico de SMEOS
                oNegocioS200.isSmeos = false;
                // isSmeos is reset to false and becomes true only when the parameter is exactly
                // "1". Any other value leaves the server and database fields editable.
                if (Settings.parametrosDiagnosticador.ContainsKey("isSmeos"))
                {
                    if (Settings.parametrosDiagnosticador["isSmeos"] == "1")
                    {
                        oNegocioS200.isSmeos = true;
                        txtServidor.Enabled = false;
                        cmbBdSql.Enabled = false;
                    }
                }

                // Reads the connection data, connects, and chooses between new and saved mode.
                ValidateParamsS200();
            }
        }

        private void DataBinding()
        {
            gridEmpresa.DataSource = bindingSource1;
            // Mono's grid builds its columns only when it is bound, not when the binding source
            // changes its list, so the grid is bound to each list the source is given.
            bindingSource1.DataSourceChanged += (sender, e) => gridEmpresa.DataSource = bindingSource1.DataSource;
        }

        /// <summary>
        /// Seleccionar una empresa
        /// </summary>
        /// <param name="sender">Origen.</param>
        /// <param name="e">Parámetros.</param>
        void dgvEmpresas_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks in the checkbox column count. A RowIndex of -1 is the header.
            if (e.ColumnIndex == 0 && e.RowIndex != -1)
            {
                const string sSi = "Sí";
                // The mixing check runs only when a row is being ticked. Unticking is always
                // allowed.
                if (!Convert.ToBoolean(gridEmpresa.Rows[e.RowIndex].Cells[0].Value) && gridEmpresa.Columns.Contains("validada"))
                {
                    string sValidada = "";
                    // Finds the validated value of the first ticked row and stops there. If row 2
                    // is ticked with "No", sValidada becomes "No".
                    for (int i = 0; i < gridEmpresa.Rows.Count; i++)
                    {
                        if (Convert.ToBoolean(gridEmpresa.Rows[i].Cells[0].Value) && string.IsNullOrEmpty(sValidada))
                        {
                            sValidada = gridEmpresa.Rows[i].Cells["validada"].Value.ToString();
                            break;
                        }
                    }
                    // With no rows ticked, sValidada stays empty and any row may be ticked. A row
                    // whose value differs from the ticked ones is refused.
                    if (!string.IsNullOrEmpty(sValidada) && sValidada != gridEmpresa.Rows[e.RowIndex].Cells["validada"].Value.ToString())
                    {
                        // A value equal to "Sí" is shown as "Validada". Any other value is shown
                        // as "No validada".
                        MessageBox.Show(this, "No puede seleccionar la empresa porque está " + (gridEmpresa.Rows[e.RowIndex].Cells["validada"].Value.ToString() == sSi ? "Validada" : "No validada") + ". No se puede diagnosticar empresas Validadas y No validadas en un mismo diagnóstico.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                // The grid's EditMode is EditProgrammatically, so clicking does not toggle the
                // checkbox. The code flips the value itself and commits it.
                gridEmpresa.Rows[e.RowIndex].Cells[0].Value = !Convert.ToBoolean(gridEmpresa.Rows[e.RowIndex].Cells[0].Value);
                gridEmpresa.CommitEdit(DataGridViewDataErrorContexts.Commit);
                // After each toggle, the header box is updated to whether all rows are now ticked.
                CheckAllCompaniesSelectedCheckbox();
            }
        }

        /// <summary>
        /// Handles both radio buttons, and is also called directly with null event args from
        /// cboTerminalProcessLeave, ValidateParamsS200 and CargarEmpresasDiagnosticoPrevio.
        /// Checking the sender first makes such a call select that option.
        /// </summary>
        void radioButtons_Click(object sender, EventArgs e)
        {
            ((RadioButton)sender).Checked = true;

            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                if (radioButton2.Checked)
                {
                    // For the S50 target, the saved view shows only the companies stored in the
                    // chosen diagnostic, while new mode reloads every company.
                    CargarEmpresasDiagnosticoPrevio();
                }
                else
                {
                    FillGridEmpresa();
                }
            }
            else
            {
                if (radioButton2.Checked)
                {
                    lblEmpresas.Text = "Empresas diagnosticadas";
                    // A saved diagnostic is loaded only while there is no pending error. Once it
                    // is open, server and database are locked to the saved values; a load that
                    // fell back to new mode leaves them as new mode set them.
                    if (string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
                    {
                        CargarEmpresasDiagnosticoPrevio();
                        if (radioButton2.Checked)
                        {
                            oNegocioS200.IsOldDiagnostic = true;
                            cmbBdSql.Enabled = false;
                            txtServidor.Enabled = false;
                        }
                    }
                }
                else
                {
                    lblEmpresas.Text = "Empresas a diagnosticar";
                    oNegocioS200.IsOldDiagnostic = false;
                    cmbBdSql.Enabled = true;
                    txtServidor.Enabled = true;
                    // In new mode, focus goes to the first empty field, server and then database.
                    // The grid reloads only when both have values.
                    if (string.IsNullOrWhiteSpace(txtServidor.Text))
                    {
                        txtServidor.Focus();
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(cmbBdSql.Text))
                        {
                            cmbBdSql.Focus();
                        }
                        else
                        {
                            FillGridEmpresa();
                        }
                    }
                }
                // The text "CargarEmpresasDiagnosticoPrevio" is a marker that the saved-load
                // method sets when reading companies fails. It is never shown to the user; any
                // other error text is.
                if (!string.IsNullOrWhiteSpace(oNegocioS200.MsgError) && oNegocioS200.MsgError != "CargarEmpresasDiagnosticoPrevio")
                {
                    MessageBox.Show(this, oNegocioS200.MsgError, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Si el parámetro isSmeos viene con valor 1 es un diagnóstico de SMEOS
                if (Settings.parametrosDiagnosticador.ContainsKey("isSmeos"))
                {
                    // The SMEOS lock is applied again because the new-mode branch above enables
                    // the server and database fields.
                    if (Settings.parametrosDiagnosticador["isSmeos"] == "1")
                    {
                        oNegocioS200.isSmeos = true;
                        txtServidor.Enabled = false;
                        cmbBdSql.Enabled = false;
                    }
                }
            }
            // In the saved view the list is read-only: the checkbox column, the select-all box and
            // the validated column are shown only for a new diagnostic. With no rows, their
            // visibility is left unchanged.
            if (gridEmpresa.Rows.Count > 0)
            {
                chSelectAll.Visible = radioButton1.Checked;
                gridEmpresa.Columns[0].Visible = radioButton1.Checked;
                if (gridEmpresa.Columns.Contains("validada"))
                {
                    gridEmpresa.Columns["validada"].Visible = radioButton1.Checked;
                }
            }
            cboPreviousResults.Enabled = radioButton2.Checked;
            // The chosen mode is recorded in the static state of DiagnosticsSavedResultsManager.
            DiagnosticsSavedResultsManager.LoadPreviousResults = radioButton2.Checked;
            // The panels and buttons are repainted at once, since the grid and the labels may have
            // changed several times during this call.
            panel2.Refresh();
            lblEmpresas.Refresh();
            radioButton1.Refresh();
            radioButton2.Refresh();
        }

        /// <summary>
        /// Sale del combo sin introducir ningún resultado.
        /// </summary>
        /// <param name="sender">Origen.</param>
        /// <param name="e">Parámetros.</param>
        private void cboTerminal_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty path blocks leaving the combo unless focus is moving to the browse, cancel
            // or back button. e.Cancel keeps focus in the combo.
            if (string.IsNullOrEmpty(cboTerminal.Text))
            {
                if (!(btnExplorar.Focused || _BotonCancelarFocused || _BotonAnteriorFocused))
                {
                    MessageBox.Show(this, "Imposible avanzar al siguiente paso." + Environment.NewLine + Environment.NewLine + "Debe seleccionar una ruta de terminal para realizar diagnóstico.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    e.Cancel = true;
                }
            }
            else
            {
                // A path that cannot be used also keeps focus in the combo.
                if (!cboTerminalProcessLeave())
                {
                    e.Cancel = true;
                }
            }
        }

        private void cmbBdSql_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The checks run only in new mode and only when cancel is not the target. An empty
            // server moves focus there without cancelling.
            if (!_BotonCancelarFocused && radioButton1.Checked)
            {
                if (string.IsNullOrWhiteSpace(txtServidor.Text))
                {
                    txtServidor.Focus();
                    return;
                }

                // A blank database shows the message and cancels. The block after this one does
                // not run, because the text is blank.
                if (string.IsNullOrWhiteSpace(cmbBdSql.Text))
                {
                    MessageBox.Show(this, "La base de datos no puede estar en blanco.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    e.Cancel = true;
                }

                // A named database clears the grid and sets BDSql before ValidateParamsS200
                // reloads. Any error left in MsgError hides the saved panel and keeps focus in the
                // combo.
                if (!string.IsNullOrWhiteSpace(cmbBdSql.Text))
                {
                    bindingSource1.DataSource = null;
                    gridEmpresa.Rows.Clear();
                    gridEmpresa.Columns.Clear();
                    oNegocioS200.BDSql = cmbBdSql.Text;
                    ValidateParamsS200();

                    if (!string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
                    {
                        panel1.Visible = false;
                        e.Cancel = true;
                    }
                }
            }
        }

        private void txtServidor_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The server field is checked only for the non-S50 targets, only in new mode, and not
            // while cancel is the target.
            if (Settings.productoDiagnosticoDestino != Settings.DiagnosticTargetProduct.Sage50 && !_BotonCancelarFocused && radioButton1.Checked)
            {
                if (string.IsNullOrWhiteSpace(txtServidor.Text))
                {
                    MessageBox.Show(this, "El nombre del servidor no puede estar en blanco.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    e.Cancel = true;
                }
                else
                {
                    // A new server resets the database choice and empties the grid before
                    // connecting. IsOldDiagnostic follows the radio buttons.
                    cmbBdSql.Enabled = true;
                    oNegocioS200.sqldatasource = txtServidor.Text;
                    oNegocioS200.BDSql = "";
                    cmbBdSql.Text = "";
                    chSelectAll.Enabled = true;
                    bindingSource1.DataSource = null;
                    gridEmpresa.Rows.Clear();
                    gridEmpresa.Columns.Clear();
                    oNegocioS200.IsOldDiagnostic = radioButton2.Checked;
                    oNegocioS200.GetDataConnection();

                    // When the connection fails, the message is shown, the server is cleared, the
                    // database combo is disabled and focus stays in this field.
                    if (!oNegocioS200.IsConnect)
                    {
                        MessageBox.Show(this, oNegocioS200.MsgError, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        oNegocioS200.sqldatasource = "";
                        panel1.Visible = false;
                        cmbBdSql.Enabled = false;
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        // The box is set to the server name that oNegocioS200 holds after
                        // connecting, and the database is reset.
                        txtServidor.Text = oNegocioS200.sqldatasource;
                        cmbBdSql.Text = "";
                        oNegocioS200.BDSql = "";
                        panel1.Visible = false;
                        // cmbBdSql.Text was just cleared, so the first test always passes here.
                        // The message appears only when the user was heading for the next button.
                        if (string.IsNullOrWhiteSpace(cmbBdSql.Text) && _BotonSiguienteFocused)
                        {
                            MessageBox.Show(this, "La base de datos no puede estar en blanco.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            cmbBdSql.Focus();
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods-aux
        private bool cboTerminalProcessLeave()
        {
            // The Tag holds the last trimmed path that was processed. For example, Tag "X:\T" with
            // text "X:\T " trims to the same path, so the method returns true without loading
            // again. A different text is stored in the Tag and processed.
            if (cboTerminal.Tag == null || (cboTerminal.Tag != null && cboTerminal.Tag.ToString() != cboTerminal.Text.Trim()))
            {
                cboTerminal.Tag = cboTerminal.Text.Trim();
            }
            else
            {
                if (cboTerminal.Tag.ToString() == cboTerminal.Text.Trim())
                {
                    return true;
                }
            }
            // The trimmed text becomes the stored path. An empty path is refused with false.
            oNegocioS50.PathSage50Terminal = cboTerminal.Text.Trim();
            if (string.IsNullOrEmpty(oNegocioS50.PathSage50Terminal))
            {
                MessageBox.Show(this, "La ruta introducida no corresponde a un terminal de Sage 50.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // For a valid terminal, the server path and version are shown and the company grid is
            // filled.
            if (oNegocioS50.ValidatePathSage50Terminal(cboTerminal.Text.Trim()))
            {
                txtServidor.Text = oNegocioS50.GetPathServidorS50();
                if (string.IsNullOrWhiteSpace(txtServidor.Text))
                {
                    lblVersion.Visible = false;
                }
                else
                {
                    lblVersion.Text = "Versión " + oNegocioS50.GetVersionS50();
                    lblVersion.Visible = true;
                }
                FillGridEmpresa();
            }
            else
            {
                // An invalid path is cleared, and so is the Tag, so leaving again with the same
                // text is checked and refused again.
                oNegocioS50.PathSage50Terminal = "";
                cboTerminal.Tag = null;
                MessageBox.Show(this, "La ruta introducida no corresponde a un terminal de Sage 50.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // Saved diagnostics are looked up for the terminal path. If there are none, the panel
            // is hidden and new mode is forced.
            IList<string> availableDiagnostics = DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable(oNegocioS50.PathSage50Terminal);
            if (availableDiagnostics == null || availableDiagnostics.Count == 0)
            {
                panel1.Visible = false;
                radioButtons_Click(radioButton1, null);
            }
            else
            {
                // Saved results exist, so the list is refilled. After Items.Clear the index is -1,
                // so setting it to 0 fires cboPreviousResults_SelectedIndexChanged, which loads
                // the first result; saved mode is then selected.
                panel1.Visible = true;
                cboPreviousResults.Items.Clear();
                foreach (string sResult in availableDiagnostics)
                {
                    cboPreviousResults.Items.Add(sResult);
                }
                cboPreviousResults.SelectedIndex = 0;
                radioButton2.Checked = true;
                radioButtons_Click(radioButton2, null);
                cboPreviousResults.Refresh();
                Refresh();
            }
            return true;
        }

        /// <summary>
        /// Sets labels, visibility and positions for the target product. For the S50 target, the
        /// server box is read-only, and the database combo is hidden.
        /// </summary>
        private void SwitchStateLoadObjects()
        {
            // Ajustar dependiendo del producto de destino
            if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
            {
                lblRutas.Text = "Ruta de Sage 50 a diagnosticar";
                label4.Text = "Selecciona tu aplicación Sage50 para iniciar el análisis:";
                label2.Text = "Terminal:";
                cboTerminal.Visible = true;
                btnExplorar.Visible = true;
                label9.Text = "Servidor:";
                label9.AutoSize = true;
                txtServidor.Enabled = false;
                txtServidor.ReadOnly = true;
                cmbBdSql.Visible = false;
                gridEmpresa.Refresh();
            }
            else
            {
                // Each non-S50 target gets its own heading text. The separator line is resized and
                // moved to start after the longer heading.
                if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage200)
                {
                    lblRutas.Text = "Conexión con Sage 200 a diagnosticar";
                    label4.Text = "Selecciona tu aplicación Sage200 para iniciar el análisis:";
                    lblRutas.Size = new System.Drawing.Size(240, 18);
                    pnlLineaRutas.Size = new System.Drawing.Size(352, 1);
                    pnlLineaRutas.Location = new System.Drawing.Point(281, 127);
                }
                else
                {
                    lblRutas.Text = "Conexión con Sage Despachos Connected a diagnosticar";
                    label4.Text = "Selecciona tu aplicación Sage Despachos Connected para iniciar el análisis:";
                    lblRutas.Size = new System.Drawing.Size(355, 18);
                    pnlLineaRutas.Size = new System.Drawing.Size(321, 1);
                    pnlLineaRutas.Location = new System.Drawing.Point(412, 127);
                }

                label2.Text = "Servidor:";
                cboTerminal.Visible = false;
                btnExplorar.Visible = false;
                label9.Text = "Base de datos:";
                // The terminal combo is hidden, so the server box moves up to its row (y 146) and
                // the database combo moves to y 176.
                txtServidor.Location = new System.Drawing.Point(138, 143 + 3);
                txtServidor.Enabled = true;
                txtServidor.ReadOnly = false;
                cmbBdSql.Location = new System.Drawing.Point(138, 172 + 4);
                cmbBdSql.Visible = true;
                // Items from GetAllSqlDB are shown by their Name member, and
                // cmbBdSql_SelectionChangeCommitted reads that same text.
                cmbBdSql.DisplayMember = "Name";
                lblVersion.Visible = false;
                // Starting with radioButton2 checked makes ValidateParamsS200 try saved mode
                // first.
                radioButton2.Checked = true;
            }
        }

        private void ValidateParamsS200()
        {
            // The stored connection data is read only when no server has been set yet.
            if (string.IsNullOrWhiteSpace(oNegocioS200.sqldatasource))
            {
                oNegocioS200.GetDataConfig(false);
            }

            // Saved diagnostics are looked up by PathServer.
            IList<string> availableDiagnostics = DiagnosticsSavedResultsManager.PreviousDiagnosticsFilesAvailable(oNegocioS200.PathServer);
            oNegocioS200.IsOldDiagnostic = radioButton2.Checked;

            // New mode applies when nothing is saved, or when something is saved but new mode is
            // chosen. For example, with two saved files and radioButton1 checked, the panel stays
            // visible and the connection still opens.
            if (availableDiagnostics == null || availableDiagnostics.Count == 0 || !oNegocioS200.IsOldDiagnostic)
            {
                radioButton1.Checked = true;
                if (availableDiagnostics == null || availableDiagnostics.Count == 0)
                {
                    panel1.Visible = false;
                    oNegocioS200.IsOldDiagnostic = false;
                }
                else
                {
                    panel1.Visible = true;
                }

                oNegocioS200.GetDataConnection();
                if (!oNegocioS200.IsConnect)
                {
                    // When the connection fails, the message is shown, the server is cleared, the
                    // saved panel is hidden and the database combo is disabled.
                    MessageBox.Show(this, oNegocioS200.MsgError, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    oNegocioS200.sqldatasource = "";
                    panel1.Visible = false;
                    cmbBdSql.Enabled = false;
                }
                else
                {
                    txtServidor.Text = oNegocioS200.sqldatasource;
                    cmbBdSql.Text = oNegocioS200.BDSql;
                    // Setting Checked fires chSelectAll_CheckedChanged on the rows already in the
                    // grid. The reload in radioButtons_Click then resets the box to match the new
                    // rows.
                    chSelectAll.Checked = true;
                    radioButtons_Click(radioButton1, null);

                    if (!string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
                    {
                        // An error containing "Licencia" offers to clear the server and database
                        // so the user can enter another server. Other errors are only shown.
                        if (oNegocioS200.MsgError.IndexOf("Licencia") > -1)
                        {
                            if (MessageBox.Show(oNegocioS200.MsgError + " ¿Desea introducir otro servidor?", "Atención", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                txtServidor.Text = "";
                                oNegocioS200.sqldatasource = "";
                                cmbBdSql.Text = "";
                                oNegocioS200.BDSql = "";
                                txtServidor.Focus();
                            }
                        }
                        else
                        {
                            MessageBox.Show(oNegocioS200.MsgError, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }

                // Each empty field gets focus in turn. When both are empty, the database combo is
                // focused last.
                if (string.IsNullOrEmpty(txtServidor.Text))
                {
                    txtServidor.Focus();
                }

                if (string.IsNullOrEmpty(cmbBdSql.Text))
                {
                    cmbBdSql.Focus();
                }
            }
            else
            {
                // In saved mode the list of saved results is refilled. Setting the index to 0
                // fires the load of the first result.
                chSelectAll.Checked = true;
                panel1.Visible = true;
                cboPreviousResults.Items.Clear();
                foreach (string sResult in availableDiagnostics)
                {
                    cboPreviousResults.Items.Add(sResult);
                }
                cboPreviousResults.SelectedIndex = 0;
                cboPreviousResults.Refresh();
                Refresh();
                if (!string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
                {
                    // A license error, or the marker from a failed saved load, clears the server
                    // and database and sends focus to the saved list, so the user can pick another
                    // result.
                    if (oNegocioS200.MsgError.IndexOf("Licencia") > -1 ||
                        oNegocioS200.MsgError == "CargarEmpresasDiagnosticoPrevio")
                    {
                        if (MessageBox.Show("Este test tiene problemas de licencias con el servidor " + oNegocioS200.sqldatasource + ".", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            txtServidor.Text = "";
                            oNegocioS200.sqldatasource = "";
                            cmbBdSql.Text = "";
                            oNegocioS200.BDSql = "";
                            cboPreviousResults.Focus();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(oNegocioS200.MsgError, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private void cmbBdSql_DropDown(object sender, EventArgs e)
        {
            // The database list is fetched again each time the dropdown opens. Assigning
            // DataSource changes the selection, so the text is set back to the current BDSql.
            cmbBdSql.DataSource = oNegocioS200.GetAllSqlDB();
            cmbBdSql.Text = oNegocioS200.BDSql;
        }

        private void cmbBdSql_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // GetItemText uses the "Name" display member, so BDSql gets the same text the combo
            // shows.
            oNegocioS200.BDSql = cmbBdSql.GetItemText(cmbBdSql.SelectedItem);
            ValidateParamsS200();

            if (!string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
            {
                panel1.Visible = false;
            }
        }

        private void cboPreviousResults_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen file is stored before the load, and CargarEmpresasDiagnosticoPrevio then
            // calls LoadSingleDiagnostic.
            DiagnosticsSavedResultsManager.ChosenPreviousResult = cboPreviousResults.Text;
            CargarEmpresasDiagnosticoPrevio();
            if (Settings.productoDiagnosticoDestino != Settings.DiagnosticTargetProduct.Sage50)
            {
                // A failed connection shows its message and clears MsgError, so the radio-button
                // path does not show the same message again.
                if (!oNegocioS200.IsConnect)
                {
                    MessageBox.Show(this, oNegocioS200.MsgError, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    oNegocioS200.MsgError = "";
                    return;
                }
                // After a successful load, the checkbox column and the select-all box follow the
                // new-mode choice.
                if (gridEmpresa.Rows.Count > 0)
                {
                    chSelectAll.Visible = radioButton1.Checked;
                    gridEmpresa.Columns[0].Visible = radioButton1.Checked;
                }
            }
        }

        /// <summary>
        /// Carga en la grid las empresas incluidas en el diagnóstico anterior seleccionado
        /// </summary>
        private void CargarEmpresasDiagnosticoPrevio()
        {
            IList<DiagnosticResult> arResults;
            IList<DiagnosticBase.SourceCompanyDataForTesting> arCompaniesToScan;
            // When the load fails, the grid is left as it was and only repainted at the end.
            bool bLoad = DiagnosticsSavedResultsManager.LoadSingleDiagnostic(out arResults, out arCompaniesToScan);
            if (bLoad)
            {
                if (Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
                {
                    DataTable dtEmpresas = oNegocioS50.GetEmpresasS50(true, true, true, true);
                    // The rows are copied to a list first. Removing rows from dtEmpresas.Rows
                    // while enumerating it would throw; enumerating the copy allows the removal.
                    List<DataRow> tmp = new List<DataRow>();
                    foreach (DataRow dataRow in dtEmpresas.Rows)
                    {
                        tmp.Add(dataRow);
                    }
                    foreach (DataRow dataRow in tmp)
                    {
                        dataRow["sel"] = false;
                        foreach (DiagnosticBase.SourceCompanyDataForTesting company in arCompaniesToScan)
                        {
                            // A row is kept only when both its group and its code match a saved
                            // company. For a saved company with group "G1" and code "001", the row
                            // G1/001 stays and the row G2/001 is removed.
                            if (dataRow["grupo"].ToString() == company.grupoEmpresaS50 && dataRow["codigo"].ToString() == company.codigoEmpresa)
                            {
                                dataRow["sel"] = true;
                                break;
                            }
                        }
                        if (!Convert.ToBoolean(dataRow["sel"]))
                        {
                            dtEmpresas.Rows.Remove(dataRow);
                        }
                    }
                    // Only the companies from the saved diagnostic remain, all marked as selected.
                    bindingSource1.DataSource = dtEmpresas;
                }
                else
                {
                    // The connection is rebuilt from the first saved company: the database from
                    // sqlDatabase, the server from grupoEmpresaS50 and the license from
                    // nombreEmpresa. Because index 0 is used, the saved list must hold at least
                    // one company.
                    oNegocioS200.IsOldDiagnostic = true;
                    oNegocioS200.BDSql = arCompaniesToScan[0].sqlDatabase;
                    oNegocioS200.sqldatasource = arCompaniesToScan[0].grupoEmpresaS50;
                    oNegocioS200.ServerLicense = arCompaniesToScan[0].nombreEmpresa;
                    oNegocioS200.GetDataConnection();
                    if (oNegocioS200.IsConnect)
                    {
                        DataTable dtEmpresas = oNegocioS200.GetEmpresas(true);
                        if (string.IsNullOrWhiteSpace(oNegocioS200.MsgError))
                        {
                            List<DataRow> tmp = new List<DataRow>();
                            foreach (DataRow dataRow in dtEmpresas.Rows)
                            {
                                tmp.Add(dataRow);
                            }
                            foreach (DataRow dataRow in tmp)
                            {
                                dataRow["sel"] = false;
                                foreach (DiagnosticBase.SourceCompanyDataForTesting company in arCompaniesToScan)
                                {
                                    // For the non-S50 targets, rows are matched by company code
                                    // alone.
                                    if (dataRow["codigo"].ToString() == company.codigoEmpresa)
                                    {
                                        dataRow["sel"] = true;
                                        break;
                                    }
                                }
                                if (!Convert.ToBoolean(dataRow["sel"]))
                                {
                                    dtEmpresas.Rows.Remove(dataRow);
                                }
                            }
                            // The grid is cleared and rebound to the filtered table.
                            // FillGridEmpresa then only restyles it, because IsOldDiagnostic is
                            // true.
                            bindingSource1.DataSource = null;
                            gridEmpresa.Rows.Clear();
                            gridEmpresa.Columns.Clear();
                            bindingSource1.DataSource = dtEmpresas;
                            cmbBdSql.Text = oNegocioS200.BDSql;
                            txtServidor.Text = oNegocioS200.sqldatasource;
                            FillGridEmpresa();
                        }
                        else
                        {
                            // This marker tells the radio-button handler not to show the message,
                            // and makes ValidateParamsS200 treat the case like a license error.
                            oNegocioS200.MsgError = "CargarEmpresasDiagnosticoPrevio";
                        }
                    }
                    else
                    {
                        // With no connection, the code falls back to new mode.
                        radioButtons_Click(radioButton1, null);
                    }
                }
            }
            gridEmpresa.Refresh();
        }
        #endregion

        #region methods-events

        /// <summary>
        /// Evento al cambiar de terminal en el combo
        /// </summary>
        /// <param name="sender">Origen.</param>
        /// <param name="e">Parámetros.</param>
        void cboTerminal_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a terminal from the list runs the same processing as leaving the combo.
            // Because of the Tag check, picking the same path again does nothing.
            cboTerminalProcessLeave();
        }
        #endregion

        #endregion
    }
}
