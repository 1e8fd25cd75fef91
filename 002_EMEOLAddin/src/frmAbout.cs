/*
 * Shows a fixed-size About dialog. On load it builds the information text from the product name
 * setting, two messages and the version, and shows the user and company in a read-only box. The
 * license link opens a license dialog modally. Both handlers report errors through Utils.ShowError
 * instead of letting them propagate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using EMEClassLibrary;

namespace EMEOLAddin
{
    class frmAbout : Form
    {
        private System.ComponentModel.IContainer components;
        private PictureBox GarneVoPictureBox;
        private Label InfomationLabel;
        private Label BelongToLabel;
        private TextBox BelongToTextBox;
        private LinkLabel LicenseLinkLabel;
        private Label label4;
        private Label ContainAttachmentsLineLabel;
        private Label Waringlabel;
        private Button OKButton;

        public frmAbout()
        {
            InitializeComponent();

            this.AcceptButton = this.OKButton;

            // Setting DialogResult here lets Enter or a click on OK close the modal dialog with an
            // OK result, since the designer code does not set it.
            this.AcceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void frmAbout_Load(System.Object sender, System.EventArgs e)
        {
            try
            {
                this.InfomationLabel.Text = Utils.GetApplicationSetting("productName") + " " + PublicFunction.GetMessage("message001") + " " + PublicFunction.GetVersion() + Environment.NewLine + PublicFunction.GetMessage("message002");

                this.BelongToTextBox.Text = Utils.GetUserNameAndCompany();
                this.OKButton.Select();
            }
            catch (Exception exc)
            {
                Utils.ShowError(exc);
            }
        }

       

        private void LicenseLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The using block disposes the license form after ShowDialog returns, because a
                // form shown modally is not disposed when it closes.
                using (frmLicense frmlicense = new frmLicense())
                {
                    frmlicense.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                Utils.ShowError(exc);
            }
        }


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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAbout));
            this.GarneVoPictureBox = new System.Windows.Forms.PictureBox();
            this.InfomationLabel = new System.Windows.Forms.Label();
            this.BelongToLabel = new System.Windows.Forms.Label();
            this.BelongToTextBox = new System.Windows.Forms.TextBox();
            this.LicenseLinkLabel = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.ContainAttachmentsLineLabel = new System.Windows.Forms.Label();
            this.Waringlabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.GarneVoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // GarneVoPictureBox
            // 
            resources.ApplyResources(this.GarneVoPictureBox, "GarneVoPictureBox");
            this.GarneVoPictureBox.Image = global::EMEOLAddin.Properties.Resources.EEM;
            this.GarneVoPictureBox.Name = "GarneVoPictureBox";
            this.GarneVoPictureBox.TabStop = false;
            // 
            // InfomationLabel
            // 
            resources.ApplyResources(this.InfomationLabel, "InfomationLabel");
            this.InfomationLabel.Name = "InfomationLabel";
            // 
            // BelongToLabel
            // 
            resources.ApplyResources(this.BelongToLabel, "BelongToLabel");
            this.BelongToLabel.Name = "BelongToLabel";
            // 
            // BelongToTextBox
            // 
            this.BelongToTextBox.BackColor = System.Drawing.SystemColors.ButtonFace;
            resources.ApplyResources(this.BelongToTextBox, "BelongToTextBox");
            this.BelongToTextBox.Name = "BelongToTextBox";
            this.BelongToTextBox.ReadOnly = true;
            // 
            // LicenseLinkLabel
            // 
            resources.ApplyResources(this.LicenseLinkLabel, "LicenseLinkLabel");
            this.LicenseLinkLabel.Name = "LicenseLinkLabel";
            this.LicenseLinkLabel.TabStop = true;
            this.LicenseLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LicenseLinkLabel_LinkClicked);
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.SystemColors.HighlightText;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // ContainAttachmentsLineLabel
            // 
            this.ContainAttachmentsLineLabel.BackColor = System.Drawing.SystemColors.InactiveBorder;
            resources.ApplyResources(this.ContainAttachmentsLineLabel, "ContainAttachmentsLineLabel");
            this.ContainAttachmentsLineLabel.Name = "ContainAttachmentsLineLabel";
            // 
            // Waringlabel
            // 
            resources.ApplyResources(this.Waringlabel, "Waringlabel");
            this.Waringlabel.Name = "Waringlabel";
            // 
            // OKButton
            // 
            resources.ApplyResources(this.OKButton, "OKButton");
            this.OKButton.Name = "OKButton";
            this.OKButton.UseVisualStyleBackColor = true;
            // 
            // frmAbout
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.Waringlabel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ContainAttachmentsLineLabel);
            this.Controls.Add(this.LicenseLinkLabel);
            this.Controls.Add(this.BelongToTextBox);
            this.Controls.Add(this.BelongToLabel);
            this.Controls.Add(this.InfomationLabel);
            this.Controls.Add(this.GarneVoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAbout";
            this.Load += new System.EventHandler(this.frmAbout_Load);
            ((System.ComponentModel.ISupportInitialize)(this.GarneVoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
