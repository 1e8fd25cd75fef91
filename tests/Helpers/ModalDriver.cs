using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests.Helpers
{
    /// <summary>
    /// Drives modal dialogs from a test: the steps run one after another on WinForms timer ticks
    /// while the code under test sits in ShowDialog or MessageBox.Show. A step returns false to be
    /// tried again on the next tick (for example while waiting for a window). Each tick starts a
    /// fresh timer, so a step that opens another modal window does not stop the chain.
    /// </summary>
    internal sealed class ModalDriver
    {
        private readonly List<Func<bool>> steps;
        private readonly DateTime deadline;
        private static ModalDriver current;

        /// <summary>Texts of the message boxes that CloseMessageBox closed, in order.</summary>
        public readonly List<string> Messages = new List<string>();

        private ModalDriver(IEnumerable<Func<bool>> steps, int seconds)
        {
            this.steps = new List<Func<bool>>(steps);
            deadline = DateTime.Now.AddSeconds(seconds);
        }

        public static ModalDriver Run(Action show, params Func<bool>[] steps)
        {
            ModalDriver driver = new ModalDriver(steps, 60);
            current = driver;
            driver.Schedule();
            show();
            // Let any step scheduled after the last modal window finish.
            while (driver.steps.Count > 0 && DateTime.Now < driver.deadline)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            if (driver.steps.Count > 0)
                throw new TimeoutException(driver.steps.Count + " step(s) never ran");
            return driver;
        }

        private void Schedule()
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();
                if (steps.Count == 0)
                    return;
                if (DateTime.Now > deadline)
                {
                    steps.Clear();
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        f.Close();
                    return;
                }
                // Taken off before it runs: a step that opens a modal window is still running when
                // the next tick comes.
                Func<bool> step = steps[0];
                steps.RemoveAt(0);
                Schedule();
                if (!step())
                    steps.Insert(0, step);
            };
            timer.Start();
        }

        public static T Find<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
        }

        /// <summary>Closes the open message box, recording its text; false while none is open.</summary>
        public static Func<bool> CloseMessageBox(DialogResult answer = DialogResult.OK)
        {
            return () =>
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box == null)
                    return false;
                current.Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.DialogResult = answer;
                box.Close();
                return true;
            };
        }

        /// <summary>Runs an action on the first visible form of type T; false while none is open.</summary>
        public static Func<bool> On<T>(Action<T> action) where T : Form
        {
            return () =>
            {
                T form = Find<T>();
                if (form == null)
                    return false;
                action(form);
                return true;
            };
        }

        public static TField Field<TField>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (TField)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Sends a key through the control's own KeyDown event, as a key press would.</summary>
        public static void KeyDown(Control control, Keys keys)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(keys) });
        }
    }
}
