// Stand-in for Outlook's main window (the explorer): the mailbox's folders, the current folder's
// items with multi-select (the explorer's Selection), and the menu bar and toolbars of the
// explorer's command bars. Double-clicking a mail opens it in an inspector window; closing the
// window closes the explorer.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OfficeHost
{
    /// <summary>
    /// Picking a folder in the tree sets the explorer's current folder and refills the list:
    /// contacts as name and address, other folders as mails newest first, with To and Sent columns
    /// for the folder named Sent Items. Every change of the list's selection clears the explorer's
    /// Selection and adds the selected items' tags again. Add-ins load with the form and are shut
    /// down after the explorer's Close event on closing.
    /// </summary>
    internal class OutlookWindow : Form
    {
        private readonly Microsoft.Office.Interop.Outlook.Application outlook = new Microsoft.Office.Interop.Outlook.Application();
        private readonly ExplorerClass explorer;
        private readonly TreeView folders = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = true, HideSelection = false };
        private readonly StatusStrip status = new StatusStrip();
        private AddIns addIns;

        private OutlookWindow()
        {
            explorer = (ExplorerClass)outlook.ActiveExplorer();
            Size = new Size(1000, 640);
            StartPosition = FormStartPosition.CenterScreen;

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(folders);
            split.Panel2.Controls.Add(items);
            Controls.Add(split);
            status.Items.Add(new ToolStripStatusLabel());
            Controls.Add(status);
            explorer.CommandBars.Attach(this);

            MAPIFolder current = explorer.CurrentFolder;
            foreach (MAPIFolder folder in Mailbox.Current.Folders)
            {
                TreeNode node = folders.Nodes.Add(folder.Name);
                node.Tag = folder;
                if (folder == current)
                    folders.SelectedNode = node;
            }
            folders.AfterSelect += (s, e) => ShowFolder((MAPIFolder)e.Node.Tag);
            items.SelectedIndexChanged += (s, e) => Select();
            items.DoubleClick += (s, e) => Open();
            ShowFolder(current);

            Load += (s, e) =>
            {
                split.SplitterDistance = 180;
                addIns = new AddIns("Outlook", outlook);
            };
            FormClosing += (s, e) =>
            {
                explorer.Close();
                addIns.Shutdown();
            };
        }

        public static void Run(string mailbox)
        {
            Mailbox.Use(mailbox);
            System.Windows.Forms.Application.Run(new OutlookWindow());
        }

        private void ShowFolder(MAPIFolder folder)
        {
            explorer.CurrentFolder = folder;
            Text = folder.Name + " - " + Mailbox.Current.Name + " - Outlook";
            items.BeginUpdate();
            items.Items.Clear();
            items.Columns.Clear();
            if (folder.DefaultItemType == OlItemType.olContactItem)
            {
                items.Columns.Add("Full Name", 250);
                items.Columns.Add("E-mail", 300);
                foreach (ContactItem contact in folder.Items.OfType<ContactItem>())
                    items.Items.Add(new ListViewItem(new[] { contact.FullName, contact.Email1Address }) { Tag = contact });
            }
            else
            {
                bool sent = folder.Name == "Sent Items";
                items.Columns.Add(sent ? "To" : "From", 200);
                items.Columns.Add("Subject", 380);
                items.Columns.Add(sent ? "Sent" : "Received", 150);
                items.Columns.Add("", 40);
                foreach (MailItem mail in folder.Items.OfType<MailItem>().OrderByDescending(m => m.SentOn))
                {
                    string who = sent ? mail.To : mail.SenderName;
                    string clip = mail.AttachmentList.Count > 0 ? "@" : "";
                    items.Items.Add(new ListViewItem(new[] { who, mail.Subject ?? "", mail.SentOn.ToString("g"), clip }) { Tag = mail });
                }
            }
            items.EndUpdate();
            explorer.ClearSelection();
            status.Items[0].Text = folder.Items.Count + " items";
        }

        private void Select()
        {
            explorer.ClearSelection();
            foreach (ListViewItem item in items.SelectedItems)
                explorer.AddToSelection(item.Tag);
        }

        private void Open()
        {
            MailItem mail = items.SelectedItems.Count == 1 ? items.SelectedItems[0].Tag as MailItem : null;
            if (mail != null)
                mail.Display(false);
        }
    }
}
