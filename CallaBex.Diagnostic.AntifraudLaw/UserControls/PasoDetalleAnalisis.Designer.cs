namespace CallaBex.Diagnostic.AntifraudLaw.UserControls
{
    partial class PasoDetalleAnalisis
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

        #region Código generado por el Diseñador de componentes

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasoDetalleAnalisis));
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.dgResult = new System.Windows.Forms.DataGridView();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.labelWelcomeText4 = new System.Windows.Forms.Label();
            this.analisis = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.estado = new System.Windows.Forms.DataGridViewImageColumn();
            this.resultado = new System.Windows.Forms.DataGridViewImageColumn();
            this.validado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgResult)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // dgResult
            // 
            this.dgResult.AllowUserToAddRows = false;
            this.dgResult.AllowUserToDeleteRows = false;
            this.dgResult.AllowUserToResizeColumns = false;
            this.dgResult.AllowUserToResizeRows = false;
            this.dgResult.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dgResult.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(83)))), ((int)(((byte)(74)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.GrayText;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgResult.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgResult.ColumnHeadersHeight = 30;
            this.dgResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgResult.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.analisis,
            this.estado,
            this.resultado,
            this.validado,
            this.ID});
            this.dgResult.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgResult.EnableHeadersVisualStyles = false;
            this.dgResult.Location = new System.Drawing.Point(42, 84);
            this.dgResult.Name = "dgResult";
            this.dgResult.RowHeadersVisible = false;
            this.dgResult.RowTemplate.Height = 30;
            this.dgResult.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgResult.ShowCellToolTips = false;
            this.dgResult.Size = new System.Drawing.Size(691, 462);
            this.dgResult.TabIndex = 26;
            this.dgResult.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgResult_CellContentClick);
            this.dgResult.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgResult_CellFormatting);
            this.dgResult.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgResult_CellMouseEnter);
            this.dgResult.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgResult_CellMouseLeave);
            this.dgResult.SelectionChanged += new System.EventHandler(this.dgResult_SelectionChanged);
            // 
            // imgList
            // 
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Transparent;
            this.imgList.Images.SetKeyName(0, "status_ok_24.png");
            this.imgList.Images.SetKeyName(1, "status_warning_24.png");
            this.imgList.Images.SetKeyName(2, "status_warning_24.png");
            this.imgList.Images.SetKeyName(3, "status_error_24.png");
            this.imgList.Images.SetKeyName(4, "step_empty_32.png");
            this.imgList.Images.SetKeyName(5, "info_16x16.png");
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(17, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(366, 37);
            this.label1.TabIndex = 28;
            this.label1.Text = "Detalle del análisis";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.label4.Location = new System.Drawing.Point(19, 55);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(661, 29);
            this.label4.TabIndex = 27;
            this.label4.Text = "A continuación puedes ver el detalle de los análisis realizados:";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.linkLabel1.Location = new System.Drawing.Point(19, 560);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(67, 21);
            this.linkLabel1.TabIndex = 111;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Pulsa aquí";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // labelWelcomeText4
            // 
            this.labelWelcomeText4.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.labelWelcomeText4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelWelcomeText4.Location = new System.Drawing.Point(84, 560);
            this.labelWelcomeText4.Name = "labelWelcomeText4";
            this.labelWelcomeText4.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelWelcomeText4.Size = new System.Drawing.Size(314, 21);
            this.labelWelcomeText4.TabIndex = 110;
            this.labelWelcomeText4.Text = "para ver el informe completo del diagnóstico";
            // 
            // analisis
            // 
            this.analisis.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.analisis.HeaderText = "Análisis";
            this.analisis.Name = "analisis";
            this.analisis.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // estado
            // 
            this.estado.HeaderText = "Estado";
            this.estado.Name = "estado";
            this.estado.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.estado.Width = 50;
            // 
            // resultado
            // 
            this.resultado.HeaderText = "Info. detallada";
            this.resultado.Name = "resultado";
            this.resultado.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.resultado.Width = 90;
            // 
            // validado
            // 
            this.validado.HeaderText = "Validado";
            this.validado.Name = "validado";
            this.validado.Width = 75;
            // 
            // ID
            // 
            this.ID.HeaderText = "id";
            this.ID.Name = "ID";
            this.ID.Visible = false;
            // 
            // PasoDetalleAnalisis
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.labelWelcomeText4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.dgResult);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PasoDetalleAnalisis";
            this.Size = new System.Drawing.Size(800, 690);
            this.Load += new System.EventHandler(this.PasoDetalleAnalisis_Load);
            this.Controls.SetChildIndex(this.dgResult, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.labelWelcomeText4, 0);
            this.Controls.SetChildIndex(this.linkLabel1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgResult)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.DataGridView dgResult;
        private System.Windows.Forms.ImageList imgList;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label labelWelcomeText4;
        private System.Windows.Forms.DataGridViewTextBoxColumn analisis;
        private System.Windows.Forms.DataGridViewImageColumn estado;
        private System.Windows.Forms.DataGridViewImageColumn resultado;
        private System.Windows.Forms.DataGridViewTextBoxColumn validado;
        private System.Windows.Forms.DataGridViewTextBoxColumn ID;
    }
}
