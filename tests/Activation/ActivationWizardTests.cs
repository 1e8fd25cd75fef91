/*
 * Drives the activation wizard as a modal dialog: ModalDriver.Run calls ActiveClass.ActiveProduct
 * with this assembly's path, the product code "EEM" and a registry key unique to the test, and
 * each ModalDriver step then acts on the open frmActiveMain in turn. Controls are reached by their
 * private field names through ModalDriver.Field, so renaming a control on the form breaks these
 * tests. The handlers only copy control states into locals, and the assertions run after Run has
 * returned.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Tests.Helpers;
using Xunit;
using ZenmeNex.GarneVo.Active;

namespace Tests.Activation
{
    /// <summary>
    /// The wizard as the Outlook add-in opens it, through ActiveClass.ActiveProduct.
    /// </summary>
    public class ActivationWizardTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own key under HKCU;
        /// Dispose removes it, and passing false means a key that was never written raises no
        /// error.
        /// </summary>
        private readonly string regKey = @"Software\ZenmeNex\Tests\" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Passed as the dll argument to ActiveClass.
        /// </summary>
        private readonly string dll = typeof(ActiveClass).Assembly.Location;

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(regKey, false);
        }

        private static TextBox Box(frmActiveMain f, int i)
        {
            // The five key boxes are named txtSerialNo1 to txtSerialNo5.
            return ModalDriver.Field<TextBox>(f, "txtSerialNo" + i);
        }

        private static Button Next(frmActiveMain f)
        {
            return ModalDriver.Field<Button>(f, "btnNext");
        }

        [Fact]
        public void NextIsEnabledOnlyWhileAllFiveBoxesHoldFiveCharacters()
        {
            // Each flag starts as the opposite of what is expected, so a handler that never runs
            // fails the asserts instead of passing.
            bool enabledAtStart = true, enabledWithFour = true, enabledWithFive = false, enabledAfterShortening = true;
            ModalDriver.Run(() => ActiveClass.ActiveProduct(dll, "EEM", regKey),
                ModalDriver.On<frmActiveMain>(f =>
                {
                    enabledAtStart = Next(f).Enabled;
                    for (int i = 1; i <= 4; i++)
                        Box(f, i).Text = "ab" + i + "cd";
                    Box(f, 5).Text = "1234";
                    enabledWithFour = Next(f).Enabled;
                    Box(f, 5).Text = "12345";
                    enabledWithFive = Next(f).Enabled;
                    // Cutting one box back to two characters must turn Next off again.
                    Box(f, 3).Text = "12";
                    enabledAfterShortening = Next(f).Enabled;
                    ModalDriver.Field<Button>(f, "CancelFormButton").PerformClick();
                }));

            Assert.False(enabledAtStart);
            Assert.False(enabledWithFour);
            Assert.True(enabledWithFive);
            Assert.False(enabledAfterShortening);
        }

        [Fact]
        public void PastingATwentyFiveCharacterKeyFillsTheFiveBoxes()
        {
            string[] boxes = null;
            bool nextEnabled = false;
            ModalDriver.Run(() => ActiveClass.ActiveProduct(dll, "EEM", regKey),
                ModalDriver.On<frmActiveMain>(f =>
                {
                    // Twenty-nine characters with the four dashes; the boxes are expected to hold
                    // the 25 letters in groups of five, with the dashes dropped.
                    Clipboard.SetText("QWERT-YUIOP-ASDFG-HJKLZ-XCVBN");
                    ModalDriver.KeyDown(Box(f, 1), Keys.Control | Keys.V);
                    boxes = new[] { Box(f, 1).Text, Box(f, 2).Text, Box(f, 3).Text, Box(f, 4).Text, Box(f, 5).Text };
                    nextEnabled = Next(f).Enabled;
                    f.Close();
                }));

            Assert.Equal(new[] { "QWERT", "YUIOP", "ASDFG", "HJKLZ", "XCVBN" }, boxes);
            Assert.True(nextEnabled);
        }

        [Fact]
        public void TheActivationServiceRefusesTheKeyAndTheWizardStaysOnStepOne()
        {
            bool stillOnStepOne = false;
            // The steps run in this order: fill in the key and press Next, close the refusal
            // message box, then inspect the wizard again; driver.Messages records the text of each
            // message box closed.
            ModalDriver driver = ModalDriver.Run(() => ActiveClass.ActiveProduct(dll, "EEM", regKey),
                ModalDriver.On<frmActiveMain>(f =>
                {
                    for (int i = 1; i <= 5; i++)
                        Box(f, i).Text = "A1B2" + i;
                    Next(f).PerformClick();
                }),
                ModalDriver.CloseMessageBox(),
                ModalDriver.On<frmActiveMain>(f =>
                {
                    stillOnStepOne = ModalDriver.Field<Panel>(f, "Step1").Visible && !ModalDriver.Field<Panel>(f, "Step2").Visible;
                    f.Close();
                }));

            Assert.Equal(new[] { "The product key is not valid. Check the key and try again." }, driver.Messages);
            Assert.True(stillOnStepOne);
            // Nothing is recorded as activated under this test's key.
            Assert.False(ActiveClass.IsActived(dll, "EEM", regKey));
        }
    }
}
