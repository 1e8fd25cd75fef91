/*
 * Builds a fixed-size dialog in code. It shows the localized statement read-only, with each "##"
 * in the message turned into a line break, plus one OK button. OK is both the accept and the
 * cancel button, so Enter, Escape and a click all close it with DialogResult.OK. The title uses
 * the same message id as the wizard's error boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenmeNex.GarneVo.Active
{
    /// <summary>
    /// Says what registration sends, opened from the wizard's statement link.
    /// </summary>
    public class frmStatement : Form
    {
        private TextBox txtStatement;
        private Button btnOK;

        public frmStatement()
        {
            this.txtStatement = new TextBox();
            this.btnOK = new Button();
            // Layout is suspended while the controls are set up and resumed without forcing a
            // layout pass.
            this.SuspendLayout();

            this.txtStatement.Multiline = true;
            this.txtStatement.ReadOnly = true;
            this.txtStatement.ScrollBars = ScrollBars.Vertical;
            this.txtStatement.TabStop = false;
            this.txtStatement.Location = new Point(12, 12);
            this.txtStatement.Size = new Size(416, 200);
            this.txtStatement.Name = "txtStatement";
            // The message is looked up in the thread's culture; an unknown id would show
            // "statement" itself.
            this.txtStatement.Text = Utils.GetMessage("statement").Replace("##", "\r\n");

            this.btnOK.Text = "OK";
            this.btnOK.Location = new Point(353, 222);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.DialogResult = DialogResult.OK;

            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(440, 257);
            this.Controls.Add(this.txtStatement);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "frmStatement";
            this.Text = Utils.GetMessage("60036");
            this.ResumeLayout(false);
        }
    }
}
