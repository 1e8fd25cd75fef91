// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the Application and its
// Session, the explorer with its folder and selection, inspectors, folders, mails and contacts,
// with only the members the add-ins and the export library call. The data is the mailbox file of
// Mailbox.cs; every Application of a process shares one explorer and one Inspectors collection,
// which the host program's window drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Objects are found through Mailbox.Current, which re-reads the mailbox setting on each call;
    /// Send moves the mail object itself into the SentMail folder, and Reply and CreateItem give
    /// new mails GUID entry IDs.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0,
        olContactItem = 2
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2
    }

    public delegate void ExplorerEvents_CloseEventHandler();

    public delegate void InspectorEvents_CloseEventHandler();

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public class Application
    {
        private static readonly object sync = new object();

        public Application()
        {
            // Opening the mailbox here, as Outlook opens its profile, reports a missing one early.
            Mailbox box = Mailbox.Current;
        }

        /// <summary>The explorer (main window) of this process.</summary>
        public Explorer ActiveExplorer()
        {
            Mailbox box = Mailbox.Current;
            lock (sync)
            {
                // Outlook returns null when no explorer is open; this stub creates one on first
                // call, on the Inbox or else the first folder.
                if (box.Explorer == null)
                    box.Explorer = new ExplorerClass(box.Folder("Inbox") ?? box.Folders.FirstOrDefault());
                return box.Explorer;
            }
        }

        public Inspectors Inspectors
        {
            get { return Mailbox.Current.Inspectors; }
        }

        public NameSpace Session
        {
            get { return new NameSpace(); }
        }

        /// <summary>A new, unsent mail.</summary>
        public object CreateItem(OlItemType ItemType)
        {
            // Outlook also creates contacts and other item types here; this stub throws for
            // anything but a mail.
            if (ItemType != OlItemType.olMailItem)
                throw new COMException("The stand-in creates mails only.");
            return new MailItem { EntryID = Mailbox.NewEntryID() };
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class NameSpace
    {
        /// <summary>The mail or contact with this entry ID; an unknown ID throws, as in Outlook.</summary>
        public object GetItemFromID(string EntryID, object StoreID)
        {
            // StoreID is ignored: the ID is looked up in every folder of the one mailbox, where
            // Outlook uses StoreID to pick the store.
            object item = string.IsNullOrEmpty(EntryID) ? null : Mailbox.Current.FindItem(EntryID);
            if (item == null)
                throw new COMException("The item could not be found: " + EntryID);
            return item;
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            MAPIFolder folder = Mailbox.Current.Folders.FirstOrDefault(f => f.EntryID == EntryIDFolder);
            if (folder == null)
                throw new COMException("The folder could not be found: " + EntryIDFolder);
            return folder;
        }
    }

    public class Explorer
    {
        private readonly List<object> selection = new List<object>();

        internal Explorer(MAPIFolder folder)
        {
            CurrentFolder = folder;
        }

        public MAPIFolder CurrentFolder { get; set; }

        /// <summary>The items selected in the explorer's mail list, at the time of the call.</summary>
        public Selection Selection
        {
            get
            {
                lock (selection)
                    return new Selection(selection.ToList());
            }
        }

        public void ClearSelection()
        {
            lock (selection)
                selection.Clear();
        }

        public void AddToSelection(object Item)
        {
            lock (selection)
                selection.Add(Item);
        }
    }

    public class ExplorerClass : Explorer
    {
        internal ExplorerClass(MAPIFolder folder)
            : base(folder)
        {
            CommandBars = new CommandBars();
        }

        public event ExplorerEvents_CloseEventHandler ExplorerEvents_Event_Close;

        public CommandBars CommandBars { get; private set; }

        /// <summary>Closes the explorer, raising its Close event.</summary>
        public void Close()
        {
            // Outlook's Close shuts the explorer window; this only raises the Close event, and the
            // host window calls it on closing.
            ExplorerEvents_CloseEventHandler handler = ExplorerEvents_Event_Close;
            if (handler != null)
                handler();
        }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> items;

        internal Selection(List<object> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class MAPIFolder
    {
        private readonly Mailbox mailbox;

        internal MAPIFolder(Mailbox mailbox, string name, string type, string entryID)
        {
            this.mailbox = mailbox;
            Name = name;
            Type = type;
            EntryID = entryID;
            Items = new Items();
        }

        /// <summary>Inbox, SentMail, Contacts or Mail.</summary>
        internal string Type { get; private set; }

        public string Name { get; private set; }

        public string EntryID { get; private set; }

        public string StoreID
        {
            get { return mailbox.StoreID; }
        }

        public string FullFolderPath
        {
            get { return "\\\\" + mailbox.Name + "\\" + Name; }
        }

        public OlItemType DefaultItemType
        {
            get { return Type == "Contacts" ? OlItemType.olContactItem : OlItemType.olMailItem; }
        }

        public Items Items { get; private set; }
    }

    public class Items : IEnumerable
    {
        internal readonly List<object> List = new List<object>();

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>1-based, as in Outlook.</summary>
        public object this[object Index]
        {
            // Outlook also accepts a string matching the items' default property; this stub
            // converts any index to an int, so such a string throws.
            get { return List[Convert.ToInt32(Index) - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    public class ContactItem
    {
        public string EntryID { get; internal set; }

        public string FullName { get; set; }

        public string Email1Address { get; set; }

        public object Parent { get; internal set; }
    }

    public class MailItem
    {
        internal readonly List<Recipient> Recipients = new List<Recipient>();
        internal readonly List<Attachment> AttachmentList = new List<Attachment>();
        internal string PlainBody;
        internal string HtmlText;
        internal bool Sent;

        public string EntryID { get; internal set; }

        public string Subject { get; set; }

        public string SenderName { get; internal set; }

        public string SenderEmailAddress { get; internal set; }

        public DateTime SentOn { get; internal set; }

        public object Parent { get; internal set; }

        /// <summary>
        /// A plain stored value: setting it converts nothing and reading it does not report which
        /// body the mail holds, unlike Outlook.
        /// </summary>
        public OlBodyFormat BodyFormat { get; set; }

        public string To
        {
            get { return Display(false); }
            set { SetRecipients(value, false); }
        }

        public string CC
        {
            get { return Display(true); }
            set { SetRecipients(value, true); }
        }

        /// <summary>The plain text, taken from the HTML body when the mail has only that.</summary>
        public string Body
        {
            get { return PlainBody ?? (HtmlText == null ? null : HtmlToText(HtmlText)); }
            set { SetBodies(value, null); }
        }

        /// <summary>The HTML body, built from the plain text when the mail has only that.</summary>
        public string HTMLBody
        {
            get { return HtmlText ?? "<html><body>" + TextToHtml(PlainBody ?? "") + "</body></html>"; }
            set { SetBodies(null, value); }
        }

        /// <summary>Opens the mail in an inspector window, as Outlook does.</summary>
        public void Display(object Modal)
        {
            InspectorClass inspector = new InspectorClass(this);
            new Application().Inspectors.Raise(inspector);
            InspectorWindow.Open(inspector, Modal is bool && (bool)Modal);
        }

        /// <summary>
        /// Sends the mail: every recipient needs an address, given or found by name in the
        /// contacts; the mail is then kept in Sent Items and the mailbox file is saved.
        /// </summary>
        public void Send()
        {
            Mailbox box = Mailbox.Current;
            if (Recipients.Count == 0)
                throw new COMException("There must be at least one name in the To, Cc or Bcc box.");
            List<Recipient> resolved = new List<Recipient>();
            foreach (Recipient r in Recipients)
            {
                string address = Regex.IsMatch(r.Address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") ? r.Address : box.ResolveName(r.Name.Length > 0 ? r.Name : r.Address);
                if (address == null)
                    throw new COMException("Outlook does not recognize one or more names: " + r.Display);
                resolved.Add(new Recipient(r.Name, address, r.IsCc));
            }
            Recipients.Clear();
            Recipients.AddRange(resolved);
            MAPIFolder sent = box.Folder("SentMail");
            SenderName = box.OwnerName;
            SenderEmailAddress = box.OwnerAddress;
            SentOn = DateTime.Now;
            Sent = true;
            Parent = sent;
            sent.Items.List.Add(this);
            box.Save();
        }

        /// <summary>A new mail to the sender, "RE: " before the subject, the original quoted under it.</summary>
        public MailItem Reply()
        {
            MailItem reply = new MailItem { EntryID = Mailbox.NewEntryID(), Subject = "RE: " + Subject };
            reply.Recipients.Add(new Recipient(SenderName, SenderEmailAddress, false));
            StringBuilder quote = new StringBuilder("<div><br></div><div><hr><b>From:</b> ");
            quote.Append(WebUtility.HtmlEncode(SenderName + (SenderEmailAddress.Length > 0 ? " [mailto:" + SenderEmailAddress + "]" : "")));
            quote.Append("<br><b>Sent:</b> ").Append(SentOn.ToString("dddd, MMMM d, yyyy h:mm tt", CultureInfo.InvariantCulture));
            quote.Append("<br><b>To:</b> ").Append(WebUtility.HtmlEncode(To));
            if (CC.Length > 0)
                quote.Append("<br><b>Cc:</b> ").Append(WebUtility.HtmlEncode(CC));
            quote.Append("<br><b>Subject:</b> ").Append(WebUtility.HtmlEncode(Subject ?? "")).Append("</div>");
            Match body = Regex.Match(HTMLBody, "<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            quote.Append(body.Success ? body.Groups[1].Value : HTMLBody);
            reply.HtmlText = "<html><body>" + quote + "</body></html>";
            return reply;
        }

        /// <summary>Writes the mail as a web archive (.mht): its headers, then its HTML body.</summary>
        public void SaveAs(string Path, object Type)
        {
            // Type is ignored: Outlook writes the format Type names, such as .msg or .txt, while
            // this stub always writes these headers and the HTML body as one text/html part.
            StringBuilder mht = new StringBuilder();
            mht.Append("From: ").Append(SenderName).Append(" <").Append(SenderEmailAddress).Append(">\r\n");
            mht.Append("To: ").Append(To).Append("\r\n");
            if (CC.Length > 0)
                mht.Append("Cc: ").Append(CC).Append("\r\n");
            mht.Append("Subject: ").Append(Subject).Append("\r\n");
            mht.Append("Date: ").Append(SentOn.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            mht.Append("MIME-Version: 1.0\r\nContent-Type: text/html; charset=\"utf-8\"\r\n\r\n");
            mht.Append(HTMLBody);
            File.WriteAllText(Path, mht.ToString(), Encoding.UTF8);
        }

        internal void SetBodies(string text, string html)
        {
            PlainBody = text;
            HtmlText = html;
        }

        private string Display(bool cc)
        {
            return string.Join("; ", Recipients.Where(r => r.IsCc == cc).Select(r => r.Display));
        }

        private void SetRecipients(string text, bool cc)
        {
            Recipients.RemoveAll(r => r.IsCc == cc);
            Recipients.AddRange(Recipient.Parse(text, cc));
        }

        internal static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|hr|/tr)\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }

        private static string TextToHtml(string text)
        {
            return WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>");
        }
    }

    public class Inspector
    {
        internal Inspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }
    }

    public class InspectorClass : Inspector
    {
        internal InspectorClass(object item)
            : base(item)
        {
            CommandBars = new CommandBars();
        }

        public event InspectorEvents_CloseEventHandler InspectorEvents_Event_Close;

        public CommandBars CommandBars { get; private set; }

        /// <summary>Closes the inspector, raising its Close event.</summary>
        public void Close()
        {
            // Outlook's Inspector.Close takes a save mode; this one takes none and only raises the
            // Close event.
            InspectorEvents_CloseEventHandler handler = InspectorEvents_Event_Close;
            if (handler != null)
                handler();
        }
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Raise(Inspector inspector)
        {
            InspectorsEvents_NewInspectorEventHandler handler = NewInspector;
            if (handler != null)
                handler(inspector);
        }
    }
}
