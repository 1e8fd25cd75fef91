using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DevComponents.AdvTree;
using Microsoft.Office.Interop.Excel;

namespace ReplyEmailsExcelAddin
{
    /// <summary>
    /// Lists the participants of an exported workbook. The user chooses whom to reply to, may
    /// give someone a new address and a default text, and sends: one reply per chosen row, with
    /// the row's own text (column I) or the default text.
    /// </summary>
    internal class frmParticipants : System.Windows.Forms.Form
    {
        /// <summary>
        /// Index of the last-mail column, the only column sorted as dates.
        /// </summary>
        private const int DateColumn = 4;

        private readonly Workbook workbook;
        private readonly XmlDocument participantAndEmailMap;
        private readonly List<Participant> participants;
        private readonly AdvTree tree = new AdvTree();
        private readonly TextBox txtDefaultContent = new TextBox();
        /// <summary>
        /// -1 means no column is sorted yet, so the first click on any column sorts ascending.
        /// </summary>
        private int sortColumn = -1;
        private bool sortAscending;

        private frmProgressBar progressBar;
        /// <summary>
        /// Reset before each send; if still null afterwards, no complete event arrived.
        /// </summary>
        private SendEmailCompleteEventArgs totals;
        /// <summary>
        /// Set by the progress window's count event. Any value of 0 or more makes the report show
        /// Message_0005 instead of the totals.
        /// </summary>
        private int cancelledAt = -1;

        public frmParticipants(Workbook workbook, XmlDocument participantAndEmailMap, XmlDocument participantMap)
        {
            this.workbook = workbook;
            this.participantAndEmailMap = participantAndEmailMap;
            // Reading happens in the constructor, so every sheet is walked before the form
            // appears.
            participants = Participants.Read(workbook, participantMap);

            Text = Utils.GetMessage("Message_0002");
            ClientSize = new Size(760, 460);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;

            tree.SetBounds(12, 12, 736, 290);
            tree.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            foreach (string column in new[] { "ColumnAlias", "ColumnAddress", "ColumnNewAddress", "ColumnRole", "ColumnLastMail", "ColumnMails" })
            {
                // Both address columns are 150 wide, last mail is 120 and the rest are 100.
                tree.Columns.Add(new DevComponents.AdvTree.ColumnHeader(Utils.GetMessage(column)) { Width = column == "ColumnAddress" || column == "ColumnNewAddress" ? 150 : column == "ColumnLastMail" ? 120 : 100 });
            }
            foreach (Participant p in participants)
            {
                Node node = new Node();
                node.Tag = p;
                // Empty when none of the participant's rows had a readable date.
                string lastMail = p.LastMail.HasValue ? p.LastMail.Value.ToString("yyyy-MM-dd HH:mm") : "";
                string role = string.Join(", ", new[] { p.From ? "From" : null, p.To ? "To" : null, p.CC ? "CC" : null }.Where(r => r != null));
                foreach (string text in new[] { p.Alias, p.Address, "", role, lastMail, p.Rows.Count.ToString() })
                {
                    node.Cells.Add(new Cell(text) { TagString = text });
                }
                // Only the new-address cell can be edited; btnSend_Click reads it back.
                node.Cells[2].Editable = true;
                // The count's TagString is zero-padded to six digits (7 gives "000007") while its
                // shown text stays "7". Every other cell's tag equals its text.
                node.Cells[5].TagString = p.Rows.Count.ToString("D6");
                tree.Nodes.Add(node);
            }
            tree.RefreshItems();
            tree.ColumnHeaderMouseUp += tree_ColumnHeaderMouseUp;

            Label lblDefaultContent = new Label { Text = Utils.GetMessage("DefaultContent"), AutoSize = true, Location = new Point(12, 312) };
            txtDefaultContent.Multiline = true;
            txtDefaultContent.ScrollBars = ScrollBars.Vertical;
            txtDefaultContent.SetBounds(12, 332, 736, 80);
            txtDefaultContent.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            lblDefaultContent.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;

            Button btnSend = new Button { Text = Utils.GetMessage("Send"), Size = new Size(85, 27), Location = new Point(572, 422), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            Button btnCancel = new Button { Text = Utils.GetMessage("Cancel"), Size = new Size(85, 27), Location = new Point(663, 422), Anchor = AnchorStyles.Right | AnchorStyles.Bottom, DialogResult = DialogResult.Cancel };
            btnSend.Click += btnSend_Click;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { tree, lblDefaultContent, txtDefaultContent, btnSend, btnCancel });
        }

        /// <summary>
        /// Opens the dialog for a workbook made by the export; says so when it was not.
        /// </summary>
        public static void ShowFor(Workbook workbook)
        {
            // Empty Keywords, or no map file in the workbook's folder, leads to the warning and no
            // dialog.
            XmlDocument map = string.IsNullOrEmpty(workbook.Keywords) ? null : Participants.LoadMap(Participants.MapFolder(workbook) + "\\ParticipantAndEmailMap.xml");
            if (map == null)
            {
                MessageBox.Show(Utils.GetMessage("Message_0003"), Utils.GetMessage("Message_0002"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // This map lies directly in the save folder and may be absent, giving null.
            XmlDocument participantMap = Participants.LoadMap(EMEClassLibrary.Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml");
            using (frmParticipants form = new frmParticipants(workbook, map, participantMap))
            {
                // Modal; the form is disposed once the dialog closes.
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Sorts by the clicked column; a second click on it reverses the order.
        /// </summary>
        private void tree_ColumnHeaderMouseUp(object sender, MouseEventArgs e)
        {
            int column = tree.Columns.IndexOf((DevComponents.AdvTree.ColumnHeader)sender);
            // A new column sorts ascending and the same column flips the order. For example,
            // clicks on 1, 1, 3 give ascending, descending, ascending.
            sortAscending = column == sortColumn ? !sortAscending : true;
            sortColumn = column;
            tree.Nodes.Sort(new AdvTreeItemComparer(column, sortAscending, column == DateColumn ? Utils.ColumnType.DateTime : Utils.ColumnType.Text));
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Copies each node's check state and edited address into the shared Participant
            // objects; a null cell text becomes "".
            foreach (Node node in tree.Nodes)
            {
                Participant p = (Participant)node.Tag;
                p.Chosen = node.Checked;
                p.NewAddress = node.Cells[2].Text ?? "";
            }
            // With nobody checked, an information box is shown and nothing is sent.
            if (!participants.Any(p => p.Chosen))
            {
                MessageBox.Show(Utils.GetMessage("Message_0006"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            XmlDocument participantDoc = Participants.ToDocument(participants);
            // The default text is HTML-encoded and its line breaks become <br>. For example,
            // "a<b\r\nc" becomes "a&lt;b<br>c".
            string defaultContent = WebUtility.HtmlEncode(txtDefaultContent.Text).Replace("\r\n", "<br>").Replace("\n", "<br>");
            RepliedEmails repliedEmails = new RepliedEmails();
            // Runs on the UI thread before the worker starts.
            repliedEmails.ResetErrorRows(workbook);
            // ReplyEmails runs on the worker thread, so these handlers pass their window changes
            // through OnProgress.
            repliedEmails.SendEmailStartEventHandler += (s, args) => OnProgress(() => progressBar.Max = args.Count);
            repliedEmails.SendEmailStepEventHandler += (s, args) => OnProgress(() =>
            {
                progressBar.Value = args.Index;
                progressBar.Title = args.Subject;
                progressBar.Progress = args.Index + "/" + args.Count;
            });
            repliedEmails.SendEmailCompleteEventHandler += (s, args) =>
            {
                // Written on the worker's side and read only after ShowDialog returns.
                totals = args;
                // Closing the progress window ends its ShowDialog, and btnSend_Click then
                // continues.
                OnProgress(() => progressBar.Close());
            };

            Thread thread = new Thread(() =>
            {
                try
                {
                    repliedEmails.ReplyEmails(participantDoc, participantAndEmailMap, defaultContent, workbook);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    OnProgress(() => MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error));
                }
            });
            // A background thread, so an unfinished send does not keep the process alive.
            thread.IsBackground = true;
            // Results from an earlier send are cleared before the window opens.
            totals = null;
            cancelledAt = -1;
            progressBar = new frmProgressBar(thread);
            progressBar.IsSendEmail = true;
            progressBar.Text = Utils.GetMessage("Message_0007");
            progressBar.SendEmailCountEventHandler += (s, args) => cancelledAt = args.Count;
            // The worker starts only once the window is shown, so its handle exists and OnProgress
            // does not drop the first updates.
            progressBar.Shown += (s, args) => thread.Start();
            // Blocks here until the progress window closes.
            progressBar.ShowDialog(this);

            // A cancel count takes precedence over the totals; with neither, no summary is shown.
            if (cancelledAt >= 0)
            {
                MessageBox.Show(String.Format(Utils.GetMessage("Message_0005"), cancelledAt), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (totals != null)
            {
                MessageBox.Show(String.Format(Utils.GetMessage("Message_0004"), totals.SuccessfullTotal, totals.FailedTotal), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Runs a change of the progress window on its thread, if it is still open.
        /// </summary>
        private void OnProgress(Action action)
        {
            // Changes are dropped before the window's handle exists or after it is disposed.
            // BeginInvoke queues the action without waiting, so the worker does not block on the
            // UI.
            if (progressBar != null && progressBar.IsHandleCreated && !progressBar.IsDisposed)
            {
                progressBar.BeginInvoke(action);
            }
        }
    }
}
