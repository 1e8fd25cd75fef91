// Stand-in for Outlook's message store: a mailbox file (plain XML, see the README) holding one
// store, its folders and their mails and contacts. Its path comes from the environment variable
// OUTLOOK_MAILBOX, else from the registry value HKCU\Software\OfficeStandIn\Outlook "Mailbox", so
// every process that creates an Outlook Application or logs on a Redemption session reaches the
// same mailbox. A sent mail is stored in Sent Items and the file is written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The mailbox is loaded on first use and loaded again only when the configured path changes,
    /// so a process keeps working on its in-memory copy, and Save rewrites the whole file from that
    /// copy under the same lock. When the file leaves out an entry ID, Load derives one as an MD5
    /// hex digest: of the file path for the store, of the store ID and folder name for a folder,
    /// and of the folder ID and the element's position for an item, so an unchanged file gives the
    /// same IDs on every load. Missing attributes get defaults, such as a SentOn of 2000-01-01, and
    /// every loaded mail is marked as sent.
    /// </summary>
    internal class Mailbox
    {
        internal const string SettingKey = @"Software\OfficeStandIn\Outlook";
        private static readonly object sync = new object();
        private static Mailbox current;

        internal string Path;
        internal string StoreID = "";
        internal string Name = "";
        internal string OwnerName = "";
        internal string OwnerAddress = "";
        internal readonly List<MAPIFolder> Folders = new List<MAPIFolder>();

        /// <summary>The process's explorer and inspectors, which the host's windows drive.</summary>
        internal ExplorerClass Explorer;
        internal Inspectors Inspectors = new Inspectors();

        /// <summary>The mailbox named by the setting, loaded once per process and path.</summary>
        internal static Mailbox Current
        {
            get
            {
                lock (sync)
                {
                    string path = Environment.GetEnvironmentVariable("OUTLOOK_MAILBOX");
                    if (string.IsNullOrEmpty(path))
                    {
                        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingKey))
                            path = key == null ? null : key.GetValue("Mailbox") as string;
                    }
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        throw new InvalidOperationException("No mailbox file: set OUTLOOK_MAILBOX or HKCU\\" + SettingKey + " Mailbox.");
                    if (current == null || current.Path != path)
                        current = Load(path);
                    return current;
                }
            }
        }

        /// <summary>Makes path the mailbox of this process and of the processes started after it.</summary>
        internal static void Use(string path)
        {
            path = System.IO.Path.GetFullPath(path);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingKey))
                key.SetValue("Mailbox", path);
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", path);
        }

        internal MAPIFolder Folder(string type)
        {
            return Folders.FirstOrDefault(f => f.Type == type);
        }

        internal object FindItem(string entryID)
        {
            return Folders.SelectMany(f => f.Items.List).FirstOrDefault(i => EntryIDOf(i) == entryID);
        }

        internal static string EntryIDOf(object item)
        {
            return item is MailItem ? ((MailItem)item).EntryID : item is ContactItem ? ((ContactItem)item).EntryID : null;
        }

        /// <summary>The address of a contact with this full name, or null.</summary>
        internal string ResolveName(string name)
        {
            MAPIFolder contacts = Folder("Contacts");
            ContactItem contact = contacts == null ? null : contacts.Items.List.OfType<ContactItem>().FirstOrDefault(c => string.Equals(c.FullName, name, StringComparison.OrdinalIgnoreCase));
            return contact == null ? null : contact.Email1Address;
        }

        private static Mailbox Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            Mailbox box = new Mailbox { Path = path };
            box.StoreID = Attr(root, "StoreID", Hash(path));
            box.OwnerName = Attr(root, "OwnerName", "");
            box.OwnerAddress = Attr(root, "OwnerAddress", "");
            box.Name = Attr(root, "Name", "Mailbox - " + box.OwnerName);
            foreach (XmlElement f in root.SelectNodes("Folder"))
            {
                MAPIFolder folder = new MAPIFolder(box, Attr(f, "Name", "Folder"), Attr(f, "Type", "Mail"), Attr(f, "EntryID", Hash(box.StoreID + "/" + Attr(f, "Name", ""))));
                int index = 0;
                foreach (XmlElement e in f.ChildNodes.OfType<XmlElement>())
                {
                    string id = Attr(e, "EntryID", Hash(folder.EntryID + "/" + index++));
                    if (e.Name == "Contact")
                        folder.Items.List.Add(new ContactItem { EntryID = id, FullName = Attr(e, "FullName", ""), Email1Address = Attr(e, "Email", ""), Parent = folder });
                    else if (e.Name == "Mail")
                        folder.Items.List.Add(ReadMail(e, id, folder));
                }
                box.Folders.Add(folder);
            }
            return box;
        }

        private static MailItem ReadMail(XmlElement e, string id, MAPIFolder folder)
        {
            MailItem mail = new MailItem
            {
                EntryID = id,
                Subject = e.HasAttribute("Subject") ? e.GetAttribute("Subject") : null,
                SenderName = Attr(e, "SenderName", ""),
                SenderEmailAddress = Attr(e, "SenderAddress", ""),
                SentOn = DateTime.Parse(Attr(e, "SentOn", "2000-01-01T00:00:00"), CultureInfo.InvariantCulture),
                Parent = folder,
                Sent = true
            };
            foreach (XmlElement r in e.SelectNodes("To|Cc"))
                mail.Recipients.Add(new Recipient(Attr(r, "Name", ""), Attr(r, "Address", ""), r.Name == "Cc"));
            XmlNode body = e.SelectSingleNode("Body");
            XmlNode html = e.SelectSingleNode("HTMLBody");
            mail.SetBodies(body == null ? null : body.InnerText, html == null ? null : html.InnerText);
            foreach (XmlElement a in e.SelectNodes("Attachment"))
                mail.AttachmentList.Add(new Attachment { FileName = Attr(a, "FileName", "attachment"), Data = Convert.FromBase64String(a.InnerText.Trim()), Hidden = Attr(a, "Hidden", "") == "true" });
            return mail;
        }

        /// <summary>Writes the whole mailbox back to its file.</summary>
        internal void Save()
        {
            lock (sync)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Mailbox");
                doc.AppendChild(root);
                root.SetAttribute("StoreID", StoreID);
                root.SetAttribute("Name", Name);
                root.SetAttribute("OwnerName", OwnerName);
                root.SetAttribute("OwnerAddress", OwnerAddress);
                foreach (MAPIFolder folder in Folders)
                {
                    XmlElement f = Child(root, "Folder");
                    f.SetAttribute("EntryID", folder.EntryID);
                    f.SetAttribute("Name", folder.Name);
                    f.SetAttribute("Type", folder.Type);
                    foreach (object item in folder.Items.List)
                    {
                        if (item is ContactItem)
                        {
                            ContactItem c = (ContactItem)item;
                            XmlElement e = Child(f, "Contact");
                            e.SetAttribute("EntryID", c.EntryID);
                            e.SetAttribute("FullName", c.FullName);
                            e.SetAttribute("Email", c.Email1Address);
                        }
                        else
                        {
                            WriteMail(Child(f, "Mail"), (MailItem)item);
                        }
                    }
                }
                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, CheckCharacters = false };
                using (XmlWriter writer = XmlWriter.Create(Path, settings))
                    doc.Save(writer);
            }
        }

        private static void WriteMail(XmlElement e, MailItem mail)
        {
            e.SetAttribute("EntryID", mail.EntryID);
            if (mail.Subject != null)
                e.SetAttribute("Subject", mail.Subject);
            e.SetAttribute("SenderName", mail.SenderName);
            e.SetAttribute("SenderAddress", mail.SenderEmailAddress);
            e.SetAttribute("SentOn", mail.SentOn.ToString("s", CultureInfo.InvariantCulture));
            foreach (Recipient r in mail.Recipients)
            {
                XmlElement re = Child(e, r.IsCc ? "Cc" : "To");
                re.SetAttribute("Name", r.Name);
                re.SetAttribute("Address", r.Address);
            }
            if (mail.PlainBody != null)
                Child(e, "Body").InnerText = mail.PlainBody;
            if (mail.HtmlText != null)
                Child(e, "HTMLBody").InnerText = mail.HtmlText;
            foreach (Attachment a in mail.AttachmentList)
            {
                XmlElement ae = Child(e, "Attachment");
                ae.SetAttribute("FileName", a.FileName);
                if (a.Hidden)
                    ae.SetAttribute("Hidden", "true");
                ae.InnerText = Convert.ToBase64String(a.Data);
            }
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        private static string Attr(XmlElement e, string name, string fallback)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : fallback;
        }

        internal static string Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        internal static string NewEntryID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    /// <summary>One recipient of a mail: a display name and an address (either may be empty).</summary>
    internal class Recipient
    {
        internal readonly string Name;
        internal readonly string Address;
        internal readonly bool IsCc;

        internal Recipient(string name, string address, bool isCc)
        {
            Name = name ?? "";
            Address = address ?? "";
            IsCc = isCc;
        }

        internal string Display
        {
            get { return Name.Length > 0 ? Name : Address; }
        }

        /// <summary>
        /// Reads "Name &lt;address&gt;", a bare address or a bare name from a ';' or ','
        /// separated list.
        /// </summary>
        internal static List<Recipient> Parse(string text, bool isCc)
        {
            List<Recipient> list = new List<Recipient>();
            foreach (string part in (text ?? "").Split(';', ','))
            {
                string token = part.Trim();
                if (token.Length == 0)
                    continue;
                int lt = token.IndexOf('<');
                if (lt >= 0 && token.EndsWith(">"))
                    list.Add(new Recipient(token.Substring(0, lt).Trim().Trim('"'), token.Substring(lt + 1, token.Length - lt - 2).Trim(), isCc));
                else if (token.Contains("@"))
                    list.Add(new Recipient("", token, isCc));
                else
                    list.Add(new Recipient(token, "", isCc));
            }
            return list;
        }
    }

    internal class Attachment
    {
        internal string FileName = "";
        internal byte[] Data = new byte[0];
        internal bool Hidden;
        internal readonly Dictionary<int, object> Fields = new Dictionary<int, object>();
    }
}
