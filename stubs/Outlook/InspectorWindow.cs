// Stand-in for Outlook's mail window (an inspector): shows one mail with the inspector's command
// bars above it. A mail not sent yet can be edited and sent; closing the window closes the
// inspector.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The mail's fields are copied into text boxes, all read-only once the mail is sent. Send
    /// writes the boxes back to the mail, setting Body, which drops the HTML body, only if the text
    /// differs from the shown one with line endings made CRLF, and shows any exception in a warning
    /// box instead of closing.
    /// </summary>
    internal class InspectorWindow : Form
    {
        private readonly MailItem mail;
        private readonly TextBox to = new TextBox();
        private readonly TextBox cc = new TextBox();
        private readonly TextBox subject = new TextBox();
        private readonly TextBox body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly string shownBody;

        private InspectorWindow(InspectorClass inspector)
        {
            mail = (MailItem)inspector.CurrentItem;
            Text = (string.IsNullOrEmpty(mail.Subject) ? "Untitled" : mail.Subject) + " - Message";
            Size = new Size(760, 560);
            StartPosition = FormStartPosition.CenterScreen;

            TableLayoutPanel header = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(4) };
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            if (mail.Sent)
                AddRow(header, "From:", new TextBox { Text = mail.SenderName + " <" + mail.SenderEmailAddress + ">" });
            AddRow(header, "To:", to);
            AddRow(header, "Cc:", cc);
            AddRow(header, "Subject:", subject);
            if (mail.Sent)
                AddRow(header, "Sent:", new TextBox { Text = mail.SentOn.ToString("f") });
            if (mail.AttachmentList.Count > 0)
                AddRow(header, "Attached:", new TextBox { Text = string.Join("; ", mail.AttachmentList.Where(a => !a.Hidden).Select(a => a.FileName)) });
            to.Text = mail.To;
            cc.Text = mail.CC;
            subject.Text = mail.Subject;
            shownBody = mail.Body ?? "";
            body.Text = shownBody.Replace("\r\n", "\n").Replace("\n", "\r\n");
            foreach (TextBox box in header.Controls.OfType<TextBox>().Concat(new[] { body }))
                box.ReadOnly = mail.Sent;

            Controls.Add(body);
            Controls.Add(header);
            if (!mail.Sent)
            {
                Button send = new Button { Text = "Send", Dock = DockStyle.Top };
                send.Click += (s, e) => Send();
                Controls.Add(send);
            }
            inspector.CommandBars.Attach(this);
            FormClosed += (s, e) => inspector.Close();
        }

        internal static void Open(InspectorClass inspector, bool modal)
        {
            InspectorWindow window = new InspectorWindow(inspector);
            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }

        private static void AddRow(TableLayoutPanel header, string caption, TextBox box)
        {
            box.Dock = DockStyle.Fill;
            header.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            header.Controls.Add(box);
        }

        private void Send()
        {
            try
            {
                mail.To = to.Text;
                mail.CC = cc.Text;
                mail.Subject = subject.Text;
                if (body.Text != shownBody.Replace("\r\n", "\n").Replace("\n", "\r\n"))
                    mail.Body = body.Text;
                mail.Send();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Send", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
