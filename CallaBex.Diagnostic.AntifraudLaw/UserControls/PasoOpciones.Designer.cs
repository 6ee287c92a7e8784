namespace CallaBex.Diagnostic.AntifraudLaw.UserControls
{
    partial class PasoOpciones
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.label1 = new System.Windows.Forms.Label();
            this.lblRutas = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cboTerminal = new System.Windows.Forms.ComboBox();
            this.btnExplorar = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.gridEmpresa = new System.Windows.Forms.DataGridView();
            this.chSelectAll = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cboPreviousResults = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.txtServidor = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblEmpresas = new System.Windows.Forms.Label();
            this.cmbBdSql = new System.Windows.Forms.ComboBox();
            this.pnlLineaRutas = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.sel = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.codigo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.nombre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NIF = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.grupo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NombreGrupo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Validada = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridEmpresa)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(35, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(147, 37);
            this.label1.TabIndex = 2;
            this.label1.Text = "Conexión";
            // 
            // lblRutas
            // 
            this.lblRutas.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRutas.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblRutas.Location = new System.Drawing.Point(39, 118);
            this.lblRutas.Name = "lblRutas";
            this.lblRutas.Size = new System.Drawing.Size(194, 18);
            this.lblRutas.TabIndex = 5;
            this.lblRutas.Text = "Ruta de Sage 50 a diagnosticar";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.label4.Location = new System.Drawing.Point(40, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(661, 19);
            this.label4.TabIndex = 6;
            this.label4.Text = "Selecciona tu aplicación Sage50 para iniciar el análisis:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.label2.Location = new System.Drawing.Point(39, 147);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 19);
            this.label2.TabIndex = 6;
            this.label2.Text = "Terminal:";
            // 
            // cboTerminal
            // 
            this.cboTerminal.FormattingEnabled = true;
            this.cboTerminal.Location = new System.Drawing.Point(141, 143);
            this.cboTerminal.Name = "cboTerminal";
            this.cboTerminal.Size = new System.Drawing.Size(539, 23);
            this.cboTerminal.TabIndex = 1;
            this.cboTerminal.SelectedIndexChanged += new System.EventHandler(this.cboTerminal_SelectedIndexChanged);
            this.cboTerminal.Validating += new System.ComponentModel.CancelEventHandler(this.cboTerminal_Validating);
            // 
            // btnExplorar
            // 
            this.btnExplorar.BackColor = System.Drawing.SystemColors.Control;
            this.btnExplorar.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.btnExplorar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExplorar.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExplorar.Location = new System.Drawing.Point(688, 143);
            this.btnExplorar.Name = "btnExplorar";
            this.btnExplorar.Size = new System.Drawing.Size(29, 23);
            this.btnExplorar.TabIndex = 5;
            this.btnExplorar.Text = "...";
            this.btnExplorar.UseVisualStyleBackColor = false;
            this.btnExplorar.Click += new System.EventHandler(this.btnExplorar_Click);
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.label5.Location = new System.Drawing.Point(8, 4);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(661, 19);
            this.label5.TabIndex = 6;
            this.label5.Text = "Se ha detectado que ya se ha realizado un diagnóstico en esta aplicación, indica que acción quieres realizar:";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton1.Location = new System.Drawing.Point(28, 26);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(201, 21);
            this.radioButton1.TabIndex = 10;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Realizar un nuevo diagnóstico";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Click += new System.EventHandler(this.radioButtons_Click);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton2.Location = new System.Drawing.Point(28, 51);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(228, 21);
            this.radioButton2.TabIndex = 15;
            this.radioButton2.Text = "Consultar diagnóstico realizado el:";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Click += new System.EventHandler(this.radioButtons_Click);
            // 
            // gridEmpresa
            // 
            this.gridEmpresa.AllowUserToAddRows = false;
            this.gridEmpresa.AllowUserToDeleteRows = false;
            this.gridEmpresa.AllowUserToResizeColumns = false;
            this.gridEmpresa.AllowUserToResizeRows = false;
            this.gridEmpresa.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.gridEmpresa.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.gridEmpresa.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(83)))), ((int)(((byte)(74)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.GrayText;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridEmpresa.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridEmpresa.ColumnHeadersHeight = 25;
            this.gridEmpresa.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridEmpresa.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.sel,
            this.codigo,
            this.nombre,
            this.NIF,
            this.grupo,
            this.NombreGrupo,
            this.Validada});
            this.gridEmpresa.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridEmpresa.EnableHeadersVisualStyles = false;
            this.gridEmpresa.Location = new System.Drawing.Point(11, 3);
            this.gridEmpresa.MultiSelect = false;
            this.gridEmpresa.Name = "gridEmpresa";
            this.gridEmpresa.RowHeadersVisible = false;
            this.gridEmpresa.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.gridEmpresa.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridEmpresa.Size = new System.Drawing.Size(673, 250);
            this.gridEmpresa.TabIndex = 25;
            this.gridEmpresa.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvEmpresas_CellContentClick);
            // 
            // chSelectAll
            // 
            this.chSelectAll.AutoSize = true;
            this.chSelectAll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(83)))), ((int)(((byte)(74)))));
            this.chSelectAll.Enabled = false;
            this.chSelectAll.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chSelectAll.Location = new System.Drawing.Point(20, 10);
            this.chSelectAll.Name = "chSelectAll";
            this.chSelectAll.Size = new System.Drawing.Size(15, 14);
            this.chSelectAll.TabIndex = 11;
            this.chSelectAll.UseVisualStyleBackColor = false;
            this.chSelectAll.CheckedChanged += new System.EventHandler(this.chSelectAll_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cboPreviousResults);
            this.panel1.Controls.Add(this.radioButton1);
            this.panel1.Controls.Add(this.radioButton2);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Location = new System.Drawing.Point(33, 229);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(699, 81);
            this.panel1.TabIndex = 26;
            // 
            // cboPreviousResults
            // 
            this.cboPreviousResults.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPreviousResults.FormattingEnabled = true;
            this.cboPreviousResults.Location = new System.Drawing.Point(262, 49);
            this.cboPreviousResults.Name = "cboPreviousResults";
            this.cboPreviousResults.Size = new System.Drawing.Size(387, 23);
            this.cboPreviousResults.TabIndex = 16;
            this.cboPreviousResults.SelectedIndexChanged += new System.EventHandler(this.cboPreviousResults_SelectedIndexChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.chSelectAll);
            this.panel2.Controls.Add(this.gridEmpresa);
            this.panel2.Location = new System.Drawing.Point(33, 343);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(699, 274);
            this.panel2.TabIndex = 27;
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label6.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.label6.Location = new System.Drawing.Point(23, 253);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(676, 21);
            this.label6.TabIndex = 31;
            this.label6.Text = "Recuerda que en empresas cuyo territorio sea Araba, Bizkaia o Gipuzkoa no es necesario realizar el diagnóstico.";
            // 
            // txtServidor
            // 
            this.txtServidor.Enabled = false;
            this.txtServidor.Location = new System.Drawing.Point(140, 172);
            this.txtServidor.Name = "txtServidor";
            this.txtServidor.ReadOnly = true;
            this.txtServidor.Size = new System.Drawing.Size(539, 23);
            this.txtServidor.TabIndex = 28;
            this.txtServidor.Validating += new System.ComponentModel.CancelEventHandler(this.txtServidor_Validating);
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.label9.Location = new System.Drawing.Point(39, 176);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(99, 19);
            this.label9.TabIndex = 29;
            this.label9.Text = "Base de datos:";
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.lblVersion.Image = global::CallaBex.Diagnostic.AntifraudLaw.Properties.Resources.info_16x16;
            this.lblVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblVersion.Location = new System.Drawing.Point(141, 198);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(143, 19);
            this.lblVersion.TabIndex = 30;
            this.lblVersion.Text = "Versión 50.78XX.XX";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblEmpresas
            // 
            this.lblEmpresas.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEmpresas.Location = new System.Drawing.Point(39, 321);
            this.lblEmpresas.Name = "lblEmpresas";
            this.lblEmpresas.Size = new System.Drawing.Size(161, 21);
            this.lblEmpresas.TabIndex = 31;
            this.lblEmpresas.Text = "Empresas a diagnosticar";
            // 
            // cmbBdSql
            // 
            this.cmbBdSql.FormattingEnabled = true;
            this.cmbBdSql.Location = new System.Drawing.Point(141, 172);
            this.cmbBdSql.Name = "cmbBdSql";
            this.cmbBdSql.Size = new System.Drawing.Size(538, 23);
            this.cmbBdSql.TabIndex = 32;
            this.cmbBdSql.DropDown += new System.EventHandler(this.cmbBdSql_DropDown);
            this.cmbBdSql.SelectionChangeCommitted += new System.EventHandler(this.cmbBdSql_SelectionChangeCommitted);
            this.cmbBdSql.Validating += new System.ComponentModel.CancelEventHandler(this.cmbBdSql_Validating);
            // 
            // pnlLineaRutas
            // 
            this.pnlLineaRutas.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLineaRutas.Location = new System.Drawing.Point(245, 127);
            this.pnlLineaRutas.Name = "pnlLineaRutas";
            this.pnlLineaRutas.Size = new System.Drawing.Size(488, 1);
            this.pnlLineaRutas.TabIndex = 33;
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Location = new System.Drawing.Point(207, 330);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(526, 1);
            this.panel3.TabIndex = 34;
            // 
            // sel
            // 
            this.sel.HeaderText = "";
            this.sel.Name = "sel";
            this.sel.Width = 30;
            // 
            // codigo
            // 
            this.codigo.HeaderText = "Código";
            this.codigo.Name = "codigo";
            this.codigo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.codigo.Width = 60;
            // 
            // nombre
            // 
            this.nombre.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.nombre.HeaderText = "Nombre Empresa";
            this.nombre.Name = "nombre";
            this.nombre.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // NIF
            // 
            this.NIF.HeaderText = "NIF";
            this.NIF.Name = "NIF";
            this.NIF.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.NIF.Width = 75;
            // 
            // grupo
            // 
            this.grupo.HeaderText = "Grupo";
            this.grupo.Name = "grupo";
            this.grupo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.grupo.Width = 60;
            // 
            // NombreGrupo
            // 
            this.NombreGrupo.HeaderText = "Nombre grupo";
            this.NombreGrupo.Name = "NombreGrupo";
            this.NombreGrupo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.NombreGrupo.Width = 150;
            // 
            // Validada
            // 
            this.Validada.HeaderText = "Validada";
            this.Validada.Name = "Validada";
            this.Validada.Width = 60;
            // 
            // PasoOpciones
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.pnlLineaRutas);
            this.Controls.Add(this.lblEmpresas);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.btnExplorar);
            this.Controls.Add(this.cboTerminal);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblRutas);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtServidor);
            this.Controls.Add(this.cmbBdSql);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PasoOpciones";
            this.Size = new System.Drawing.Size(806, 666);
            this.Load += new System.EventHandler(this.PasoOpciones_Load);
            this.Controls.SetChildIndex(this.cmbBdSql, 0);
            this.Controls.SetChildIndex(this.txtServidor, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.lblRutas, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.cboTerminal, 0);
            this.Controls.SetChildIndex(this.btnExplorar, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.label9, 0);
            this.Controls.SetChildIndex(this.lblVersion, 0);
            this.Controls.SetChildIndex(this.lblEmpresas, 0);
            this.Controls.SetChildIndex(this.pnlLineaRutas, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            ((System.ComponentModel.ISupportInitialize)(this.gridEmpresa)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblRutas;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnExplorar;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DataGridView gridEmpresa;
        private System.Windows.Forms.CheckBox chSelectAll;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        public System.Windows.Forms.RadioButton radioButton1;
        public System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.ComboBox cboTerminal;
        private System.Windows.Forms.Panel panel2;
        public System.Windows.Forms.TextBox txtServidor;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblEmpresas;
        private System.Windows.Forms.ComboBox cboPreviousResults;
        private System.Windows.Forms.ComboBox cmbBdSql;
        private System.Windows.Forms.Panel pnlLineaRutas;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.DataGridViewCheckBoxColumn sel;
        private System.Windows.Forms.DataGridViewTextBoxColumn codigo;
        private System.Windows.Forms.DataGridViewTextBoxColumn nombre;
        private System.Windows.Forms.DataGridViewTextBoxColumn NIF;
        private System.Windows.Forms.DataGridViewTextBoxColumn grupo;
        private System.Windows.Forms.DataGridViewTextBoxColumn NombreGrupo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Validada;
    }
}
