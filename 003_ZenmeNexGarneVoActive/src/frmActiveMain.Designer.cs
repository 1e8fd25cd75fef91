namespace ZenmeNex.GarneVo.Active
{
    partial class frmActiveMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmActiveMain));
            this.btnSkip = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.Step1 = new System.Windows.Forms.Panel();
            this.Label35 = new System.Windows.Forms.Label();
            this.txtSerialNo5 = new System.Windows.Forms.TextBox();
            this.txtSerialNo4 = new System.Windows.Forms.TextBox();
            this.txtSerialNo3 = new System.Windows.Forms.TextBox();
            this.txtSerialNo2 = new System.Windows.Forms.TextBox();
            this.txtSerialNo1 = new System.Windows.Forms.TextBox();
            this.lblProductKey = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label4 = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.Step2 = new System.Windows.Forms.Panel();
            this.Label19 = new System.Windows.Forms.Label();
            this.Link = new System.Windows.Forms.LinkLabel();
            this.Label18 = new System.Windows.Forms.Label();
            this.radioButtonNo = new System.Windows.Forms.RadioButton();
            this.radioButtonYes = new System.Windows.Forms.RadioButton();
            this.Label17 = new System.Windows.Forms.Label();
            this.Label16 = new System.Windows.Forms.Label();
            this.Label15 = new System.Windows.Forms.Label();
            this.Label14 = new System.Windows.Forms.Label();
            this.Label13 = new System.Windows.Forms.Label();
            this.Label12 = new System.Windows.Forms.Label();
            this.Step3 = new System.Windows.Forms.Panel();
            this.Label21 = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.txtTelelphone = new System.Windows.Forms.TextBox();
            this.txtOrganization = new System.Windows.Forms.TextBox();
            this.txtLastName = new System.Windows.Forms.TextBox();
            this.txtFirstName = new System.Windows.Forms.TextBox();
            this.Label28 = new System.Windows.Forms.Label();
            this.Label27 = new System.Windows.Forms.Label();
            this.Label26 = new System.Windows.Forms.Label();
            this.Label23 = new System.Windows.Forms.Label();
            this.Label22 = new System.Windows.Forms.Label();
            this.Label20 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.Step4 = new System.Windows.Forms.Panel();
            this.Label34 = new System.Windows.Forms.Label();
            this.CancelFormButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Step1.SuspendLayout();
            this.Step2.SuspendLayout();
            this.Step3.SuspendLayout();
            this.Step4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSkip
            // 
            this.btnSkip.AccessibleDescription = null;
            this.btnSkip.AccessibleName = null;
            resources.ApplyResources(this.btnSkip, "btnSkip");
            this.btnSkip.BackgroundImage = null;
            this.btnSkip.Font = null;
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.UseVisualStyleBackColor = true;
            this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
            // 
            // btnNext
            // 
            this.btnNext.AccessibleDescription = null;
            this.btnNext.AccessibleName = null;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.BackgroundImage = null;
            this.btnNext.Font = null;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // Step1
            // 
            this.Step1.AccessibleDescription = null;
            this.Step1.AccessibleName = null;
            resources.ApplyResources(this.Step1, "Step1");
            this.Step1.BackgroundImage = null;
            this.Step1.Controls.Add(this.Label35);
            this.Step1.Controls.Add(this.txtSerialNo5);
            this.Step1.Controls.Add(this.txtSerialNo4);
            this.Step1.Controls.Add(this.txtSerialNo3);
            this.Step1.Controls.Add(this.txtSerialNo2);
            this.Step1.Controls.Add(this.txtSerialNo1);
            this.Step1.Controls.Add(this.lblProductKey);
            this.Step1.Controls.Add(this.Label1);
            this.Step1.Controls.Add(this.Label2);
            this.Step1.Controls.Add(this.Label3);
            this.Step1.Controls.Add(this.Label4);
            this.Step1.Controls.Add(this.Label5);
            this.Step1.Font = null;
            this.Step1.Name = "Step1";
            // 
            // Label35
            // 
            this.Label35.AccessibleDescription = null;
            this.Label35.AccessibleName = null;
            resources.ApplyResources(this.Label35, "Label35");
            this.Label35.Name = "Label35";
            // 
            // txtSerialNo5
            // 
            this.txtSerialNo5.AccessibleDescription = null;
            this.txtSerialNo5.AccessibleName = null;
            resources.ApplyResources(this.txtSerialNo5, "txtSerialNo5");
            this.txtSerialNo5.BackgroundImage = null;
            this.txtSerialNo5.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSerialNo5.Font = null;
            this.txtSerialNo5.Name = "txtSerialNo5";
            this.txtSerialNo5.DoubleClick += new System.EventHandler(this.txtSerialNo_Click);
            this.txtSerialNo5.TextChanged += new System.EventHandler(this.txtSerialNo_TextChanged);
            this.txtSerialNo5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSerialNo_KeyDown);
            // 
            // txtSerialNo4
            // 
            this.txtSerialNo4.AccessibleDescription = null;
            this.txtSerialNo4.AccessibleName = null;
            resources.ApplyResources(this.txtSerialNo4, "txtSerialNo4");
            this.txtSerialNo4.BackgroundImage = null;
            this.txtSerialNo4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSerialNo4.Font = null;
            this.txtSerialNo4.Name = "txtSerialNo4";
            this.txtSerialNo4.DoubleClick += new System.EventHandler(this.txtSerialNo_Click);
            this.txtSerialNo4.TextChanged += new System.EventHandler(this.txtSerialNo_TextChanged);
            this.txtSerialNo4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSerialNo_KeyDown);
            // 
            // txtSerialNo3
            // 
            this.txtSerialNo3.AccessibleDescription = null;
            this.txtSerialNo3.AccessibleName = null;
            resources.ApplyResources(this.txtSerialNo3, "txtSerialNo3");
            this.txtSerialNo3.BackgroundImage = null;
            this.txtSerialNo3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSerialNo3.Font = null;
            this.txtSerialNo3.Name = "txtSerialNo3";
            this.txtSerialNo3.DoubleClick += new System.EventHandler(this.txtSerialNo_Click);
            this.txtSerialNo3.TextChanged += new System.EventHandler(this.txtSerialNo_TextChanged);
            this.txtSerialNo3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSerialNo_KeyDown);
            // 
            // txtSerialNo2
            // 
            this.txtSerialNo2.AccessibleDescription = null;
            this.txtSerialNo2.AccessibleName = null;
            resources.ApplyResources(this.txtSerialNo2, "txtSerialNo2");
            this.txtSerialNo2.BackgroundImage = null;
            this.txtSerialNo2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSerialNo2.Font = null;
            this.txtSerialNo2.Name = "txtSerialNo2";
            this.txtSerialNo2.DoubleClick += new System.EventHandler(this.txtSerialNo_Click);
            this.txtSerialNo2.TextChanged += new System.EventHandler(this.txtSerialNo_TextChanged);
            this.txtSerialNo2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSerialNo_KeyDown);
            // 
            // txtSerialNo1
            // 
            this.txtSerialNo1.AccessibleDescription = null;
            this.txtSerialNo1.AccessibleName = null;
            resources.ApplyResources(this.txtSerialNo1, "txtSerialNo1");
            this.txtSerialNo1.BackgroundImage = null;
            this.txtSerialNo1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSerialNo1.Font = null;
            this.txtSerialNo1.Name = "txtSerialNo1";
            this.txtSerialNo1.DoubleClick += new System.EventHandler(this.txtSerialNo_Click);
            this.txtSerialNo1.TextChanged += new System.EventHandler(this.txtSerialNo_TextChanged);
            this.txtSerialNo1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSerialNo_KeyDown);
            // 
            // lblProductKey
            // 
            this.lblProductKey.AccessibleDescription = null;
            this.lblProductKey.AccessibleName = null;
            resources.ApplyResources(this.lblProductKey, "lblProductKey");
            this.lblProductKey.Font = null;
            this.lblProductKey.Name = "lblProductKey";
            // 
            // Label1
            // 
            this.Label1.AccessibleDescription = null;
            this.Label1.AccessibleName = null;
            resources.ApplyResources(this.Label1, "Label1");
            this.Label1.Font = null;
            this.Label1.Name = "Label1";
            // 
            // Label2
            // 
            this.Label2.AccessibleDescription = null;
            this.Label2.AccessibleName = null;
            resources.ApplyResources(this.Label2, "Label2");
            this.Label2.Font = null;
            this.Label2.Name = "Label2";
            // 
            // Label3
            // 
            this.Label3.AccessibleDescription = null;
            this.Label3.AccessibleName = null;
            resources.ApplyResources(this.Label3, "Label3");
            this.Label3.Font = null;
            this.Label3.Name = "Label3";
            // 
            // Label4
            // 
            this.Label4.AccessibleDescription = null;
            this.Label4.AccessibleName = null;
            resources.ApplyResources(this.Label4, "Label4");
            this.Label4.Font = null;
            this.Label4.Name = "Label4";
            // 
            // Label5
            // 
            this.Label5.AccessibleDescription = null;
            this.Label5.AccessibleName = null;
            resources.ApplyResources(this.Label5, "Label5");
            this.Label5.Font = null;
            this.Label5.Name = "Label5";
            // 
            // Step2
            // 
            this.Step2.AccessibleDescription = null;
            this.Step2.AccessibleName = null;
            resources.ApplyResources(this.Step2, "Step2");
            this.Step2.BackgroundImage = null;
            this.Step2.Controls.Add(this.Label19);
            this.Step2.Controls.Add(this.Link);
            this.Step2.Controls.Add(this.Label18);
            this.Step2.Controls.Add(this.radioButtonNo);
            this.Step2.Controls.Add(this.radioButtonYes);
            this.Step2.Controls.Add(this.Label17);
            this.Step2.Controls.Add(this.Label16);
            this.Step2.Controls.Add(this.Label15);
            this.Step2.Controls.Add(this.Label14);
            this.Step2.Controls.Add(this.Label13);
            this.Step2.Controls.Add(this.Label12);
            this.Step2.Font = null;
            this.Step2.Name = "Step2";
            // 
            // Label19
            // 
            this.Label19.AccessibleDescription = null;
            this.Label19.AccessibleName = null;
            resources.ApplyResources(this.Label19, "Label19");
            this.Label19.Font = null;
            this.Label19.Name = "Label19";
            // 
            // Link
            // 
            this.Link.AccessibleDescription = null;
            this.Link.AccessibleName = null;
            resources.ApplyResources(this.Link, "Link");
            this.Link.LinkColor = System.Drawing.SystemColors.Highlight;
            this.Link.Name = "Link";
            this.Link.TabStop = true;
            this.Link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_LinkClicked);
            // 
            // Label18
            // 
            this.Label18.AccessibleDescription = null;
            this.Label18.AccessibleName = null;
            resources.ApplyResources(this.Label18, "Label18");
            this.Label18.Font = null;
            this.Label18.Name = "Label18";
            // 
            // radioButtonNo
            // 
            this.radioButtonNo.AccessibleDescription = null;
            this.radioButtonNo.AccessibleName = null;
            resources.ApplyResources(this.radioButtonNo, "radioButtonNo");
            this.radioButtonNo.BackgroundImage = null;
            this.radioButtonNo.Font = null;
            this.radioButtonNo.Name = "radioButtonNo";
            this.radioButtonNo.UseVisualStyleBackColor = true;
            // 
            // radioButtonYes
            // 
            this.radioButtonYes.AccessibleDescription = null;
            this.radioButtonYes.AccessibleName = null;
            resources.ApplyResources(this.radioButtonYes, "radioButtonYes");
            this.radioButtonYes.BackgroundImage = null;
            this.radioButtonYes.Checked = true;
            this.radioButtonYes.Font = null;
            this.radioButtonYes.Name = "radioButtonYes";
            this.radioButtonYes.TabStop = true;
            this.radioButtonYes.UseVisualStyleBackColor = true;
            // 
            // Label17
            // 
            this.Label17.AccessibleDescription = null;
            this.Label17.AccessibleName = null;
            resources.ApplyResources(this.Label17, "Label17");
            this.Label17.Font = null;
            this.Label17.Name = "Label17";
            // 
            // Label16
            // 
            this.Label16.AccessibleDescription = null;
            this.Label16.AccessibleName = null;
            resources.ApplyResources(this.Label16, "Label16");
            this.Label16.Name = "Label16";
            // 
            // Label15
            // 
            this.Label15.AccessibleDescription = null;
            this.Label15.AccessibleName = null;
            resources.ApplyResources(this.Label15, "Label15");
            this.Label15.Font = null;
            this.Label15.Name = "Label15";
            // 
            // Label14
            // 
            this.Label14.AccessibleDescription = null;
            this.Label14.AccessibleName = null;
            resources.ApplyResources(this.Label14, "Label14");
            this.Label14.Font = null;
            this.Label14.Name = "Label14";
            // 
            // Label13
            // 
            this.Label13.AccessibleDescription = null;
            this.Label13.AccessibleName = null;
            resources.ApplyResources(this.Label13, "Label13");
            this.Label13.Font = null;
            this.Label13.Name = "Label13";
            // 
            // Label12
            // 
            this.Label12.AccessibleDescription = null;
            this.Label12.AccessibleName = null;
            resources.ApplyResources(this.Label12, "Label12");
            this.Label12.Name = "Label12";
            // 
            // Step3
            // 
            this.Step3.AccessibleDescription = null;
            this.Step3.AccessibleName = null;
            resources.ApplyResources(this.Step3, "Step3");
            this.Step3.BackgroundImage = null;
            this.Step3.Controls.Add(this.Label21);
            this.Step3.Controls.Add(this.txtUrl);
            this.Step3.Controls.Add(this.txtEmail);
            this.Step3.Controls.Add(this.txtTelelphone);
            this.Step3.Controls.Add(this.txtOrganization);
            this.Step3.Controls.Add(this.txtLastName);
            this.Step3.Controls.Add(this.txtFirstName);
            this.Step3.Controls.Add(this.Label28);
            this.Step3.Controls.Add(this.Label27);
            this.Step3.Controls.Add(this.Label26);
            this.Step3.Controls.Add(this.Label23);
            this.Step3.Controls.Add(this.Label22);
            this.Step3.Controls.Add(this.Label20);
            this.Step3.Controls.Add(this.label24);
            this.Step3.Controls.Add(this.label25);
            this.Step3.Controls.Add(this.label29);
            this.Step3.Font = null;
            this.Step3.Name = "Step3";
            // 
            // Label21
            // 
            this.Label21.AccessibleDescription = null;
            this.Label21.AccessibleName = null;
            resources.ApplyResources(this.Label21, "Label21");
            this.Label21.Font = null;
            this.Label21.Name = "Label21";
            // 
            // txtUrl
            // 
            this.txtUrl.AccessibleDescription = null;
            this.txtUrl.AccessibleName = null;
            resources.ApplyResources(this.txtUrl, "txtUrl");
            this.txtUrl.BackgroundImage = null;
            this.txtUrl.Font = null;
            this.txtUrl.Name = "txtUrl";
            // 
            // txtEmail
            // 
            this.txtEmail.AccessibleDescription = null;
            this.txtEmail.AccessibleName = null;
            resources.ApplyResources(this.txtEmail, "txtEmail");
            this.txtEmail.BackgroundImage = null;
            this.txtEmail.Font = null;
            this.txtEmail.Name = "txtEmail";
            // 
            // txtTelelphone
            // 
            this.txtTelelphone.AccessibleDescription = null;
            this.txtTelelphone.AccessibleName = null;
            resources.ApplyResources(this.txtTelelphone, "txtTelelphone");
            this.txtTelelphone.BackgroundImage = null;
            this.txtTelelphone.Font = null;
            this.txtTelelphone.Name = "txtTelelphone";
            // 
            // txtOrganization
            // 
            this.txtOrganization.AccessibleDescription = null;
            this.txtOrganization.AccessibleName = null;
            resources.ApplyResources(this.txtOrganization, "txtOrganization");
            this.txtOrganization.BackgroundImage = null;
            this.txtOrganization.Font = null;
            this.txtOrganization.Name = "txtOrganization";
            // 
            // txtLastName
            // 
            this.txtLastName.AccessibleDescription = null;
            this.txtLastName.AccessibleName = null;
            resources.ApplyResources(this.txtLastName, "txtLastName");
            this.txtLastName.BackgroundImage = null;
            this.txtLastName.Font = null;
            this.txtLastName.Name = "txtLastName";
            // 
            // txtFirstName
            // 
            this.txtFirstName.AccessibleDescription = null;
            this.txtFirstName.AccessibleName = null;
            resources.ApplyResources(this.txtFirstName, "txtFirstName");
            this.txtFirstName.BackgroundImage = null;
            this.txtFirstName.Font = null;
            this.txtFirstName.Name = "txtFirstName";
            // 
            // Label28
            // 
            this.Label28.AccessibleDescription = null;
            this.Label28.AccessibleName = null;
            resources.ApplyResources(this.Label28, "Label28");
            this.Label28.Font = null;
            this.Label28.Name = "Label28";
            // 
            // Label27
            // 
            this.Label27.AccessibleDescription = null;
            this.Label27.AccessibleName = null;
            resources.ApplyResources(this.Label27, "Label27");
            this.Label27.Font = null;
            this.Label27.Name = "Label27";
            // 
            // Label26
            // 
            this.Label26.AccessibleDescription = null;
            this.Label26.AccessibleName = null;
            resources.ApplyResources(this.Label26, "Label26");
            this.Label26.Font = null;
            this.Label26.Name = "Label26";
            // 
            // Label23
            // 
            this.Label23.AccessibleDescription = null;
            this.Label23.AccessibleName = null;
            resources.ApplyResources(this.Label23, "Label23");
            this.Label23.Font = null;
            this.Label23.Name = "Label23";
            // 
            // Label22
            // 
            this.Label22.AccessibleDescription = null;
            this.Label22.AccessibleName = null;
            resources.ApplyResources(this.Label22, "Label22");
            this.Label22.Font = null;
            this.Label22.Name = "Label22";
            // 
            // Label20
            // 
            this.Label20.AccessibleDescription = null;
            this.Label20.AccessibleName = null;
            resources.ApplyResources(this.Label20, "Label20");
            this.Label20.Name = "Label20";
            // 
            // label24
            // 
            this.label24.AccessibleDescription = null;
            this.label24.AccessibleName = null;
            resources.ApplyResources(this.label24, "label24");
            this.label24.BackColor = System.Drawing.Color.Transparent;
            this.label24.Font = null;
            this.label24.ForeColor = System.Drawing.Color.Red;
            this.label24.Name = "label24";
            // 
            // label25
            // 
            this.label25.AccessibleDescription = null;
            this.label25.AccessibleName = null;
            resources.ApplyResources(this.label25, "label25");
            this.label25.BackColor = System.Drawing.Color.Transparent;
            this.label25.Font = null;
            this.label25.ForeColor = System.Drawing.Color.Red;
            this.label25.Name = "label25";
            // 
            // label29
            // 
            this.label29.AccessibleDescription = null;
            this.label29.AccessibleName = null;
            resources.ApplyResources(this.label29, "label29");
            this.label29.BackColor = System.Drawing.Color.Transparent;
            this.label29.Font = null;
            this.label29.ForeColor = System.Drawing.Color.Red;
            this.label29.Name = "label29";
            // 
            // Step4
            // 
            this.Step4.AccessibleDescription = null;
            this.Step4.AccessibleName = null;
            resources.ApplyResources(this.Step4, "Step4");
            this.Step4.BackgroundImage = null;
            this.Step4.Controls.Add(this.Label34);
            this.Step4.Font = null;
            this.Step4.Name = "Step4";
            // 
            // Label34
            // 
            this.Label34.AccessibleDescription = null;
            this.Label34.AccessibleName = null;
            resources.ApplyResources(this.Label34, "Label34");
            this.Label34.Font = null;
            this.Label34.Name = "Label34";
            // 
            // CancelFormButton
            // 
            this.CancelFormButton.AccessibleDescription = null;
            this.CancelFormButton.AccessibleName = null;
            resources.ApplyResources(this.CancelFormButton, "CancelFormButton");
            this.CancelFormButton.BackgroundImage = null;
            this.CancelFormButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelFormButton.Font = null;
            this.CancelFormButton.Name = "CancelFormButton";
            this.CancelFormButton.UseVisualStyleBackColor = true;
            this.CancelFormButton.Click += new System.EventHandler(this.CancelFormButton_Click);
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackgroundImage = null;
            this.panel1.Controls.Add(this.Step2);
            this.panel1.Controls.Add(this.Step1);
            this.panel1.Controls.Add(this.Step4);
            this.panel1.Controls.Add(this.Step3);
            this.panel1.Font = null;
            this.panel1.Name = "panel1";
            // 
            // frmActiveMain
            // 
            this.AcceptButton = this.btnNext;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.CancelFormButton;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.CancelFormButton);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnSkip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmActiveMain";
            this.Load += new System.EventHandler(this.frmActiveMain_Load);
            this.Shown += new System.EventHandler(this.frmActiveMain_Shown);
            this.Step1.ResumeLayout(false);
            this.Step1.PerformLayout();
            this.Step2.ResumeLayout(false);
            this.Step2.PerformLayout();
            this.Step3.ResumeLayout(false);
            this.Step3.PerformLayout();
            this.Step4.ResumeLayout(false);
            this.Step4.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnSkip;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Panel Step1;
        private System.Windows.Forms.TextBox txtSerialNo5;
        private System.Windows.Forms.TextBox txtSerialNo4;
        private System.Windows.Forms.TextBox txtSerialNo3;
        private System.Windows.Forms.TextBox txtSerialNo2;
        private System.Windows.Forms.TextBox txtSerialNo1;
        private System.Windows.Forms.Label lblProductKey;
        private System.Windows.Forms.Label Label1;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label4;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.Panel Step2;
        private System.Windows.Forms.Label Label12;
        private System.Windows.Forms.Label Label13;
        private System.Windows.Forms.Label Label14;
        private System.Windows.Forms.Label Label15;
        private System.Windows.Forms.Label Label16;
        private System.Windows.Forms.LinkLabel Link;
        private System.Windows.Forms.Label Label18;
        private System.Windows.Forms.RadioButton radioButtonNo;
        private System.Windows.Forms.RadioButton radioButtonYes;
        private System.Windows.Forms.Label Label17;
        private System.Windows.Forms.Label Label19;
        private System.Windows.Forms.Panel Step3;
        private System.Windows.Forms.Label Label20;
        private System.Windows.Forms.Label Label28;
        private System.Windows.Forms.Label Label27;
        private System.Windows.Forms.Label Label26;
        private System.Windows.Forms.Label Label23;
        private System.Windows.Forms.Label Label22;
        private System.Windows.Forms.Label Label21;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.TextBox txtTelelphone;
        private System.Windows.Forms.TextBox txtOrganization;
        private System.Windows.Forms.TextBox txtLastName;
        private System.Windows.Forms.TextBox txtFirstName;
        private System.Windows.Forms.Panel Step4;
        private System.Windows.Forms.Label Label34;
        private System.Windows.Forms.Label Label35;
        private System.Windows.Forms.Button CancelFormButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label24;
    }
}
