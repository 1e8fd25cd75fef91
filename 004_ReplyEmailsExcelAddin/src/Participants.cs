using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Interop.Excel;

namespace ReplyEmailsExcelAddin
{
    /// <summary>
    /// One person of an exported workbook: the rows (mails) they took part in and how.
    /// </summary>
    internal class Participant
    {
        /// <summary>
        /// This is the identity Find matches on; for a name with no known address it holds the name
        /// itself.
        /// </summary>
        public string Address = "";
        public string NewAddress = "";
        public string Alias = "";
        public bool Chosen;
        public bool From;
        public bool To;
        public bool CC;
        public DateTime? LastMail;
        /// <summary>
        /// One ParticipantRow object is shared by everyone in that row's From, To and CC cells.
        /// </summary>
        public readonly List<ParticipantRow> Rows = new List<ParticipantRow>();
    }

    internal class ParticipantRow
    {
        public int SheetIndex;
        public string SheetID;
        public int RowIndex;
        public string Subject;
        public bool CustomizeEmailContentIsEmpty;
    }

    /// <summary>
    /// Reads the participants of a workbook written by the export, and writes the participant
    /// document that RepliedEmails.ReplyEmails reads.
    /// </summary>
    internal static class Participants
    {
        // The export's own subject rule (one reply or forward prefix removed), so that a row's
        // subject finds its mail in ParticipantAndEmailMap.xml.
        private static readonly Regex ReplyPrefix = new Regex("^\\s*(转发|回复|FW|RE|答复|FWd)[\\s]*[:：](.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AddressPattern = new Regex(@"[\w.+'-]+@[\w-]+(\.[\w-]+)+");

        /// <summary>
        /// The folder of the workbook's saved mails and maps: the save folder and its Keywords.
        /// </summary>
        public static string MapFolder(Workbook workbook)
        {
            // No separator is inserted between the folder and Keywords.
            return EMEClassLibrary.Utils.GetExcelSaveFolder(false) + workbook.Keywords;
        }

        /// <summary>
        /// An XML map of the export, or null when there is none.
        /// </summary>
        public static XmlDocument LoadMap(string path)
        {
            // Only a missing file gives null; an existing file that is not well-formed XML makes
            // Load throw.
            if (!File.Exists(path))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs named in the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(path);
            return doc;
        }

        /// <summary>
        /// Everyone in the From, To and CC columns of every sheet, in the order met. Names are
        /// turned into addresses through the participant map (alias to address) where they can be.
        /// </summary>
        public static List<Participant> Read(Workbook workbook, XmlDocument participantMap)
        {
            List<Participant> result = new List<Participant>();
            // Excel collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= workbook.Worksheets.Count; i++)
            {
                Worksheet sheet = workbook.Worksheets[i] as Worksheet;
                string sheetID = SheetID(sheet);
                int rows = sheet.UsedRange.Rows.Count;
                // Row 1 is skipped as the header row.
                for (int r = 2; r <= rows; r++)
                {
                    string from = Text(sheet, r, 3), to = Text(sheet, r, 5), cc = Text(sheet, r, 6), subject = Text(sheet, r, 7);
                    if (from.Length + to.Length + cc.Length + subject.Length == 0)
                    {
                        continue;
                    }
                    ParticipantRow row = new ParticipantRow();
                    row.SheetIndex = i;
                    row.SheetID = sheetID;
                    row.RowIndex = r;
                    // The subject is stored in the map's form, for example "RE: Budget" becomes
                    // "Budget".
                    row.Subject = MapSubject(subject);
                    row.CustomizeEmailContentIsEmpty = Text(sheet, r, 9).Length == 0;
                    // The date from column B may be null when the cell holds neither an OLE date
                    // number nor parseable text.
                    DateTime? date = Date(((Range)sheet.Cells[r, 2]).Value2);
                    foreach (string token in Split(from))
                    {
                        // Only the sender passes column D as a fallback alias.
                        Participant p = Find(result, token, participantMap, Text(sheet, r, 4));
                        p.From = true;
                        Add(p, row, date);
                    }
                    foreach (string token in Split(to))
                    {
                        // Recipients pass no alias, so theirs comes from the map or from the name
                        // in the cell.
                        Participant p = Find(result, token, participantMap, "");
                        p.To = true;
                        Add(p, row, date);
                    }
                    foreach (string token in Split(cc))
                    {
                        Participant p = Find(result, token, participantMap, "");
                        p.CC = true;
                        Add(p, row, date);
                    }
                }
            }
            // Participants are in order of first appearance, which is also the dialog's initial
            // order.
            return result;
        }

        /// <summary>
        /// The participant document: the declaration, then Participants/Participant (Status "1"
        /// when chosen), each with its rows grouped by sheet.
        /// </summary>
        public static XmlDocument ToDocument(IEnumerable<Participant> participants)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("Participants"));
            foreach (Participant p in participants)
            {
                XmlElement pe = (XmlElement)root.AppendChild(doc.CreateElement("Participant"));
                // Status is the chosen flag; From, To and CC are written as "True" or "False" by
                // bool.ToString.
                pe.SetAttribute("Status", p.Chosen ? "1" : "0");
                pe.SetAttribute("From", p.From.ToString());
                pe.SetAttribute("To", p.To.ToString());
                pe.SetAttribute("CC", p.CC.ToString());
                pe.SetAttribute("Address", p.Address);
                // Normalized the same way as found addresses; an untouched cell stays empty.
                pe.SetAttribute("NewAddress", p.NewAddress.Trim().ToLower().Replace("'", ""));
                pe.SetAttribute("Alias", p.Alias);
                // GroupBy keeps groups in order of first appearance and rows in list order, so
                // sheets and rows come out in reading order.
                foreach (IGrouping<int, ParticipantRow> sheet in p.Rows.GroupBy(r => r.SheetIndex))
                {
                    XmlElement se = (XmlElement)pe.AppendChild(doc.CreateElement("Sheet"));
                    se.SetAttribute("Index", sheet.Key.ToString(CultureInfo.InvariantCulture));
                    // All rows of one sheet carry the same SheetID, so the first row supplies it.
                    se.SetAttribute("ID", sheet.First().SheetID);
                    foreach (ParticipantRow row in sheet)
                    {
                        XmlElement re = (XmlElement)se.AppendChild(doc.CreateElement("Row"));
                        re.SetAttribute("Index", row.RowIndex.ToString(CultureInfo.InvariantCulture));
                        re.SetAttribute("Subject", row.Subject);
                        re.SetAttribute("CustomizeEmailContentIsEmpty", row.CustomizeEmailContentIsEmpty.ToString());
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// The sheet's "MD5" property (the thread it holds), or "" for a sheet of single mails.
        /// </summary>
        private static string SheetID(Worksheet sheet)
        {
            // The property name is compared ignoring case, and the first match wins.
            for (int i = 1; i <= sheet.CustomProperties.Count; i++)
            {
                if (String.Equals(sheet.CustomProperties[i].Name, "MD5", StringComparison.OrdinalIgnoreCase))
                {
                    return (string)sheet.CustomProperties[i].Value;
                }
            }
            return "";
        }

        private static string Text(Worksheet sheet, int row, int column)
        {
            // Convert.ToString of a null value gives "", so empty cells read as an empty string;
            // numbers are formatted in the current culture.
            return Convert.ToString(((Range)sheet.Cells[row, column]).Value2, CultureInfo.CurrentCulture).Trim();
        }

        private static DateTime? Date(object value)
        {
            DateTime date;
            // Real date cells come through Value2 as OLE Automation doubles, where the fraction is
            // the time (.5 is 12:00). Text is parsed in the current culture.
            if (value is double)
            {
                return DateTime.FromOADate((double)value);
            }
            if (value != null && DateTime.TryParse(value.ToString(), out date))
            {
                return date;
            }
            return null;
        }

        private static string MapSubject(string subject)
        {
            Match match = ReplyPrefix.Match(subject);
            if (match.Success)
            {
                // Group 2 is the text after the colon. For example, "FW: RE: Plan" gives "RE:
                // Plan", so only one prefix is removed.
                subject = match.Groups[2].Value.Trim();
            }
            return subject.Replace("'", "");
        }

        private static IEnumerable<string> Split(string list)
        {
            // Both ';' and ',' separate entries; empty pieces from doubled separators are dropped.
            return list.Split(';', ',').Select(t => t.Trim()).Where(t => t.Length > 0);
        }

        /// <summary>
        /// The participant of a From/To/CC entry ("name &lt;address&gt;", an address or a name),
        /// made the first time it is met.
        /// </summary>
        private static Participant Find(List<Participant> participants, string token, XmlDocument participantMap, string alias)
        {
            // When the token contains an address, that address is used and the rest of the token
            // is dropped. Otherwise the whole token counts as a name and is looked up as an alias
            // in the map.
            Match match = AddressPattern.Match(token);
            string address = match.Success ? match.Value : AddressOfAlias(participantMap, token);
            string name = match.Success ? "" : token;
            // If no address is found either way, the raw token becomes the Address with its case
            // unchanged. For example, "Jane" with no map entry gives Address "Jane" and Alias
            // "Jane".
            address = address == null ? token : address.ToLower().Replace("'", "");
            Participant p = participants.FirstOrDefault(x => String.Equals(x.Address, address, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                p = new Participant();
                p.Address = address;
                participants.Add(p);
            }
            // Once an alias is non-empty, later entries do not change it.
            if (p.Alias.Length == 0)
            {
                // The alias comes first from the map's entry for this address, even if that
                // entry's Alias is empty. After that it falls back to the column D alias, then to
                // the name typed in the cell.
                p.Alias = AliasOfAddress(participantMap, address) ?? (alias.Length > 0 ? alias : name);
            }
            return p;
        }

        private static void Add(Participant p, ParticipantRow row, DateTime? date)
        {
            // Someone in both From and CC of one row records that row once, because Contains
            // compares the shared object.
            if (!p.Rows.Contains(row))
            {
                p.Rows.Add(row);
            }
            // LastMail keeps the latest date seen; a null date never replaces it.
            if (date.HasValue && (!p.LastMail.HasValue || date.Value > p.LastMail.Value))
            {
                p.LastMail = date;
            }
        }

        private static XmlElement MapEntry(XmlDocument participantMap, Func<XmlElement, bool> match)
        {
            // Each lookup scans the Participant children of the root Participants element and
            // returns the first match. A null map matches nothing.
            return participantMap == null ? null : participantMap.SelectNodes("Participants/Participant").Cast<XmlElement>().FirstOrDefault(match);
        }

        private static string AliasOfAddress(XmlDocument participantMap, string address)
        {
            XmlElement entry = MapEntry(participantMap, e => String.Equals(e.GetAttribute("Address"), address, StringComparison.OrdinalIgnoreCase));
            return entry == null ? null : entry.GetAttribute("Alias");
        }

        private static string AddressOfAlias(XmlDocument participantMap, string alias)
        {
            XmlElement entry = MapEntry(participantMap, e => String.Equals(e.GetAttribute("Alias"), alias, StringComparison.OrdinalIgnoreCase));
            return entry == null ? null : entry.GetAttribute("Address");
        }
    }
}
