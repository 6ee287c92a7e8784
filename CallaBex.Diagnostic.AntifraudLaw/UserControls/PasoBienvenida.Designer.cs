namespace CallaBex.Diagnostic.AntifraudLaw.UserControls
{
    partial class PasoBienvenida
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasoBienvenida));
            this.linkLabel3 = new System.Windows.Forms.LinkLabel();
            this.chCondiciones = new System.Windows.Forms.CheckBox();
            this.labelWelcomeText2 = new System.Windows.Forms.Label();
            this.btn_Sage200 = new System.Windows.Forms.Button();
            this.btn_Sage50 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelWelcomeText1 = new System.Windows.Forms.Label();
            this.btn_SageDespachos = new System.Windows.Forms.Button();
            this.labelWelcomeText3 = new System.Windows.Forms.Label();
            this.labelWelcomeText4 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // linkLabel3
            // 
            this.linkLabel3.AutoSize = true;
            this.linkLabel3.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.linkLabel3.Location = new System.Drawing.Point(191, 567);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Size = new System.Drawing.Size(124, 17);
            this.linkLabel3.TabIndex = 14;
            this.linkLabel3.TabStop = true;
            this.linkLabel3.Text = "condiciones de uso.";
            this.linkLabel3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
            // 
            // chCondiciones
            // 
            this.chCondiciones.AutoSize = true;
            this.chCondiciones.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.chCondiciones.Location = new System.Drawing.Point(47, 566);
            this.chCondiciones.Name = "chCondiciones";
            this.chCondiciones.Size = new System.Drawing.Size(150, 21);
            this.chCondiciones.TabIndex = 17;
            this.chCondiciones.Text = "He leído y acepto las";
            this.chCondiciones.UseVisualStyleBackColor = true;
            // 
            // labelWelcomeText2
            // 
            this.labelWelcomeText2.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.labelWelcomeText2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelWelcomeText2.Location = new System.Drawing.Point(39, 401);
            this.labelWelcomeText2.Name = "labelWelcomeText2";
            this.labelWelcomeText2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelWelcomeText2.Size = new System.Drawing.Size(590, 19);
            this.labelWelcomeText2.TabIndex = 105;
            this.labelWelcomeText2.Text = "Los datos de tu software no se modificarán en ningún caso.";
            // 
            // btn_Sage200
            // 
            this.btn_Sage200.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Sage200.BackgroundImage")));
            this.btn_Sage200.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_Sage200.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.btn_Sage200.FlatAppearance.BorderSize = 2;
            this.btn_Sage200.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Sage200.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Sage200.Location = new System.Drawing.Point(298, 134);
            this.btn_Sage200.Name = "btn_Sage200";
            this.btn_Sage200.Size = new System.Drawing.Size(191, 229);
            this.btn_Sage200.TabIndex = 104;
            this.btn_Sage200.Text = "Sage 200";
            this.btn_Sage200.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btn_Sage200.UseVisualStyleBackColor = true;
            this.btn_Sage200.Click += new System.EventHandler(this.btn_Sage200_Click);
            // 
            // btn_Sage50
            // 
            this.btn_Sage50.BackColor = System.Drawing.Color.Transparent;
            this.btn_Sage50.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Sage50.BackgroundImage")));
            this.btn_Sage50.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_Sage50.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.btn_Sage50.FlatAppearance.BorderSize = 2;
            this.btn_Sage50.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Sage50.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Sage50.Location = new System.Drawing.Point(77, 134);
            this.btn_Sage50.Name = "btn_Sage50";
            this.btn_Sage50.Size = new System.Drawing.Size(187, 229);
            this.btn_Sage50.TabIndex = 103;
            this.btn_Sage50.Text = "Sage 50";
            this.btn_Sage50.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btn_Sage50.UseVisualStyleBackColor = false;
            this.btn_Sage50.Click += new System.EventHandler(this.btn_Sage50_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(310, 109);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(177, 16);
            this.label1.TabIndex = 102;
            this.label1.Text = "Selecciona tu aplicación";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Location = new System.Drawing.Point(36, 17);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(459, 30);
            this.label4.TabIndex = 101;
            this.label4.Text = "Bienvenid@ al Diagnosticador Ley Antifraude";
            // 
            // labelWelcomeText1
            // 
            this.labelWelcomeText1.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.labelWelcomeText1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelWelcomeText1.Location = new System.Drawing.Point(39, 56);
            this.labelWelcomeText1.Name = "labelWelcomeText1";
            this.labelWelcomeText1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelWelcomeText1.Size = new System.Drawing.Size(661, 53);
            this.labelWelcomeText1.TabIndex = 100;
            this.labelWelcomeText1.Text = resources.GetString("labelWelcomeText1.Text");
            // 
            // btn_SageDespachos
            // 
            this.btn_SageDespachos.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_SageDespachos.BackgroundImage")));
            this.btn_SageDespachos.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_SageDespachos.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.btn_SageDespachos.FlatAppearance.BorderSize = 2;
            this.btn_SageDespachos.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_SageDespachos.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_SageDespachos.Location = new System.Drawing.Point(526, 134);
            this.btn_SageDespachos.Name = "btn_SageDespachos";
            this.btn_SageDespachos.Size = new System.Drawing.Size(187, 229);
            this.btn_SageDespachos.TabIndex = 106;
            this.btn_SageDespachos.Text = "Sage Despachos Connected";
            this.btn_SageDespachos.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btn_SageDespachos.UseVisualStyleBackColor = true;
            this.btn_SageDespachos.Click += new System.EventHandler(this.btn_SageDespachos_Click);
            // 
            // labelWelcomeText3
            // 
            this.labelWelcomeText3.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.labelWelcomeText3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelWelcomeText3.Location = new System.Drawing.Point(38, 441);
            this.labelWelcomeText3.Name = "labelWelcomeText3";
            this.labelWelcomeText3.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelWelcomeText3.Size = new System.Drawing.Size(669, 45);
            this.labelWelcomeText3.TabIndex = 107;
            this.labelWelcomeText3.Text = resources.GetString("labelWelcomeText3.Text");
            // 
            // labelWelcomeText4
            // 
            this.labelWelcomeText4.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.labelWelcomeText4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelWelcomeText4.Location = new System.Drawing.Point(38, 497);
            this.labelWelcomeText4.Name = "labelWelcomeText4";
            this.labelWelcomeText4.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelWelcomeText4.Size = new System.Drawing.Size(86, 20);
            this.labelWelcomeText4.TabIndex = 108;
            this.labelWelcomeText4.Text = "Conoce más";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.linkLabel1.Location = new System.Drawing.Point(116, 497);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(144, 20);
            this.linkLabel1.TabIndex = 109;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "pulsando aquí.";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // PasoBienvenida
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.labelWelcomeText4);
            this.Controls.Add(this.labelWelcomeText3);
            this.Controls.Add(this.btn_SageDespachos);
            this.Controls.Add(this.labelWelcomeText2);
            this.Controls.Add(this.btn_Sage200);
            this.Controls.Add(this.btn_Sage50);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelWelcomeText1);
            this.Controls.Add(this.linkLabel3);
            this.Controls.Add(this.chCondiciones);
            this.Name = "PasoBienvenida";
            this.Size = new System.Drawing.Size(898, 666);
            this.Load += new System.EventHandler(this.PasoBienvenida_Load);
            this.Controls.SetChildIndex(this.chCondiciones, 0);
            this.Controls.SetChildIndex(this.linkLabel3, 0);
            this.Controls.SetChildIndex(this.labelWelcomeText1, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.btn_Sage50, 0);
            this.Controls.SetChildIndex(this.btn_Sage200, 0);
            this.Controls.SetChildIndex(this.labelWelcomeText2, 0);
            this.Controls.SetChildIndex(this.btn_SageDespachos, 0);
            this.Controls.SetChildIndex(this.labelWelcomeText3, 0);
            this.Controls.SetChildIndex(this.labelWelcomeText4, 0);
            this.Controls.SetChildIndex(this.linkLabel1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.LinkLabel linkLabel3;
        public System.Windows.Forms.CheckBox chCondiciones;
        private System.Windows.Forms.Label labelWelcomeText2;
        private System.Windows.Forms.Button btn_Sage200;
        private System.Windows.Forms.Button btn_Sage50;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelWelcomeText1;
        private System.Windows.Forms.Button btn_SageDespachos;
        private System.Windows.Forms.Label labelWelcomeText3;
        private System.Windows.Forms.Label labelWelcomeText4;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
