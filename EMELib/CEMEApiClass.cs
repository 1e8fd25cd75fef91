using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace EMELib
{
    /// <summary>
    /// The mail-thread engine. It splits a mail body into the mail's own text and the earlier
    /// messages quoted under it, and keeps the messages of one thread in a thread file (HTML, one
    /// element per message) that it reads back by index.
    /// </summary>
    public class CEMEApiClass
    {
        /// <summary>Folder of the thread files the engine names itself, under the save folder.</summary>
        private const string ThreadFolder = "Threads";

        /// <summary>Stands for a horizontal rule while a body is handled as lines.</summary>
        private const string RuleLine = "\u0001rule";

        private static readonly Regex HeaderField = new Regex(@"^\*?(From|Sent|Date|To|Cc|Subject|发件人|发送时间|日期|收件人|抄送|主题)\*?\s*[:：]\*?\s*(.*)$", RegexOptions.IgnoreCase);
        private static readonly Regex OriginalMessage = new Regex(@"^-{2,}\s*(Original Message|原始邮件)\s*-{2,}$", RegexOptions.IgnoreCase);
        private static readonly Regex ReplyPrefix = new Regex(@"^\s*(RE|FW|FWD|回复|转发|答复)\s*[:：]\s*", RegexOptions.IgnoreCase);

        private class Message
        {
            public string Hash = "";
            public string EntryID = "";
            public string From = "";
            public string To = "";
            public string Cc = "";
            public string Date = "";
            public string Subject = "";
            public string Body = "";
            public string Attachments = "";
        }

        /// <summary>
        /// Splits one mail. sections is a string[n,7]: 0 hash of the section's text, 1 from, 2 to,
        /// 3 cc, 4 date, 5 subject (escaped as the callers escape it), 6 the section's body as
        /// HTML. Row 0 is the mail itself; the quoted messages follow, newest first. sections is
        /// null only when the body cannot be read.
        /// </summary>
        public void EMEApi_Split_CEM(int flag, string htmlBody, string from, string to, string cc, string sentTime, string subject, out string errorMessage, out object sections)
        {
            sections = null;
            List<Message> messages = Split(htmlBody, "", from, to, cc, sentTime, subject, "", out errorMessage);
            if (messages == null)
            {
                return;
            }
            sections = Table(messages, m => new[] { m.Hash, m.From, m.To, m.Cc, m.Date, m.Subject, m.Body });
        }

        /// <summary>
        /// Splits the mail and writes its messages into the thread file at path. An empty path
        /// lets the engine choose it: a file named after the mail's thread (its subject without
        /// reply and forward prefixes) in the engine's folder under saveFolder. flag 1 writes the
        /// file anew; flag 0 merges into the existing file, skipping the messages it already
        /// holds. aemCount returns the number of messages in the file.
        /// </summary>
        public void EMEApi_Build_SBM_Export(string saveFolder, int flag, string htmlBody, string entryID, string from, string to, string cc, string sentTime, string subject, string attachments, ref string path, ref int aemCount, ref string errorMessage)
        {
            string error;
            List<Message> messages = Split(htmlBody, entryID, from, to, cc, sentTime, subject, attachments, out error);
            errorMessage = error;
            if (messages == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(path))
            {
                string folder = Path.Combine(saveFolder, ThreadFolder);
                Directory.CreateDirectory(folder);
                path = Path.Combine(folder, GetThreadId(subject) + ".html");
            }

            List<Message> thread = flag == 1 ? new List<Message>() : Read(path);
            foreach (Message message in messages)
            {
                Message held = thread.FirstOrDefault(m => m.Hash == message.Hash);
                if (held == null)
                {
                    thread.Add(message);
                }
                else if (held.EntryID.Length == 0 && message.EntryID.Length > 0)
                {
                    // A message first met as a quotation is now met as the mail itself, which
                    // knows its entry ID, attachments and exact headers.
                    thread[thread.IndexOf(held)] = message;
                }
            }
            // Oldest first, so the last index is the newest message.
            thread = thread.OrderBy(m => ParseDate(m.Date)).ToList();
            Write(path, thread, subject);
            aemCount = thread.Count;
        }

        public void EMEApi_Get_AEM_Count(string path, ref int aemCount)
        {
            aemCount = Read(path).Count;
        }

        /// <summary>
        /// Message index of the thread file. newHtmlBody is its body; htmlBody gives back the
        /// attachment list ("cid:name|cid:name") the mail was built with.
        /// </summary>
        public void EMEApi_Get_AEM_ByIndex(string path, int index, out string entryID, ref string from, ref string date, ref string to, ref string cc, out string subject, ref string htmlBody, out string newHtmlBody)
        {
            List<Message> thread = Read(path);
            Message m = index >= 0 && index < thread.Count ? thread[index] : new Message();
            entryID = m.EntryID;
            from = m.From;
            date = m.Date;
            to = m.To;
            cc = m.Cc;
            subject = m.Subject;
            htmlBody = m.Attachments;
            newHtmlBody = m.Body;
        }

        /// <summary>
        /// The number of messages in the thread file; messages becomes a string[count,7]: 0 entry
        /// ID, 1 subject, 2 date, 3 from, 4 to, 5 cc, 6 attachment list.
        /// </summary>
        public int EMEApi_GetSbmInfor(string path, ref object messages)
        {
            List<Message> thread = Read(path);
            messages = Table(thread, m => new[] { m.EntryID, m.Subject, m.Date, m.From, m.To, m.Cc, m.Attachments });
            return thread.Count;
        }

        /// <summary>One row of seven fields per message.</summary>
        private static string[,] Table(List<Message> messages, Func<Message, string[]> fields)
        {
            string[,] table = new string[messages.Count, 7];
            for (int i = 0; i < messages.Count; i++)
            {
                string[] row = fields(messages[i]);
                for (int j = 0; j < row.Length; j++)
                {
                    table[i, j] = row[j];
                }
            }
            return table;
        }

        #region Split

        private static List<Message> Split(string body, string entryID, string from, string to, string cc, string sentTime, string subject, string attachments, out string errorMessage)
        {
            errorMessage = "";
            if (body == null)
            {
                errorMessage = "The mail has no body to read.";
                return null;
            }
            List<string> lines = ToLines(body);
            List<Message> messages = new List<Message>();
            Message current = new Message { EntryID = entryID ?? "", From = from ?? "", To = to ?? "", Cc = cc ?? "", Date = sentTime ?? "", Subject = subject ?? "", Attachments = attachments ?? "" };
            List<string> text = new List<string>();
            int i = 0;
            while (i < lines.Count)
            {
                Dictionary<string, string> header;
                int next = ReadHeader(lines, i, out header);
                if (next < 0)
                {
                    text.Add(lines[i]);
                    i++;
                    continue;
                }
                Finish(current, text);
                messages.Add(current);
                current = new Message
                {
                    From = Field(header, "from"),
                    To = Field(header, "to"),
                    Cc = Field(header, "cc"),
                    Date = Field(header, "date"),
                    Subject = Escape(Field(header, "subject"))
                };
                text = new List<string>();
                i = next;
            }
            Finish(current, text);
            messages.Add(current);
            return messages;
        }

        /// <summary>
        /// The body as trimmed text lines: HTML loses its markup, keeping line breaks, and a rule
        /// (an hr element, or a line of underscores) becomes RuleLine. Quote marks ("> ") are
        /// dropped.
        /// </summary>
        private static List<string> ToLines(string body)
        {
            string text = body.Replace("\r\n", "\n").Replace('\r', '\n');
            if (Regex.IsMatch(text, @"<(html|body|div|p|br|hr|table|span|pre)\b", RegexOptions.IgnoreCase))
            {
                text = Regex.Replace(text, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                text = Regex.Replace(text, @"<!--.*?-->", "", RegexOptions.Singleline);
                text = Regex.Replace(text, @"<pre\b[^>]*>(.*?)</pre\s*>", m => m.Groups[1].Value.Replace("\n", "<br>"), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                text = Regex.Replace(text, @"\s+", " ");
                text = Regex.Replace(text, @"<hr\b[^>]*>", "\n" + RuleLine + "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<br\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"</?(p|div|tr|table|h[1-6]|li|ul|ol|blockquote)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<[^>]*>", "");
                text = WebUtility.HtmlDecode(text);
            }
            List<string> lines = new List<string>();
            foreach (string raw in text.Replace('\u00a0', ' ').Split('\n'))
            {
                string line = Regex.Replace(raw, @"^(\s*>)+", "").Trim();
                if (Regex.IsMatch(line, "^_{5,}$"))
                {
                    line = RuleLine;
                }
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Reads a quoted-message header starting at line start: an "Original Message" line, a
        /// rule, or a From: line followed by the other fields. Returns the first line after the
        /// header, or -1 when no header starts there.
        /// </summary>
        private static int ReadHeader(List<string> lines, int start, out Dictionary<string, string> header)
        {
            header = new Dictionary<string, string>();
            int i = start;
            bool marked = OriginalMessage.IsMatch(lines[i]);
            if (marked || lines[i] == RuleLine)
            {
                i++;
                while (i < lines.Count && lines[i].Length == 0)
                {
                    i++;
                }
            }
            if (i >= lines.Count || FieldName(lines[i]) != "from")
            {
                return -1;
            }
            string last = null;
            for (; i < lines.Count; i++)
            {
                string name = FieldName(lines[i]);
                if (name != null && !header.ContainsKey(name))
                {
                    header[name] = HeaderField.Match(lines[i]).Groups[2].Value.Trim();
                    last = name;
                }
                else if (lines[i].Length > 0 && (last == "to" || last == "cc") && Regex.IsMatch(lines[i], "[@;]"))
                {
                    // A long recipient list wraps onto the next line.
                    header[last] += " " + lines[i];
                }
                else
                {
                    break;
                }
            }
            // A bare From: line is a header only with a date and at least a recipient or subject.
            bool complete = header.ContainsKey("date") && (header.ContainsKey("to") || header.ContainsKey("subject"));
            return marked || complete ? i : -1;
        }

        private static string FieldName(string line)
        {
            Match match = HeaderField.Match(line);
            if (!match.Success)
            {
                return null;
            }
            switch (match.Groups[1].Value.ToLowerInvariant())
            {
                case "from":
                case "发件人":
                    return "from";
                case "sent":
                case "date":
                case "发送时间":
                case "日期":
                    return "date";
                case "to":
                case "收件人":
                    return "to";
                case "cc":
                case "抄送":
                    return "cc";
                default:
                    return "subject";
            }
        }

        private static string Field(Dictionary<string, string> header, string name)
        {
            string value;
            return header.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>Fills the section's body (HTML) and the hash of its text.</summary>
        private static void Finish(Message message, List<string> lines)
        {
            List<string> text = lines.Where(l => l != RuleLine).ToList();
            while (text.Count > 0 && text[0].Length == 0)
            {
                text.RemoveAt(0);
            }
            while (text.Count > 0 && text[text.Count - 1].Length == 0)
            {
                text.RemoveAt(text.Count - 1);
            }
            message.Body = string.Join("<br>", text.Select(l => WebUtility.HtmlEncode(l)));
            message.Hash = Md5(Regex.Replace(string.Join(" ", text), @"\s+", " ").Trim());
        }

        /// <summary>The callers' own subject escaping, for subjects read from quoted headers.</summary>
        private static string Escape(string subject)
        {
            return subject.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("%", "&124;").Replace("#", "&123;");
        }

        private static string GetThreadId(string subject)
        {
            string topic = subject ?? "";
            while (ReplyPrefix.IsMatch(topic))
            {
                topic = ReplyPrefix.Replace(topic, "", 1);
            }
            return Md5(topic.Trim().ToLowerInvariant());
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
            }
        }

        private static DateTime ParseDate(string text)
        {
            DateTime date;
            foreach (CultureInfo culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture, new CultureInfo("en-US"), new CultureInfo("zh-CN") })
            {
                if (DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out date))
                {
                    return date;
                }
            }
            return DateTime.MinValue;
        }

        #endregion

        #region Thread file

        private static readonly Regex MessageElement = new Regex("<div class=\"aem\"([^>]*)>(.*?)</div>", RegexOptions.Singleline);
        private static readonly Regex DataAttribute = new Regex("data-([a-z]+)=\"([^\"]*)\"");

        private static List<Message> Read(string path)
        {
            List<Message> thread = new List<Message>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return thread;
            }
            foreach (Match element in MessageElement.Matches(File.ReadAllText(path, Encoding.UTF8)))
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                foreach (Match attribute in DataAttribute.Matches(element.Groups[1].Value))
                {
                    data[attribute.Groups[1].Value] = WebUtility.HtmlDecode(attribute.Groups[2].Value);
                }
                thread.Add(new Message
                {
                    Hash = Field(data, "hash"),
                    EntryID = Field(data, "entryid"),
                    From = Field(data, "from"),
                    To = Field(data, "to"),
                    Cc = Field(data, "cc"),
                    Date = Field(data, "date"),
                    Subject = Field(data, "subject"),
                    Attachments = Field(data, "attachments"),
                    Body = element.Groups[2].Value
                });
            }
            return thread;
        }

        private static void Write(string path, List<Message> thread, string subject)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(subject)).Append("</title></head><body>\r\n");
            foreach (Message m in thread)
            {
                html.Append("<div class=\"aem\"");
                Attribute(html, "hash", m.Hash);
                Attribute(html, "entryid", m.EntryID);
                Attribute(html, "from", m.From);
                Attribute(html, "to", m.To);
                Attribute(html, "cc", m.Cc);
                Attribute(html, "date", m.Date);
                Attribute(html, "subject", m.Subject);
                Attribute(html, "attachments", m.Attachments);
                html.Append(">").Append(m.Body).Append("</div>\r\n");
            }
            html.Append("</body></html>\r\n");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, html.ToString(), Encoding.UTF8);
        }

        private static void Attribute(StringBuilder html, string name, string value)
        {
            html.Append(" data-").Append(name).Append("=\"").Append(WebUtility.HtmlEncode(value ?? "")).Append("\"");
        }

        #endregion
    }
}
