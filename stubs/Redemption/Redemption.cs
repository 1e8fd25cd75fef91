// Stand-in for Redemption, the library that reads Outlook's data through extended MAPI: a session
// over the same mailbox file as the Outlook stand-in, with messages, recipients and their address
// entries, attachments, stores and folders, and only the members the export library and the
// Excel add-in call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderContacts = 10
    }

    public enum rdoSaveAsType
    {
        olMHTML = 10
    }

    public enum rdoItemType
    {
        olMailItem = 0
    }

    public enum rdoAttachmentType
    {
        olByValue = 1
    }

    public class RDOSession
    {
        private Mailbox mailbox;

        public void Logon()
        {
            mailbox = Mailbox.Current;
        }

        /// <summary>
        /// This stub ignores all six arguments and opens the one shared mailbox; Redemption uses
        /// them to log on to the named profile and can show the logon dialog.
        /// </summary>
        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMailbox)
        {
            Logon();
        }

        private Mailbox Box
        {
            get
            {
                if (mailbox == null)
                    throw new COMException("The session is not logged on.");
                return mailbox;
            }
        }

        /// <summary>The message with this entry ID; an unknown ID throws (MAPI_E_NOT_FOUND).</summary>
        public RDOMail GetMessageFromID(string EntryID, object StoreID, object Flags)
        {
            // StoreID and Flags are ignored here; Redemption can use the store ID to open the
            // store that holds the message.
            MailItem mail = string.IsNullOrEmpty(EntryID) ? null : Box.FindItem(EntryID) as MailItem;
            if (mail == null)
                throw new COMException("MAPI_E_NOT_FOUND: " + EntryID);
            return new RDOMail(mail);
        }

        public RDOStore GetStoreFromID(string StoreID, object Flags)
        {
            if (StoreID != Box.StoreID)
                throw new COMException("MAPI_E_NOT_FOUND: store " + StoreID);
            return new RDOStore(Box);
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOStore(Box).GetDefaultFolder(FolderType);
        }
    }

    public class RDOSessionClass : RDOSession
    {
    }

    public class RDOStore
    {
        private readonly Mailbox mailbox;

        internal RDOStore(Mailbox mailbox)
        {
            this.mailbox = mailbox;
        }

        public string EntryID
        {
            get { return mailbox.StoreID; }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            // Any folder type other than contacts or sent mail opens the inbox in this stub,
            // whereas Redemption opens the folder that was asked for.
            string type = FolderType == rdoDefaultFolders.olFolderContacts ? "Contacts" : FolderType == rdoDefaultFolders.olFolderSentMail ? "SentMail" : "Inbox";
            MAPIFolder folder = mailbox.Folder(type);
            if (folder == null)
                throw new COMException("MAPI_E_NOT_FOUND: " + FolderType);
            return new RDOFolder(folder);
        }
    }

    public class RDOFolder
    {
        private readonly MAPIFolder folder;

        internal RDOFolder(MAPIFolder folder)
        {
            this.folder = folder;
        }

        public string EntryID
        {
            get { return folder.EntryID; }
        }

        public RDOItems Items
        {
            get { return new RDOItems(folder); }
        }
    }

    public class RDOItems
    {
        private readonly MAPIFolder folder;

        internal RDOItems(MAPIFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>A new message in the folder.</summary>
        public RDOMail Add(object Type)
        {
            // Type is ignored: this stub always creates a mail item, while Redemption creates an
            // item of the type or message class it is given.
            MailItem mail = (MailItem)new Microsoft.Office.Interop.Outlook.Application().CreateItem(OlItemType.olMailItem);
            mail.Parent = folder;
            folder.Items.List.Add(mail);
            return new RDOMail(mail);
        }
    }

    public class RDOMail
    {
        private readonly MailItem mail;

        internal RDOMail(MailItem mail)
        {
            this.mail = mail;
        }

        public string EntryID
        {
            get { return mail.EntryID; }
        }

        public string Subject
        {
            get { return mail.Subject; }
        }

        public string HTMLBody
        {
            get { return mail.HTMLBody; }
        }

        public string To
        {
            get { return mail.To; }
        }

        public string CC
        {
            get { return mail.CC; }
        }

        public string SenderName
        {
            get { return mail.SenderName; }
        }

        public string SenderEmailAddress
        {
            get { return mail.SenderEmailAddress; }
        }

        public DateTime SentOn
        {
            get { return mail.SentOn; }
        }

        /// <summary>The code page the message text is decoded with; the stand-in keeps text as Unicode.</summary>
        public int InternetCodepage { get; set; }

        /// <summary>Only embedded messages have one here, and the stand-in keeps none.</summary>
        public string ConversationIndex
        {
            get { return null; }
        }

        public RDORecipients Recipients
        {
            get { return new RDORecipients(mail.Recipients); }
        }

        public RDOAttachments Attachments
        {
            get { return new RDOAttachments(mail); }
        }

        public void SaveAs(string Path, object Type)
        {
            mail.SaveAs(Path, Type);
        }
    }

    public class RDORecipients : IEnumerable
    {
        private readonly List<Recipient> recipients;

        internal RDORecipients(List<Recipient> recipients)
        {
            this.recipients = recipients;
        }

        public IEnumerator GetEnumerator()
        {
            return recipients.Select(r => new RDORecipient(r)).ToList().GetEnumerator();
        }
    }

    public class RDORecipient
    {
        internal RDORecipient(Recipient recipient)
        {
            Name = recipient.Display;
            AddressEntry = new RDOAddressEntry(recipient.Display, recipient.Address);
        }

        public string Name { get; private set; }

        public RDOAddressEntry AddressEntry { get; private set; }
    }

    public class RDOAddressEntry
    {
        internal RDOAddressEntry(string name, string address)
        {
            Name = name;
            SMTPAddress = address;
        }

        public string Name { get; private set; }

        /// <summary>The SMTP address; empty for a recipient known by name only.</summary>
        public string SMTPAddress { get; private set; }
    }

    public class RDOAttachments : IEnumerable
    {
        private readonly MailItem mail;

        internal RDOAttachments(MailItem mail)
        {
            this.mail = mail;
        }

        /// <summary>Copies an attachment (by value) into this message at the 1-based Position.</summary>
        public RDOAttachment Add(object Source, object Type, object Position, object DisplayName)
        {
            Attachment source = Source is RDOAttachment ? ((RDOAttachment)Source).Data : new Attachment { FileName = System.IO.Path.GetFileName(Source.ToString()), Data = File.ReadAllBytes(Source.ToString()) };
            Attachment copy = new Attachment { FileName = DisplayName as string ?? "", Data = source.Data, Hidden = source.Hidden };
            if (copy.FileName.Length == 0)
                copy.FileName = source.FileName;
            int index = Math.Max(0, Math.Min(mail.AttachmentList.Count, Convert.ToInt32(Position) - 1));
            mail.AttachmentList.Insert(index, copy);
            return new RDOAttachment(copy);
        }

        public IEnumerator GetEnumerator()
        {
            return mail.AttachmentList.Select(a => new RDOAttachment(a)).ToList().GetEnumerator();
        }
    }

    public class RDOAttachment
    {
        internal RDOAttachment(Attachment data)
        {
            Data = data;
        }

        internal Attachment Data { get; private set; }

        public string FileName
        {
            get { return Data.FileName; }
        }

        public bool Hidden
        {
            get { return Data.Hidden; }
            set { Data.Hidden = value; }
        }

        /// <summary>The attachment's bytes (a byte array).</summary>
        public object AsArray
        {
            get { return Data.Data; }
        }

        /// <summary>The stand-in keeps file attachments only.</summary>
        public RDOMail EmbeddedMsg
        {
            get { return null; }
        }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Data.Data);
        }

        public object get_Fields(object PropTag)
        {
            object value;
            Data.Fields.TryGetValue(Convert.ToInt32(PropTag), out value);
            return value;
        }

        public void set_Fields(object PropTag, object Value)
        {
            Data.Fields[Convert.ToInt32(PropTag)] = Value;
        }
    }
}
