/*
 * Shows license text in a read-only box, with an OK button and a Print button. Print opens a print
 * dialog and then prints the box's lines page by page. PrintPage runs once per page, and
 * printLineIndex carries the next line to print from one call to the next.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using EMEClassLibrary;
using static EMEClassLibrary.Enums;


namespace EMEOLAddin
{
	/// <summary>
	/// Form hiển thị nội dung license
	/// </summary>
	internal class frmLicense : Form
	{
    #region Windows Form Designer generated code

		public PrintDocument PrintDocument;

		public frmLicense()
		{
			InitializeComponent();
			// OK is the accept button, and its DialogResult is OK, so Enter or a click closes the
			// dialog with OK.
			this.AcceptButton = OKButton;
			this.AcceptButton.DialogResult = DialogResult.OK;  			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private System.Windows.Forms.TextBox LcienseTextBox;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button PrintButton;
		private System.Windows.Forms.PrintDialog PrintDialog;
    private System.ComponentModel.IContainer components;
	
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLicense));
      this.LcienseTextBox = new System.Windows.Forms.TextBox();
      this.OKButton = new System.Windows.Forms.Button();
      this.PrintButton = new System.Windows.Forms.Button();
      this.PrintDialog = new System.Windows.Forms.PrintDialog();
      this.PrintDocument = new System.Drawing.Printing.PrintDocument();
      this.SuspendLayout();
      // 
      // LcienseTextBox
      // 
      this.LcienseTextBox.AccessibleDescription = null;
      this.LcienseTextBox.AccessibleName = null;
      resources.ApplyResources(this.LcienseTextBox, "LcienseTextBox");
      this.LcienseTextBox.BackColor = System.Drawing.SystemColors.ButtonFace;
      this.LcienseTextBox.BackgroundImage = null;
      this.LcienseTextBox.Font = null;
      this.LcienseTextBox.Name = "LcienseTextBox";
      this.LcienseTextBox.ReadOnly = true;
      // 
      // OKButton
      // 
      this.OKButton.AccessibleDescription = null;
      this.OKButton.AccessibleName = null;
      resources.ApplyResources(this.OKButton, "OKButton");
      this.OKButton.BackgroundImage = null;
      this.OKButton.Font = null;
      this.OKButton.Name = "OKButton";
      this.OKButton.UseVisualStyleBackColor = true;
      // 
      // PrintButton
      // 
      this.PrintButton.AccessibleDescription = null;
      this.PrintButton.AccessibleName = null;
      resources.ApplyResources(this.PrintButton, "PrintButton");
      this.PrintButton.BackgroundImage = null;
      this.PrintButton.Font = null;
      this.PrintButton.Name = "PrintButton";
      this.PrintButton.UseVisualStyleBackColor = true;
      this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
      // 
      // PrintDialog
      // 
      this.PrintDialog.Document = this.PrintDocument;
      this.PrintDialog.UseEXDialog = true;
      // 
      // PrintDocument
      // 
      this.PrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.PrintDocument_PrintPage);
      // 
      // frmLicense
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.Controls.Add(this.PrintButton);
      this.Controls.Add(this.OKButton);
      this.Controls.Add(this.LcienseTextBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = null;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmLicense";
      this.Load += new System.EventHandler(this.frmLicense_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
		}
    #endregion

		#region event

		/// <summary>
		/// Kept across PrintPage calls so each page starts where the last one stopped.
		/// </summary>
		private int printLineIndex = 0;

		/// <summary>
		/// Set focus to OKButton contrl
		/// </summary>
		private void frmLicense_Load(object sender, System.EventArgs e)
		{
			try
			{
				OKButton.Select();      
			}
			catch(Exception ex)
			{
				Utils.ShowError(ex);			
			}
		}

		/// <summary>
		/// Print 
		/// </summary>
		private void PrintButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (PrintDialog.ShowDialog() == DialogResult.OK)			
				{						
					PrintDocument.Print();				
				}					
			}
			catch(Exception ex)
			{
				Utils.ShowError(ex);			
			}
		}
		
		/// <summary>
		/// Hàm bắt sự kiện in
		/// </summary>
		private void PrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			try
			{
				int i= 0;
				Graphics g = e.Graphics;
				// The height of one text line in the printer's units. The number of lines that fit is
				// the margin height divided by it, e.g. 900 / 18 = 50 lines per page.
				float lineHeight = LcienseTextBox.Font.GetHeight(g); 
				int j;
				Rectangle r = e.MarginBounds;
				// The number of lines per page is the margin height divided by the line height.
				// For example, 120 lines at 50 lines per page print as 50, 50 and 20.
				for(j = (int)(r.Height / lineHeight); i < j && printLineIndex < LcienseTextBox.Lines.Length; i++, printLineIndex++) 
				{
					// Each line is placed one line height below the one before it, starting at the
					// top margin.
					g.DrawString(LcienseTextBox.Lines[printLineIndex], LcienseTextBox.Font, Brushes.Black, e.MarginBounds.X, e.MarginBounds.Y + (lineHeight * i)) ;
				}		
				if (printLineIndex < LcienseTextBox.Lines.Length) 
				{
					e.HasMorePages = true;
				}
				else
				{
					e.HasMorePages = false;
					// Reset after the last page so that the next print starts from the first line
					// again.
					printLineIndex = 0;      
				}
			}
			catch
			{
				throw;
			}
		}

		#endregion	
	}
}
