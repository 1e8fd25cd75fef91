/*
 * Calls Export.DoExport the way the add-in's menu does, answers its options dialog through
 * ModalDriver, and waits for the background export to finish before checking the saved workbooks.
 * The mailbox holds two unrelated mails, selected before each export.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EMEClassLibrary;
using Tests.Helpers;
using Xunit;

namespace Tests.Library
{
    /// <summary>
    /// Export.DoExport as the add-in's menu calls it: the export dialog, then the worker.
    /// </summary>
    public class ExportWorkerTests : IDisposable
    {
        private readonly ExportFixture box = new ExportFixture(
            ExportFixture.Mail("M1", "Alice Green", "alice@example.com", "carol@example.com", "Project kickoff", "2026-03-02T09:00:00", "<html><body><div>Can we meet?</div></body></html>"),
            ExportFixture.Mail("M2", "Bob Brown", "bob@example.com", "carol@example.com", "Lunch", "2026-03-03T12:00:00", "<html><body><div>Lunch on Friday?</div></body></html>"));

        public void Dispose()
        {
            box.Dispose();
        }

        /// <summary>
        /// DoExport can return while the worker still runs; pumping messages until ExortStarting
        /// clears keeps the test here until the export is done.
        /// </summary>
        private void ExportWithDialog(Func<bool> step)
        {
            ModalDriver.Run(() =>
            {
                Export.DoExport(Enums.ExportMode.EmailOneRow, "", ExportFixture.StoreID, Enums.EmailType.Normal);
                while (Utils.ExortStarting)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            }, step);
        }

        [Fact]
        public void TheDialogsChoiceRunsInTheBackgroundAndASecondExportMeanwhileIsIgnored()
        {
            box.Select("M1", "M2");
            string title = null;
            ExportWithDialog(ModalDriver.On<frmOptions>(f =>
            {
                title = f.Text;
                ModalDriver.Field<RadioButton>(f, "rdbOneEmailPerRow").Checked = true;
                ModalDriver.Field<Button>(f, "btnOK").PerformClick();
            }));
            string[] first = box.Workbooks();

            // With an export marked as running, a second DoExport is called without a ModalDriver,
            // so the test only gets past it if no dialog opens; the last assertion checks that no
            // workbook was added.
            Utils.ExortStarting = true;
            Export.DoExport(Enums.ExportMode.EmailOneRow, "", ExportFixture.StoreID, Enums.EmailType.Normal);

            // The dialog title tells an unregistered user about the five-mail limit, which two
            // mails stay under.
            Assert.EndsWith("- unregistered: only the first 5 mails are exported", title);
            Assert.Equal(new[] { "Project kickoff.xls" }, first.Select(Path.GetFileName));
            // The header plus two mails.
            AssertRows(first[0], 3);
            Assert.Equal(first, box.Workbooks());
        }

        [Fact]
        public void CancellingTheDialogExportsNothingAndLetsTheNextExportStart()
        {
            box.Select("M1");
            ExportWithDialog(ModalDriver.On<frmOptions>(f => ModalDriver.Field<Button>(f, "btnCancel").PerformClick()));

            // Cancelling clears ExortStarting, so the next export is not ignored.
            Assert.False(Utils.ExortStarting);
            Assert.Empty(box.Workbooks());
        }

        private static void AssertRows(string file, int rows)
        {
            Microsoft.Office.Interop.Excel.Workbook workbook;
            Assert.Equal(rows, ExportFixture.Read(file, out workbook).Single().Value.Length);
        }
    }
}
