/*
 * Opens frmOptions modally through ModalDriver, changes controls found by their field names and
 * presses its buttons. It then checks the settings saved under the fixture's key and what a
 * reopened dialog shows. The fixture's mailbox has no mails, since only the options are under
 * test.
 */
using System;
using System.Windows.Forms;
using EMEClassLibrary;
using Tests.Helpers;
using Xunit;

namespace Tests.Library
{
    public class OptionsDialogTests : IDisposable
    {
        private readonly ExportFixture box = new ExportFixture();

        public void Dispose()
        {
            box.Dispose();
        }

        [Fact]
        public void ChangedOptionsAreSavedAndShownAgainWhenTheDialogReopens()
        {
            // A folder that does not exist yet; it is saved and shown with a trailing backslash
            // added.
            string folder = box.Folder + "\\saved";
            ModalDriver.Run(() => new frmOptions().ShowDialog(),
                ModalDriver.On<frmOptions>(f =>
                {
                    ModalDriver.Field<CheckBox>(f, "chkWrapText").Checked = false;
                    ModalDriver.Field<RadioButton>(f, "rbEmailExportSmartMultifile").Checked = true;
                    ModalDriver.Field<TextBox>(f, "txtExcelSaveFolder").Text = folder;
                    ModalDriver.Field<Button>(f, "btnOK").PerformClick();
                }));

            bool wrap = true, multiFile = false;
            string shownFolder = null;
            // The second dialog only reads the controls and is cancelled, so it saves nothing over
            // the first dialog's choices.
            ModalDriver.Run(() => new frmOptions().ShowDialog(),
                ModalDriver.On<frmOptions>(f =>
                {
                    wrap = ModalDriver.Field<CheckBox>(f, "chkWrapText").Checked;
                    multiFile = ModalDriver.Field<RadioButton>(f, "rbEmailExportSmartMultifile").Checked;
                    shownFolder = ModalDriver.Field<TextBox>(f, "txtExcelSaveFolder").Text;
                    ModalDriver.Field<Button>(f, "btnCancel").PerformClick();
                }));

            Assert.False(Utils.GetExcelCellWrapTextFlag());
            Assert.Equal(folder + "\\", Utils.GetExcelSaveFolder(false));
            // The smart multifile choice is stored as EmailExportMode 2; the 5 passed here is only
            // the default returned when the value is missing.
            Assert.Equal(2, Convert.ToInt32(Utils.GetCurrentUserRegisterValue(ExportFixture.SettingsKey, "EmailExportMode", 5)));
            Assert.False(wrap);
            Assert.True(multiFile);
            Assert.Equal(folder + "\\", shownFolder);
        }

        [Fact]
        public void AFailedSaveKeepsTheDialogOpenSoTheUserCanCorrectItAndPressOkAgain()
        {
            string folder = box.Folder + "\\again";
            bool openAfterError = false;
            ModalDriver driver = ModalDriver.Run(() => new frmOptions().ShowDialog(),
                ModalDriver.On<frmOptions>(f =>
                {
                    // An empty save folder makes OK show a message box instead of closing; the
                    // next step closes that box, and the third step finds the same dialog still
                    // open.
                    ModalDriver.Field<TextBox>(f, "txtExcelSaveFolder").Text = "";
                    ModalDriver.Field<Button>(f, "btnOK").PerformClick();
                }),
                ModalDriver.CloseMessageBox(),
                ModalDriver.On<frmOptions>(f =>
                {
                    openAfterError = true;
                    ModalDriver.Field<TextBox>(f, "txtExcelSaveFolder").Text = folder;
                    ModalDriver.Field<Button>(f, "btnOK").PerformClick();
                }));

            // Exactly one message box appeared, so the second OK, with a valid folder, was
            // accepted.
            Assert.Single(driver.Messages);
            Assert.True(openAfterError);
            Assert.Equal(folder + "\\", Utils.GetExcelSaveFolder(false));
        }
    }
}
