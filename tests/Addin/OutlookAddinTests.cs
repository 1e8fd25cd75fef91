/*
 * Loads the Outlook add-in the way the host does, by calling Connect.OnConnection with the Outlook
 * application, then reads the menus and toolbars it has built and calls OnDisconnection to check
 * that they are removed. Every test gets a fresh ExportFixture mailbox holding one mail, "M1",
 * which Dispose releases. The last test prints the licence form through a preview controller and
 * counts the pages.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using EMEClassLibrary;
using EMEOLAddin;
using Extensibility;
using Microsoft.Office.Core;
using Tests.Helpers;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests.Addin
{
    /// <summary>
    /// The Outlook add-in as the host loads it: OnConnection after startup.
    /// </summary>
    public class OutlookAddinTests : IDisposable
    {
        /// <summary>
        /// The mail "M1" is opened by its ID in the inspector test.
        /// </summary>
        private readonly ExportFixture box = new ExportFixture(
            ExportFixture.Mail("M1", "Alice Green", "alice@example.com", "carol@example.com", "Project kickoff", "2026-03-02T09:00:00", "<html><body><div>Can we meet?</div></body></html>"));
        private readonly Outlook.Application outlook = new Outlook.Application();

        /// <summary>
        /// A minimal add-in object, passed to OnConnection as the AddInInst argument.
        /// </summary>
        private class Handle : COMAddIn
        {
            public bool Connect { get; set; }
        }

        public void Dispose()
        {
            box.Dispose();
        }

        private Connect Load()
        {
            Connect connect = new Connect();
            // OnConnection and OnDisconnection take the custom array by ref, so a variable is
            // needed even though it is empty.
            Array custom = new object[0];
            connect.OnConnection(outlook, ext_ConnectMode.ext_cm_AfterStartup, new Handle { Connect = true }, ref custom);
            return connect;
        }

        private static void Unload(Connect connect)
        {
            Array custom = new object[0];
            connect.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
        }

        private CommandBars Bars
        {
            get { return ((Outlook.ExplorerClass)outlook.ActiveExplorer()).CommandBars; }
        }

        [Fact]
        public void LoadingBuildsTheMenuAndToolbarInTheUsersLanguageAndUnloadingRemovesThem()
        {
            Connect connect = Load();
            // Office command bar collections are 1-based, so this is the first menu on the menu
            // bar.
            CommandBarPopup menu = (CommandBarPopup)Bars.ActiveMenuBar.Controls[1];
            string[] captions = menu.Controls.Cast<CommandBarControl>().Select(c => c.Caption).ToArray();
            bool[] visible = menu.Controls.Cast<CommandBarControl>().Select(c => c.Visible).ToArray();
            string[] tools = Bars["ELMExportPro"].Controls.Cast<CommandBarControl>().Select(c => c.Caption).ToArray();
            Unload(connect);
            // Asserted below as one bar and no menu controls, meaning the add-in's toolbar and
            // menu are both gone after unloading.
            int barsLeft = Bars.Count, menusLeft = Bars.ActiveMenuBar.Controls.Count;

            // The Chinese pass reloads the add-in; language and thread culture are put back to
            // en-US before any assert runs, so a failed assert cannot leave later tests with
            // Chinese captions.
            Utils.SetCurrentCultureLanguage("zh-CN");
            connect = Load();
            CommandBarPopup chinese = (CommandBarPopup)Bars.ActiveMenuBar.Controls[1];
            string exportInChinese = chinese.Controls[1].Caption;
            Unload(connect);
            Utils.SetCurrentCultureLanguage("en-US");
            Utils.SetCurrnetThreadCulture();

            Assert.Equal("ELM Export Pro", menu.Caption);
            Assert.Equal(new[] { "Export to Excel", "Append to Excel", "Options", "Recommend Add-In to a Friend", "Buy Furthermore", "Register", "Help", "About" }, captions);
            // Unlicensed: Buy and Register stay visible.
            Assert.All(visible, Assert.True);
            Assert.Equal(new[] { "Export to Excel", "Append to Excel" }, tools);
            Assert.Equal(new[] { 1, 0 }, new[] { barsLeft, menusLeft });
            Assert.Equal("导出到 Excel", exportInChinese);
        }

        [Fact]
        public void AnOpenedMailGetsTheExportToolbarUntilItsWindowCloses()
        {
            Connect connect = Load();
            Outlook.InspectorClass inspector = null;
            // The inspector is created when the mail is displayed, so the handler has to be
            // attached first.
            outlook.Inspectors.NewInspector += i => inspector = (Outlook.InspectorClass)i;
            ((Outlook.MailItem)outlook.Session.GetItemFromID("M1", ExportFixture.StoreID)).Display(false);
            // Lets the window and the add-in's inspector handling run before the toolbar is read.
            Application.DoEvents();

            string[] captions = inspector.CommandBars["ExportToExcel"].Controls.Cast<CommandBarControl>().Select(c => c.Caption).ToArray();
            // The mail's window is taken to be the form opened most recently.
            Form window = Application.OpenForms.Cast<Form>().Last();
            window.Close();
            Application.DoEvents();
            Unload(connect);

            Assert.Equal(new[] { "Export to Excel", "Append to Excel" }, captions);
            // Once the window has closed, the add-in has deleted the inspector's toolbar, so
            // looking it up by name throws.
            Assert.Throws<ArgumentException>(() => inspector.CommandBars["ExportToExcel"]);
        }

        [Fact]
        public void TheLicenceIsPrintedPageByPageAndAgainFromTheTop()
        {
            using (frmLicense licence = new frmLicense())
            {
                TextBox text = ModalDriver.Field<TextBox>(licence, "LcienseTextBox");
                // 120 short lines, which the assert expects to fill exactly two pages.
                text.Text = string.Join("\r\n", Enumerable.Range(1, 120).Select(i => "Line " + i));
                int pages = 0;
                licence.PrintDocument.PrintPage += (s, e) => pages++;
                // Renders the pages without sending anything to a printer.
                licence.PrintDocument.PrintController = new PreviewPrintController();

                licence.PrintDocument.Print();
                int first = pages;
                pages = 0;
                // The second print must start again from the first line; if the printing position
                // were not reset, this run would give no pages.
                licence.PrintDocument.Print();

                Assert.Equal(2, first);
                Assert.Equal(2, pages);
            }
        }
    }
}
