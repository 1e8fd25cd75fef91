/*
 * Runs ExportMail.Export and Append directly, with a worker, selection and dialog result from
 * ExportFixture, then opens the saved workbook with ExportFixture.Read and checks its sheets, rows
 * and document properties. The mailbox holds one thread of three mails, in which each reply
 * carries the earlier ones as blocks made by Quote, plus four other mails, three of them with
 * attachments. Each test gets a fresh fixture. Dispose restores the save-dialog handler that some
 * tests replace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using EMEClassLibrary;
using Tests.Helpers;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Library
{
    /// <summary>
    /// ExportMail and Excel as the export worker calls them, on a mailbox the test writes.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Builds the header block a reply quotes an earlier mail with: a rule, From with name and
        /// mailto address, Sent, To and Subject, then the quoted text in its own div; the split
        /// test depends on the export reading these fields back.
        /// </summary>
        private static string Quote(string name, string address, string sent, string to, string subject, string body)
        {
            return "<div><hr><b>From:</b> " + name + " [mailto:" + address + "]<br><b>Sent:</b> " + sent + "<br><b>To:</b> " + to + "<br><b>Subject:</b> " + subject + "</div><div>" + body + "</div>";
        }

        private const string Kickoff = "Can we meet on Monday?";
        private const string Works = "Monday works.";
        private const string Booked = "Room 4 is booked.";

        /// <summary>
        /// M2 quotes M1, and M3 quotes M2 and then M1, so the whole thread can be recovered from M3
        /// alone; M5 has one attachment, M6 two, and M7 has names that need cleaning.
        /// </summary>
        private readonly ExportFixture box = new ExportFixture(
            ExportFixture.Mail("M1", "Alice Green", "alice@example.com", "carol@example.com", "Project kickoff", "2026-03-02T09:00:00", "<html><body><div>" + Kickoff + "</div></body></html>"),
            ExportFixture.Mail("M2", "Bob Brown", "bob@example.com", "alice@example.com;carol@example.com", "RE: Project kickoff", "2026-03-02T10:00:00",
                "<html><body><div>" + Works + "</div>" + Quote("Alice Green", "alice@example.com", "Monday, March 2, 2026 9:00 AM", "Carol White", "Project kickoff", Kickoff) + "</body></html>"),
            ExportFixture.Mail("M3", "Alice Green", "alice@example.com", "carol@example.com;bob@example.com", "RE: Project kickoff", "2026-03-02T11:00:00",
                "<html><body><div>" + Booked + "</div>" + Quote("Bob Brown", "bob@example.com", "Monday, March 2, 2026 10:00 AM", "Alice Green; Carol White", "RE: Project kickoff", Works)
                + Quote("Alice Green", "alice@example.com", "Monday, March 2, 2026 9:00 AM", "Carol White", "Project kickoff", Kickoff) + "</body></html>"),
            ExportFixture.Mail("M4", "Bob Brown", "bob@example.com", "carol@example.com", "Lunch", "2026-03-03T12:00:00", "<html><body><div>Lunch on Friday?</div></body></html>"),
            ExportFixture.Mail("M5", "Dan Black", "dan@example.com", "carol@example.com", "Budget", "2026-03-04T08:00:00", "<html><body><div>Budget attached.</div></body></html>", "budget.csv"),
            ExportFixture.Mail("M6", "Erin Gray", "erin@example.com", "carol@example.com", "Report", "2026-03-05T16:00:00", "<html><body><div>Report attached.</div></body></html>", "report.txt", "notes.txt"),
            ExportFixture.Mail("M7", "Erin Gray", "erin@example.com", "carol@example.com", "Notes", "2026-03-06T10:00:00", "<html><body><div>Notes attached.</div></body></html>", "reports\\summary.txt", "notes 1.txt", "notes (1).txt"));

        /// <summary>
        /// Captured when the test class is constructed, before any test swaps in its own handler,
        /// so Dispose can restore it.
        /// </summary>
        private readonly Utils.ShowSaveFileDialogHandler saveDialog = Utils.ShowSaveFileDialog;

        public void Dispose()
        {
            Utils.ShowSaveFileDialog = saveDialog;
            box.Dispose();
        }

        /// <summary>
        /// sheet is 0-based and includes the header, so row 2 is the first mail; skipping column A
        /// and taking seven gives B through H.
        /// </summary>
        private static string[] Row(string[][] sheet, int row)
        {
            // B..H: date, from, alias, to, cc, subject, content
            return sheet[row - 1].Skip(1).Take(7).ToArray();
        }

        /// <summary>
        /// FromOADate turns the number Read returned into a DateTime, formatted to the minute to
        /// match the sent times given to Mail.
        /// </summary>
        private static string Date(string oaDate)
        {
            return DateTime.FromOADate(double.Parse(oaDate)).ToString("yyyy-MM-dd HH:mm");
        }

        [Fact]
        public void OneRowPerEmailWritesTheMailsButNotASixthOneWhileUnlicensed()
        {
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            // CheckIsActived decides whether the export is limited; unregistered, only five of the
            // six selected mails are written, and M6, the last selected, is the one left out.
            ExportMail.Export(worker, e, box.Select("M1", "M2", "M3", "M4", "M5", "M6"), ExportFixture.Method(5), "", Utils.CheckIsActived());

            Excel.Workbook workbook;
            string file = box.Workbooks().Single();
            List<KeyValuePair<string, string[][]>> sheets = ExportFixture.Read(file, out workbook);
            string[][] sheet = sheets.Single().Value;

            Assert.Equal("Project kickoff.xls", Path.GetFileName(file));
            Assert.Equal(new[] { "Manual,1", "OneEmailPerRow:5" }, new[] { workbook.Comments, workbook.Title });
            Assert.Equal(new[] { "Date", "From", "Alias", "To", "CC", "Subject", "Content", "Reply Text" }, sheet[0].Skip(1).Take(8));
            // The header plus five mails gives six rows.
            Assert.Equal(6, sheet.Length);
            // Descending order puts the newest written mail first: M5 at row 2, since M6 was not
            // written, down to M1 at row 6.
            string[] newest = Row(sheet, 2);
            Assert.Equal("2026-03-04 08:00", Date(newest[0]));
            // CC is blank because M5 has no CC, and Read returns empty cells as "".
            Assert.Equal(new[] { "dan@example.com", "carol@example.com", "", "Budget", "Budget attached." }, new[] { newest[1], newest[3], newest[4], newest[5], newest[6] });
            // Row 5 is M2, whose two recipients are joined with "; " in the To column.
            Assert.Equal(new[] { "alice@example.com; carol@example.com", "RE: Project kickoff" }, new[] { Row(sheet, 5)[3], Row(sheet, 5)[5] });
            Assert.Equal("2026-03-02 09:00", Date(Row(sheet, 6)[0]));
            Assert.DoesNotContain(sheet, r => r.Contains("Report"));
        }

        [Fact]
        public void SplitQuotedPartsWritesEachMessageOnceFromEveryMail()
        {
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            // Only M3 and M2 are selected, yet M1's text is still expected, recovered from the
            // quoted blocks; licensed is true, so no five-mail limit applies.
            ExportMail.Export(worker, e, box.Select("M3", "M2"), ExportFixture.Method(1), "", true);

            Excel.Workbook workbook;
            string[][] sheet = ExportFixture.Read(box.Workbooks().Single(), out workbook).Single().Value;

            // The header plus three messages: each message appears once, even though M1 is quoted
            // in both mails and M2 in M3.
            Assert.Equal(4, sheet.Length);
            Assert.Equal(new[] { "2026-03-02 11:00", "alice@example.com", Booked }, new[] { Date(Row(sheet, 2)[0]), Row(sheet, 2)[1], Row(sheet, 2)[6] });
            Assert.Equal(new[] { "2026-03-02 10:00", "bob@example.com", Works }, new[] { Date(Row(sheet, 3)[0]), Row(sheet, 3)[1], Row(sheet, 3)[6] });
            // M1's row gets its date, sender and subject from a quote header, since M1 itself was
            // not selected.
            Assert.Equal(new[] { "2026-03-02 09:00", "alice@example.com", "Project kickoff", Kickoff }, new[] { Date(Row(sheet, 4)[0]), Row(sheet, 4)[1], Row(sheet, 4)[5], Row(sheet, 4)[6] });
        }

        [Fact]
        public void ThreadsGoToOneSheetEachOrToOneWorkbookEach()
        {
            // Mode 0 asks where to save through Utils.ShowSaveFileDialog; the replacement returns
            // this path without showing a dialog.
            string chosen = box.SaveFolder + "threads.xls";
            Utils.ShowSaveFileDialog = (name, type) => chosen;
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            ExportMail.Export(worker, e, box.Select("M1", "M2", "M3", "M4"), ExportFixture.Method(0), "", true);
            Excel.Workbook workbook;
            List<KeyValuePair<string, string[][]>> sheets = ExportFixture.Read(chosen, out workbook);

            Assert.Equal("Smart,0", workbook.Comments);
            // One sheet per thread: M1 to M3 share a sheet and M4 gets its own. The colon of "RE:"
            // is gone from the sheet name, because Excel does not accept it in sheet names.
            Assert.Equal(new[] { "RE Project kickoff", "Lunch" }, sheets.Select(s => s.Key));
            // Column H, index 7 in the raw row, holds each mail's text, newest first.
            Assert.Equal(new[] { Booked, Works, Kickoff }, sheets[0].Value.Skip(1).Select(r => r[7]));
            Assert.Equal(new[] { "Lunch on Friday?" }, sheets[1].Value.Skip(1).Select(r => r[7]));

            // Deleted so that Workbooks lists only what the mode 2 export writes next.
            File.Delete(chosen);
            e = ExportFixture.Work(out worker);
            ExportMail.Export(worker, e, box.Select("M1", "M2", "M3", "M4"), ExportFixture.Method(2), "", true);
            // Mode 2 writes each thread to a workbook of its own, named like its mode 0 sheet and
            // listed in Workbooks' sorted order.
            Assert.Equal(new[] { "Lunch.xls", "RE Project kickoff.xls" }, box.Workbooks().Select(Path.GetFileName));
            // The header plus the thread's three mails.
            Assert.Equal(4, ExportFixture.Read(box.SaveFolder + "RE Project kickoff.xls", out workbook).Single().Value.Length);
        }

        [Fact]
        public void DownloadingAttachmentsSavesTheMailsAndFilesAndLinksTheCellsToThem()
        {
            // Turns on attachment download, which also saves each mail as an .mht file beside its
            // attachments.
            box.Set("Download Attachment", true);
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            ExportMail.Export(worker, e, box.Select("M5", "M6"), ExportFixture.Method(5), "", true);

            string file = box.Workbooks().Single();
            Excel.Workbook workbook;
            string[][] sheet = ExportFixture.Read(file, out workbook).Single().Value;
            // The export records the attachment folder's name, inside the save folder, in the
            // workbook's Keywords property.
            string folder = box.SaveFolder + workbook.Keywords;
            // The saved mail file is named by the MD5 text of its entry ID's bytes in the default
            // encoding, here for M6.
            string mht = Utils.CreateMd5(System.Text.Encoding.Default.GetBytes("M6")) + ".mht";

            Assert.True(File.Exists(Path.Combine(folder, mht)));
            Assert.Contains("Report attached.", File.ReadAllText(Path.Combine(folder, mht)));
            Assert.Equal("content of notes.txt", File.ReadAllText(Path.Combine(folder, "notes.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "budget.csv")));
            // M6 is newer, so it is row 2 (index 1): G holds its subject, and J and K hold its two
            // attachment names.
            Assert.Equal(new[] { "Report", "report.txt", "notes.txt" }, new[] { sheet[1][6], sheet[1][9], sheet[1][10] });

            XmlDocument saved = new XmlDocument();
            // Links are read from the saved file's XML text, where each Cell has Row, Column and
            // Link attributes; G2 links to the saved mail and K2 to the second attachment, with
            // "//" between folder and name.
            saved.LoadXml(ReadShared(file));
            Assert.Equal(folder + "//" + mht, ((XmlElement)saved.SelectSingleNode("//Cell[@Row='2' and @Column='7']")).GetAttribute("Link"));
            Assert.Equal(folder + "//notes.txt", ((XmlElement)saved.SelectSingleNode("//Cell[@Row='2' and @Column='11']")).GetAttribute("Link"));
        }

        [Fact]
        public void AttachmentNamesAreCleanedBeforeTheyAreCheckedSoEachFileStaysInTheFolderUnderItsOwnName()
        {
            box.Set("Download Attachment", true);
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            ExportMail.Export(worker, e, box.Select("M7"), ExportFixture.Method(5), "", true);

            Excel.Workbook workbook;
            string[][] sheet = ExportFixture.Read(box.Workbooks().Single(), out workbook).Single().Value;
            string folder = box.SaveFolder + workbook.Keywords;

            // The backslash in the attachment name became a space, so the file is written into the
            // attachment folder itself rather than into a subfolder.
            Assert.Equal("content of reports\\summary.txt", File.ReadAllText(Path.Combine(folder, "reports summary.txt")));
            Assert.Equal("content of notes 1.txt", File.ReadAllText(Path.Combine(folder, "notes 1.txt")));
            // "notes (1).txt" cleans to "notes 1.txt", a name already taken by the previous
            // attachment, so it is saved as "notes 1 v1.txt" instead of overwriting it.
            Assert.Equal("content of notes (1).txt", File.ReadAllText(Path.Combine(folder, "notes 1 v1.txt")));
            // Columns J to L show the names the files were saved under, not the names in the mail.
            Assert.Equal(new[] { "reports summary.txt", "notes 1.txt", "notes 1 v1.txt" }, sheet[1].Skip(9).Take(3));
        }

        private static string ReadShared(string file)
        {
            // FileShare.ReadWrite lets the read succeed while the file is still open elsewhere for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void AppendAddsANewMailToTheSavedWorkbooksMatchingSheet()
        {
            string file = box.SaveFolder + "threads.xls";
            // The export saves to this path through the replaced dialog, and target points Append
            // at the same file.
            Utils.ShowSaveFileDialog = (name, type) => file;
            Utils.AppendDialogResult target = new Utils.AppendDialogResult();
            target.File = file;
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            // M3 is left out of the export so that Append has a new kickoff-thread mail to add.
            ExportMail.Export(worker, e, box.Select("M1", "M2", "M4"), ExportFixture.Method(0), "", true);
            e = ExportFixture.Work(out worker);
            ExportMail.Append(worker, e, box.Select("M3"), target, "", true);

            Excel.Workbook workbook;
            List<KeyValuePair<string, string[][]>> sheets = ExportFixture.Read(file, out workbook);
            // Append added no sheet: there is still one for the kickoff thread and one for Lunch.
            Assert.Equal(2, sheets.Count);
            // Matched with Contains, since the thread's sheet name may carry the RE prefix without
            // its colon.
            string[][] kickoff = sheets.Single(s => s.Key.Contains("Project kickoff")).Value;
            // The two exported mails keep the first data rows, newest first; the appended mail
            // comes after them, with its text in H and its sender in C.
            Assert.Equal(new[] { Works, Kickoff }, kickoff.Skip(1).Take(2).Select(r => r[7]));
            Assert.Contains(kickoff.Skip(3), r => r[7] == Booked && r[2] == "alice@example.com");
            Assert.Single(sheets.Single(s => s.Key == "Lunch").Value.Skip(1));
        }
    }
}
