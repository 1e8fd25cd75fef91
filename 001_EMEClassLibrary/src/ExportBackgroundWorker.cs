/*
 * Runs one mail export or append on a worker thread, after its settings are gathered on the UI
 * thread. Start keeps the selection, mode, added-row text and working folder in fields and gets a
 * dialog result, either from the user or from registry settings. It then shows the progress
 * dialog, registers it as Utils.invokeMethod and calls RunWorkerAsync. DoWork passes those fields
 * to ExportMail.Export or Append according to the type of the selection. ProgressChanged and
 * RunWorkerCompleted drive the dialog, and the completed handler also reports any error.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EMEClassLibrary
{
    /// <summary>
    /// Runs one export or append in the background. The dialogs come first, on the UI thread:
    /// the export dialog (or the saved method and order) for an export, the choice of workbook
    /// for an append. A progress dialog with Cancel follows the work, and Utils.ExortStarting is
    /// cleared however the export ends.
    /// </summary>
    internal class ExportBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Holds either an Outlook Selection or an ArrayList of items; DoWork tells them apart with
        /// an "as" test and casts anything else to ArrayList.
        /// </summary>
        private object selection;
        private Enums.ExportMode exportMode;
        /// <summary>
        /// Null or empty makes isActived true in DoWork, and that flag is passed only on the
        /// Outlook-selection path.
        /// </summary>
        private string messageAddRow;
        private string workingFolder;
        /// <summary>
        /// Only one of these two results is filled per run, chosen by IsAppend in Start.
        /// </summary>
        private Utils.ExportDialogResult exportDialogResult;
        private Utils.AppendDialogResult appendDialogResult;
        /// <summary>
        /// Created in Start before the worker runs, and used afterwards by the ProgressChanged and
        /// RunWorkerCompleted handlers.
        /// </summary>
        private ProgressDialog progressDialog;

        public ExportBackgroundWorker()
        {
            // ReportProgress and CancelAsync throw InvalidOperationException unless these are set;
            // the Cancel button depends on the second.
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += ExportBackgroundWorker_DoWork;
            ProgressChanged += ExportBackgroundWorker_ProgressChanged;
            RunWorkerCompleted += ExportBackgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Exports or appends the mails selected in Outlook's explorer.
        /// </summary>
        public void DoExport(Enums.ExportMode mode, string messageAddRow, string workingFolder, string storeID, Enums.EmailType emailType)
        {
            try
            {
                Start(new Microsoft.Office.Interop.Outlook.Application().ActiveExplorer().Selection, mode, messageAddRow, workingFolder, storeID);
            }
            catch
            {
                Utils.ExortStarting = false;
                throw;
            }
        }

        /// <summary>
        /// Exports or appends the given items (the mail of a mail window).
        /// </summary>
        public void DoExport(ArrayList selection, Enums.ExportMode mode, string messageAddRow, string storeID, string workingFolder)
        {
            try
            {
                // This overload takes storeID before workingFolder, the reverse of the other
                // overload, while Start keeps a single fixed order.
                Start(selection, mode, messageAddRow, workingFolder, storeID);
            }
            catch
            {
                // The flag is cleared before rethrowing, so a failed start does not block the next
                // export and the caller still sees the error.
                Utils.ExortStarting = false;
                throw;
            }
        }

        private void Start(object selection, Enums.ExportMode mode, string messageAddRow, string workingFolder, string storeID)
        {
            this.selection = selection;
            this.exportMode = mode;
            this.messageAddRow = messageAddRow;
            this.workingFolder = workingFolder;

            if (IsAppend)
            {
                appendDialogResult = ChooseWorkbook();
                if (appendDialogResult.DialogResult != DialogResult.OK)
                {
                    // A cancelled or refused workbook choice ends here, before any progress dialog
                    // or worker exists.
                    Utils.ExortStarting = false;
                    return;
                }
            }
            else if (Utils.GetEmailExportDefaultFlag())
            {
                exportDialogResult = new frmOptions(mode).MyShowDialog(messageAddRow);
                if (exportDialogResult.DialogResult != DialogResult.OK)
                {
                    Utils.ExortStarting = false;
                    return;
                }
            }
            else
            {
                exportDialogResult = new Utils.ExportDialogResult();
                // The registry keeps a REG_DWORD that comes back as a boxed Int32, and it is
                // narrowed to Int16 here; without a stored value it is OneFilePerMail.
                exportDialogResult.ExportMode = Convert.ToInt16(Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "EmailExportMode", (int)Enums.EmailExportMode.OneFilePerMail));
                exportDialogResult.Order = Utils.GetDisplayOrder();
                exportDialogResult.DialogResult = DialogResult.OK;
            }

            // This order is required: the dialog and its handle must exist and be registered as
            // invokeMethod before RunWorkerAsync, because the worker's save dialogs are marshalled
            // through it.
            progressDialog = new ProgressDialog(this);
            progressDialog.Show();
            Utils.invokeMethod = progressDialog;

            Utils.ExportInfo info = new Utils.ExportInfo();
            info.StoreId = storeID;
            RunWorkerAsync(info);
        }

        private bool IsAppend
        {
            get { return exportMode == Enums.ExportMode.MailAppend || exportMode == Enums.ExportMode.ThreadAppend; }
        }

        /// <summary>
        /// Asks for the workbook to append to: one made by an export, not open elsewhere.
        /// </summary>
        private static Utils.AppendDialogResult ChooseWorkbook()
        {
            Utils.AppendDialogResult result = new Utils.AppendDialogResult();
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Utils.GetMessage("messageChooseWorkbook");
                dialog.Filter = "Excel (*.xls;*.csv)|*.xls;*.csv";
                dialog.InitialDirectory = Utils.GetExcelSaveFolder(false);
                result.DialogResult = dialog.ShowDialog();
                result.File = dialog.FileName;
            }
            // CheckTheFileIsOpened tries an exclusive open, and a failure turns the result into
            // Cancel, so Start returns without exporting.
            if (result.DialogResult == DialogResult.OK && Utils.CheckTheFileIsOpened(result.File))
            {
                MessageBox.Show(Utils.GetMessage("message021").Replace("#", result.File), Utils.GetMessage("warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                result.DialogResult = DialogResult.Cancel;
            }
            return result;
        }

        private void ExportBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Messages and dates follow the user's language in this thread too.
            Utils.SetCurrnetThreadCulture();
            bool isActived = string.IsNullOrEmpty(messageAddRow);
            Microsoft.Office.Interop.Outlook.Selection olSelection = selection as Microsoft.Office.Interop.Outlook.Selection;
            if (olSelection != null)
            {
                if (IsAppend)
                {
                    ExportMail.Append(this, e, olSelection, appendDialogResult, workingFolder, isActived);
                }
                else
                {
                    ExportMail.Export(this, e, olSelection, exportDialogResult, workingFolder, isActived);
                }
            }
            else if (IsAppend)
            {
                // A selection of another type throws InvalidCastException here; the worker passes
                // it to RunWorkerCompleted as e.Error.
                ExportMail.Append(this, e, (ArrayList)selection, appendDialogResult, workingFolder);
            }
            else
            {
                ExportMail.Export(this, e, (ArrayList)selection, exportDialogResult, workingFolder);
            }
        }

        private void ExportBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is null when the percent-only ReportProgress overload was used, and
            // ShowProgress then keeps the previous text.
            progressDialog.ShowProgress(e.ProgressPercentage, e.UserState as string[]);
        }

        private void ExportBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs whether the work finished, was cancelled or threw; cancellation is not told
            // apart from success here.
            Utils.ExortStarting = false;
            progressDialog.Close();
            if (e.Error != null)
            {
                Utils.ShowError(e.Error);
            }
        }

        /// <summary>
        /// Two lines of text (what is being done, how far), a bar and Cancel.
        /// </summary>
        private class ProgressDialog : Form
        {
            private readonly Label lblStatus = new Label();
            private readonly Label lblCounter = new Label();
            private readonly ProgressBar progressBar = new ProgressBar();
            private readonly Button btnCancel = new Button();

            public ProgressDialog(BackgroundWorker worker)
            {
                Text = Utils.GetMessage("messageProgressTitle");
                ClientSize = new Size(400, 122);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                lblStatus.SetBounds(12, 10, 376, 18);
                lblCounter.SetBounds(12, 30, 376, 18);
                progressBar.SetBounds(12, 52, 376, 20);
                btnCancel.SetBounds(313, 84, 75, 25);
                lblStatus.AutoEllipsis = true;
                btnCancel.Text = Utils.GetMessage("messageCancel");
                // Disabling the button makes CancelAsync a single request; the work loops must
                // poll CancellationPending for it to take effect.
                btnCancel.Click += (sender, e) =>
                {
                    btnCancel.Enabled = false;
                    worker.CancelAsync();
                };
                Controls.AddRange(new Control[] { lblStatus, lblCounter, progressBar, btnCancel });
                // The save dialogs are run through this window, so its handle must exist now.
                CreateControl();
                // Reading Handle forces the native window to be created while the form is still
                // hidden, which CreateControl alone does not do for an invisible control.
                IntPtr handle = Handle;
            }

            public void ShowProgress(int percent, string[] lines)
            {
                // The bar's default range is 0 to 100, and values outside it throw;
                // Utils.ReportProgress clamps to that range, for example 130 becomes 100.
                progressBar.Value = percent;
                if (lines != null)
                {
                    // Expects at least two entries, status then counter, as Utils.ReportProgress
                    // builds them.
                    lblStatus.Text = lines[0];
                    lblCounter.Text = lines[1];
                }
            }
        }
    }
}
