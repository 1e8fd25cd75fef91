/*
 * Dialog that shows a title, a progress text and a bar for a long run done on another thread, with
 * a Cancel button that stops that thread. The caller sets Max, then updates Value, Title and
 * Progress as the work proceeds. Cancel closes the form and aborts the thread given to the
 * constructor. When IsSendEmail is set, Cancel also reports the bar's current value through
 * SendEmailCountEventHandler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace ReplyEmailsExcelAddin
{
	internal class frmProgressBar : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblProgress;

		/// <summary>
		/// Worker thread handed in by the constructor; it is null with the parameterless
		/// constructor, and then Cancel only closes the form.
		/// </summary>
		private Thread thread = null;
		private bool isSendEmail = false;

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProgressBar));
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lblTitle = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblProgress = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.Name = "progressBar";
			// 
			// lblTitle
			// 
			resources.ApplyResources(this.lblTitle, "lblTitle");
			this.lblTitle.Name = "lblTitle";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblProgress
			// 
			resources.ApplyResources(this.lblProgress, "lblProgress");
			this.lblProgress.Name = "lblProgress";
			// 
			// frmProgressBar
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmProgressBar";
			this.ShowIcon = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmProgressBar_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion

		public event EventHandler<SendEmailEventArgs> SendEmailCountEventHandler;
		public frmProgressBar()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public frmProgressBar(Thread currentThread)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			thread = currentThread;
		}

		public bool IsSendEmail
		{
			get { return isSendEmail; }
			set { isSendEmail = value; }
		}

		public int Value
		{
			get
			{
				return progressBar.Value;
			}
			// Values above Maximum are clamped, e.g. 120 with Max 100 shows 100. Values below the
			// bar's Minimum are not clamped, and ProgressBar rejects them with an exception.
			set
			{
				if(value > progressBar.Maximum) 
				{ 
					value = progressBar.Maximum; 
				}
				progressBar.Value = value;
			}
		}

		public int Max
		{
			get
			{
				return progressBar.Maximum;
			}
			set 
			{
				progressBar.Maximum = value;
			}
		}

		public string Title
		{
			get
			{
				return lblTitle.Text;
			}
			set
			{
				lblTitle.Text = value;
			}
		}

		public string Progress
		{
			get
			{
				return lblProgress.Text;
			}
			set
			{
				lblProgress.Text = value;
			}
		}

		private void frmProgressBar_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
		}

		/// <summary>
		/// Reports the bar's value as Count in a count-only event; without a subscriber the call
		/// throws, and btnCancel_Click swallows that.
		/// </summary>
		private void OnSendEmailCountRaise()
		{
			try
			{
				SendEmailEventArgs args = new SendEmailEventArgs(progressBar.Value);
				EventHandler<SendEmailEventArgs> handler = this.SendEmailCountEventHandler;
				handler(this, args);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Closes the form first, then stops the worker. Only a thread in exactly the Running state
		/// is suspended before the abort. Any error here, including one from the count event, is
		/// swallowed, so Cancel never throws.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				Close();
				if(thread != null && thread.IsAlive)
				{
					if(thread.ThreadState == System.Threading.ThreadState.Running)
					{
						thread.Suspend();
					}
					try
					{
						thread.Abort();
					}
					catch (ThreadStateException)
					{
						// A suspended thread takes the abort once it is resumed.
						thread.Resume();
					}
				}
				if(IsSendEmail)
				{
					OnSendEmailCountRaise();
				}
			}
			catch
			{
			}
		}
	}
}
