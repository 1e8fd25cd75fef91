/*
 * Builds a throwaway export setup for one test: the constructor writes a mailbox XML file with an
 * Inbox of the given mails, an empty Sent Items folder and two contacts. It also gives the fixture
 * a save folder of its own, clears the settings key and points the library's save folder, flags
 * and invoke target at this thread. Mail builds each mail element the constructor takes. Select,
 * Work and Method give the arguments ExportMail expects, and Workbooks and Read look at what the
 * export saved. Dispose deletes the settings key and the temporary folder so the next test starts
 * afresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using EMEClassLibrary;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests.Helpers
{
    /// <summary>
    /// A mailbox file written by the test (the Outlook stand-in's format), a save folder of its
    /// own, and the export settings the tests start from; Dispose removes them.
    /// </summary>
    internal sealed class ExportFixture : IDisposable
    {
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER that holds the export settings; the constructor
        /// and Dispose delete the whole tree, and Set writes single values into it.
        /// </summary>
        public const string SettingsKey = @"Software\ZenmeNex\ELMExportPro";
        /// <summary>
        /// Written as the mailbox's StoreID attribute and passed again as the store in Work and
        /// Select, so items are looked up in this mailbox.
        /// </summary>
        public const string StoreID = "STORE-TEST";
        public readonly string Folder;
        public readonly string SaveFolder;
        public readonly string MailboxPath;

        public ExportFixture(params string[] mails)
        {
            // A GUID without dashes gives each fixture its own folder under the temp path, so
            // tests do not share files.
            Folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
            // Kept with a trailing backslash, so tests can append a file name directly, as in
            // SaveFolder + "threads.xls".
            SaveFolder = Path.Combine(Folder, "out") + "\\";
            Directory.CreateDirectory(SaveFolder);
            MailboxPath = Path.Combine(Folder, "mailbox.xml");
            // The mails are placed in the Inbox in the order given; Sent Items starts empty, which
            // lets the reply tests find the single mail that was sent.
            File.WriteAllText(MailboxPath,
                "<Mailbox StoreID=\"" + StoreID + "\" Name=\"Mailbox - Carol White\" OwnerName=\"Carol White\" OwnerAddress=\"carol@example.com\">" +
                "<Folder EntryID=\"F-INBOX\" Name=\"Inbox\" Type=\"Inbox\">" + string.Concat(mails) + "</Folder>" +
                "<Folder EntryID=\"F-SENT\" Name=\"Sent Items\" Type=\"SentMail\"/>" +
                "<Folder EntryID=\"F-CONTACTS\" Name=\"Contacts\" Type=\"Contacts\">" +
                "<Contact EntryID=\"C1\" FullName=\"Alice Green\" Email=\"alice@example.com\"/>" +
                "<Contact EntryID=\"C2\" FullName=\"Bob Brown\" Email=\"bob@example.com\"/></Folder></Mailbox>");
            // Names the mailbox file for the process; ReplyTests later reloads this same file to
            // see what was sent.
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", MailboxPath);
            // throwOnMissingSubKey is false, so a run with no key does not throw; each test then
            // starts from default settings, apart from those written next.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            Utils.SetExcelSaveFolder(SaveFolder);
            Utils.SetExcelOpenFileFlag(false);
            Utils.outlookExit = false;
            // Save dialogs of the export go through the progress window; here, through this thread.
            Control invoker = new Control();
            invoker.CreateControl();
            // Reading Handle makes sure the window handle exists on this thread, since Invoke and
            // BeginInvoke on a control without a handle throw.
            IntPtr handle = invoker.Handle;
            Utils.invokeMethod = invoker;
        }

        /// <summary>
        /// Builds one Mail element; the subject and HTML body go through SecurityElement.Escape so
        /// quotes and angle brackets survive as XML text, while the other values are inserted
        /// unchanged.
        /// </summary>
        public static string Mail(string id, string fromName, string fromAddress, string to, string subject, string sent, string html, params string[] attachments)
        {
            // A recipient without "@" is known by name only.
            string recipients = string.Concat(to.Split(';').Select(t => t.Contains("@") ? "<To Name=\"\" Address=\"" + t.Trim() + "\"/>" : "<To Name=\"" + t.Trim() + "\" Address=\"\"/>"));
            // Each attachment's content is the UTF-8 text "content of " plus its file name,
            // base64-encoded, which the attachment tests read back from disk.
            string files = string.Concat(attachments.Select(a => "<Attachment FileName=\"" + a + "\">" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("content of " + a)) + "</Attachment>"));
            return "<Mail EntryID=\"" + id + "\" Subject=\"" + SecurityElement.Escape(subject) + "\" SenderName=\"" + fromName + "\" SenderAddress=\"" + fromAddress + "\" SentOn=\"" + sent + "\">" +
                recipients + "<HTMLBody>" + SecurityElement.Escape(html) + "</HTMLBody>" + files + "</Mail>";
        }

        /// <summary>
        /// Writes one setting under SettingsKey; it disappears again when Dispose deletes the key.
        /// </summary>
        public void Set(string name, object value)
        {
            Utils.SetCurrentUserRegisterValue(SettingsKey, name, value);
        }

        /// <summary>The mails, selected in the explorer as the user selects them.</summary>
        public Outlook.Selection Select(params string[] entryIDs)
        {
            // Clearing the selection first means each call selects exactly the given mails, even
            // if an earlier call in the same test selected others.
            Outlook.Application app = new Outlook.Application();
            Outlook.Explorer explorer = app.ActiveExplorer();
            explorer.ClearSelection();
            foreach (string id in entryIDs)
                explorer.AddToSelection(app.Session.GetItemFromID(id, StoreID));
            return explorer.Selection;
        }

        /// <summary>A worker and its DoWork arguments, as the export worker hands them on.</summary>
        public static DoWorkEventArgs Work(out BackgroundWorker worker)
        {
            worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // The ExportInfo carries the fixture's StoreID and becomes DoWorkEventArgs.Argument,
            // which is how the export receives it.
            Utils.ExportInfo info = new Utils.ExportInfo();
            info.StoreId = StoreID;
            return new DoWorkEventArgs(info);
        }

        /// <summary>
        /// Returns an OK dialog result with the given mode number and order, descending unless
        /// stated; in ExportTests, 5 writes one row per mail, 1 splits quoted parts, 0 puts each
        /// thread on its own sheet and 2 puts each thread in its own workbook.
        /// </summary>
        public static Utils.ExportDialogResult Method(int mode, Enums.DisplayOrder order = Enums.DisplayOrder.Descending)
        {
            Utils.ExportDialogResult result = new Utils.ExportDialogResult();
            result.ExportMode = mode;
            result.Order = order;
            result.DialogResult = DialogResult.OK;
            return result;
        }

        public string[] Workbooks()
        {
            // Sorting by path gives the tests a fixed order to compare against, so Lunch.xls comes
            // before RE Project kickoff.xls.
            return Directory.GetFiles(SaveFolder.TrimEnd('\\'), "*.xls").OrderBy(f => f).ToArray();
        }

        /// <summary>Each sheet of a saved workbook: its name and its used cells as text.</summary>
        public static List<KeyValuePair<string, string[][]>> Read(string file, out Excel.Workbook workbook)
        {
            // Opens the file in a new Excel instance with every optional argument left as
            // Missing.Value, and returns the open workbook through workbook so callers can check
            // its Title, Comments and Keywords.
            Excel.Application app = new Excel.Application();
            workbook = app.Workbooks.Open(file, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            List<KeyValuePair<string, string[][]>> sheets = new List<KeyValuePair<string, string[][]>>();
            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                // The grid takes UsedRange's row and column counts and reads from A1; Excel
                // indexes are 1-based, so cell (r, c) lands at [r - 1][c - 1].
                int rows = sheet.UsedRange.Rows.Count, columns = sheet.UsedRange.Columns.Count;
                string[][] cells = new string[rows][];
                for (int r = 1; r <= rows; r++)
                {
                    cells[r - 1] = new string[columns];
                    for (int c = 1; c <= columns; c++)
                        cells[r - 1][c - 1] = Convert.ToString(((Excel.Range)sheet.Cells[r, c]).Value2);
                }
                sheets.Add(new KeyValuePair<string, string[][]>(sheet.Name, cells));
            }
            app.Quit();
            return sheets;
        }

        public void Dispose()
        {
            // Removes settings written with Set or through the options dialog, and clears
            // ExortStarting, which ExportWorkerTests sets by hand, so neither carries over into
            // the next test.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            Utils.ExortStarting = false;
            // An IOException while deleting the folder is caught and ignored, so teardown does not
            // fail the test.
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
