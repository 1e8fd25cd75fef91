/*
 * Replies through Outlook to the participants listed in an XML document, and marks spreadsheet
 * rows whose addresses cannot be used. ReplyEmails walks Participant, Sheet and Row elements. For
 * each row it picks the default text or the row's own text from the workbook, looks up the
 * original message through a second XML map, and sends either a reply or a new mail. Start,
 * per-row step and completion events report progress to listeners. The Outlook application it
 * creates is kept in a field that the lookup helpers read, so ReplyEmails must set it first.
 * ResetErrorRows clears the marks that SetErrorRow writes into column A.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using AddInExpress;

namespace ReplyEmailsExcelAddin
{
	class RepliedEmails  
	{
		/// <summary>
		/// Raised once from ReplyEmails' finally block with the failure and success tallies, even
		/// when the run throws or neither XML document was given.
		/// </summary>
		public event EventHandler<SendEmailCompleteEventArgs> SendEmailCompleteEventHandler;

		/// <summary>
		/// Raised before each row is sent, with the row's subject, its 1-based position and the
		/// total from GetParticipantCount.
		/// </summary>
		public event EventHandler<SendEmailEventArgs> SendEmailStepEventHandler;

		/// <summary>
		/// Raised once after Outlook is set up and carries only the total row count; it is not
		/// raised when either XML document is null.
		/// </summary>
		public event EventHandler<SendEmailEventArgs> SendEmailStartEventHandler;

        //outlook应用
        private Microsoft.Office.Interop.Outlook.Application application = null;

        /// <summary>
        /// Returns the number of rows selected for sending, not the number sent; outcomes are
        /// reported through SendEmailCompleteEventHandler. participantdoc is read from its second
        /// child node, whose Participant children hold Sheet and Row elements. Each row's Subject
        /// plus the participant's address are the keys into participantAndEmailMap. Any exception
        /// outside the per-row send ends the run and is rethrown after the completion event.
        /// </summary>
        public int ReplyEmails(XmlDocument participantdoc, XmlDocument participantAndEmailMap, string defualtContent, Workbook workbook)
        {
            int failedCount = 0; //输出异常数量
            int successfulCount = 0; //输出发送成功数量
            OutlookSecurityManager outlookSecurityManager = null;

            try
            {
                int index = 1;
                int count = 0;
                // With either document null nothing is sent and 0 is returned, but the completion
                // event still fires with zero counts.
                if (participantdoc != null && participantAndEmailMap != null)
                {
                    application = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                    outlookSecurityManager = new OutlookSecurityManagerClass();
                    // Suppresses Outlook object model security prompts for the automated sends
                    // below; switched back on in finally, however the run ends.
                    outlookSecurityManager.ConnectTo(application);
                    outlookSecurityManager.DisableOOMWarnings = true;

                    // The total is counted by XPath before the loop, so every step event can
                    // report its position out of that total.
                    count = GetParticipantCount(participantdoc);
                    OnSendEmailStartRaise(count);
                    RDOSession session = new RDOSessionClass();
                    session.Logon("", "", false, true, null, false);
                    foreach (XmlNode node in participantdoc.ChildNodes[1].ChildNodes)
                    {
                        if (IsProgressedItem(node))
                        {
                            XmlElement participant = node as XmlElement;
                            string newAddress = participant.Attributes["NewAddress"].Value;
                            string address = participant.Attributes["Address"].Value;
                            string alias = participant.Attributes["Alias"].Value;
                            // When a new address is present it wins over the original one, for the
                            // alias and also for the recipient and the map lookup.
                            alias = GetAlias(newAddress.Length > 0 ? newAddress : address, alias);
                            foreach (XmlNode childNode in participant.ChildNodes)
                            {
                                XmlElement sheet = childNode as XmlElement;
                                int sheetIndex = Convert.ToInt16(sheet.Attributes["Index"].Value);
                                string sheetId = sheet.Attributes["ID"].Value;
                                foreach (XmlNode cNode in sheet.ChildNodes)
                                {
                                    XmlElement row = cNode as XmlElement;
                                    string rowIndex = row.Attributes["Index"].Value;
                                    string subject = row.Attributes["Subject"].Value;
                                    OnSendEmailStepRaise(subject, index++, count);
                                    // The row's flag says whether it has its own text; only then
                                    // is the workbook read, using the sheet's 1-based Index
                                    // attribute.
                                    bool isEmpty = Convert.ToBoolean(row.Attributes["CustomizeEmailContentIsEmpty"].Value);
                                    string content = defualtContent;
                                    if (!isEmpty)
                                    {
                                        Worksheet localWorksheet = workbook.Worksheets[sheetIndex] as Worksheet;
                                        // Column 9 holds the custom text. An empty cell keeps the
                                        // default text.
                                        Range range = localWorksheet.get_Range(localWorksheet.Cells[Convert.ToInt16(rowIndex), 9], localWorksheet.Cells[Convert.ToInt16(rowIndex), 9]);
                                        if (range.Value2 != null)
                                        {
                                            content = range.Value2.ToString();
                                        }
                                    }
                                    // The subject is trimmed and lower-cased here, so the map's
                                    // Email Subject attributes must be stored in that form to
                                    // match.
                                    MailItem repliedMail = GetRepliedEmail(session, participantAndEmailMap, sheetId, newAddress.Length > 0 ? newAddress : address, subject.Trim().ToLower());
                                    // A throwing send counts as one failure and the loop moves on
                                    // to the next row.
                                    try
                                    {
                                        Send(repliedMail, subject, alias, content, address, newAddress.Length > 0 ? newAddress : address);
                                        successfulCount++;
                                    }
                                    catch
                                    {
                                        failedCount++;
                                    }
                                    // Runs for every row whatever the send outcome; it marks the
                                    // row only when neither address passes the email check.
                                    FlagErrorRow(address, newAddress, workbook.Worksheets[sheetIndex] as Worksheet, Convert.ToInt32(rowIndex));
                                }
                            }
                        }
                    }
                }
                return count;
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (outlookSecurityManager != null)
                {
                    outlookSecurityManager.DisableOOMWarnings = false;
                }
                // Reached on success and on error, so listeners always get the tallies counted so
                // far.
                OnSendEmailCompleteRaise(failedCount, successfulCount);
            }
        }
        
        /// <summary>
        /// Keeps a non-empty alias. An empty one becomes the text before the first '@' of the
        /// address, e.g. 'ann@host' gives 'ann'. An empty address gives an empty alias.
        /// </summary>
        private string GetAlias(string address, string alias)
        {
            try
            {
                string result;
                if (alias.Length == 0)
                {
                    if (address.Length > 0)
                    {
                        string[] parts = address.Split(new char[] { '@' });
                        alias = parts[0];
                    }
                    else
                    {
                        string[] parts = address.Split(new char[] { '@' });
                        alias = parts[0];
                    }
                }
                result = alias;
                return result;
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Errors while checking or marking are swallowed, so a problem with a sheet never stops
        /// the send loop.
        /// </summary>
        private void FlagErrorRow(string address,string newAddress,Worksheet worksheet,int rowIndex)
        {
            try
            {
                if (worksheet != null && !Utils.IsValidEmail(address) && !Utils.IsValidEmail(newAddress))
                {
                    SetErrorRow(rowIndex, worksheet);   
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes column A visible and writes the localized error message into column A of the given
        /// 1-based row, in small blue text on a cyan fill; ResetErrorRows undoes this.
        /// </summary>
        private void SetErrorRow(int row, Worksheet sheet)
        {
            try
            {
                if (sheet != null)
                {
                    Range range = sheet.Cells[1, 1] as Range;
                    range.EntireColumn.Hidden = false;
                    range = sheet.Cells[row, 1] as Range;
                    range.Font.Size = 8;
                    range.Font.Color = Color.Blue.ToArgb();
                    range.Value2 = Utils.GetMessage("Message_0008");
                    range.Cells.Interior.Color = Color.Cyan.ToArgb();
                }
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Hides, empties and whitens column A on every sheet of the workbook, clearing the marks
        /// left by SetErrorRow; a null workbook is ignored.
        /// </summary>
        public void ResetErrorRows(Workbook workbook)
        {
            try
            {
                if (workbook != null)
                {
                    foreach (Worksheet worksheet in workbook.Worksheets)
                    {
                        worksheet.Columns["A", Type.Missing].Hidden = true;
                        worksheet.Columns["A", Type.Missing].Value2 = "";
                        worksheet.Columns["A", Type.Missing].Interior.Color = Color.White.ToArgb();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True when Status is "1" and at least one of From, To or CC converts to true. Reading an
        /// attribute the node lacks throws, and the rethrow ends the whole ReplyEmails run.
        /// </summary>
        private bool IsProgressedItem(XmlNode node)
        {
            try
            {
                bool result = false;
                if (node!=null)
                {
                    result = (node.Attributes["Status"].Value == "1" && (Convert.ToBoolean(node.Attributes["From"].Value) || Convert.ToBoolean(node.Attributes["To"].Value) || Convert.ToBoolean(node.Attributes["CC"].Value)));
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Counts Row elements under Sheet under each Participant that has Status '1' and a From,
        /// To or CC flag of exactly 'True'. E.g. one such participant with two Sheets of three Rows
        /// each adds 6. A null document gives 0.
        /// </summary>
        private int GetParticipantCount(XmlDocument doc)
        {
            try
            {
                int result=0;
                if (doc!=null)
                {
                    XmlNodeList list = doc.ChildNodes[1].SelectNodes("Participant[@Status='1' and (@From='True' or @To='True' or @CC='True')]/Sheet/Row");
                    if (list!=null)
                    {
                        result = list.Count;
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fills {0} in the localized greeting template with the alias, preceded by a non-breaking
        /// space when the alias is not empty; e.g. a template 'Dear{0},' and alias 'ann' give
        /// 'Dear&amp;nbsp;ann,'.
        /// </summary>
        private string GetHeader(string alias)
        {
            try
            {
                string result = "";
                if(alias.Length==0) {
                    result = Utils.GetMessage("Message_0001").Replace("{0}", alias);
                }
                else
                {
                    result = Utils.GetMessage("Message_0001").Replace("{0}", "&nbsp;" + alias);
                }
                return result;
            }
            catch
            {
                throw;
            }           
        }

        /// <summary>
        /// Builds the reply body by placing a block with the greeting and the content into the
        /// reply's existing HTML, so the quoted original stays below it.
        /// </summary>
        private string GetHtmlBody(MailItem repliedMail, string alias, string content, string address, string toAddress)
        {
            try
            {
                string result = "";
                string body = repliedMail.HTMLBody;
                // Only the first opening body or div tag is found, case-insensitively, along with
                // its attributes.
                Match mch = Regex.Match(body, "<(body|div)[^>]*>", RegexOptions.IgnoreCase);
                if (mch!=null && mch.Success)
                {
                    // For a div the block goes in before the tag, ahead of that division.
                    if (mch.Groups[1].Value.ToLower() == "div")
                    {
                        result = body.Insert(mch.Index, "<Div><FONT size=2.5>" + GetHeader(alias) + "<br><br>" + content + "<br></Div>");
                    }
                    else
                    {
                        // For body the block goes right after the tag's closing '>'; e.g. '<body
                        // lang=en>' starting at index 6 with length 15 is followed by an insertion
                        // at 21.
                        result = body.Insert(mch.Index + mch.Length, "<Div><FONT size=2.5>" + GetHeader(alias) + "<br><br>" + content + "<br></Div>");
                    }
                }
                else
                {
                    // Without either tag the block is simply put in front of the whole body.
                    result = "<Div><FONT size=2.5>" + GetHeader(alias) + "<br><br>" + content + "<br></Div>" +repliedMail.HTMLBody;
                }
                return result;
            }
            catch
            {
                throw;
            }            
        }

        /// <summary>
        /// Does nothing for a null mail. The reply keeps its own subject unless that is empty, in
        /// which case the sheet's subject is used. Its To line is set to toAddress alone before the
        /// HTML body is built and sent.
        /// </summary>
        private void Send(MailItem repliedMail, string subject, string alias, string content, string address, string toAddress)
        {
            try
            {
                if (repliedMail != null)
                {
                    if(repliedMail.Subject==null || repliedMail.Subject.Length == 0)
                    {
                        repliedMail.Subject = subject;   
                    }
                    repliedMail.To = toAddress;
                    repliedMail.HTMLBody = GetHtmlBody(repliedMail,alias, content, address, toAddress);
                    repliedMail.BodyFormat = OlBodyFormat.olFormatHTML;//Email主体需保留图片，采用编码格式olFormatHTML
                    repliedMail.Send();                    
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the original message along the map path: Sheet by ID, then Participant by Address,
        /// then Email by Subject. It returns that message's Reply(). When any step misses, the
        /// empty entry ID makes GetMail return null and a new blank mail is made instead. Returns
        /// null when any argument is null.
        /// </summary>
        private MailItem GetRepliedEmail(RDOSession session, XmlDocument participantAndEmailMap, string sheetId, string address, string subject)
        {
            try
            {
                MailItem result = null;
                if (participantAndEmailMap != null && sheetId != null && address!=null && subject!=null)
                {
                    string entryId = "";
                    // Values go through ToXPathLiteral so that quotes in IDs, addresses or
                    // subjects cannot break the query.
                    XmlElement sheet = participantAndEmailMap.SelectSingleNode("ParticipantAndEmailMap/Sheet[@ID=" + ToXPathLiteral(sheetId) + "]") as XmlElement;
                    if (sheet != null)
                    {
                        string storeId = sheet.Attributes["StoreID"].Value;
                        XmlElement participant = sheet.SelectSingleNode("Participant[@Address=" + ToXPathLiteral(address) + "]") as XmlElement;
                        if (participant != null)
                        {
                            XmlElement email = participant.SelectSingleNode("Email[@Subject=" + ToXPathLiteral(subject) + "]") as XmlElement;
                            if (email != null)
                            {
                                entryId = email.Attributes["EntryID"].Value;
                            }
                        }
                    }
                    MailItem mail = GetMail(application, entryId);
                    if (mail != null)
                    {
                        result = mail.Reply();
                    }
                    else
                    {
                        result = CreateMail(application);
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps a string as an XPath 1.0 literal, which has no escape syntax. It uses single
        /// quotes when the text has none, else double quotes, else a concat() of pieces. E.g. it's
        /// gives "it's", and a'b"c gives concat('a',"'",'b"c').
        /// </summary>
        private string ToXPathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Applies pairs from a semicolon list like the one AddImages returns. Each even entry is
        /// the replacement and the entry after it is a regex pattern, e.g. 'ABC;img1' replaces
        /// every match of img1 with ABC. The list must hold an even number of entries; with an odd
        /// count, reading the missing pattern throws.
        /// </summary>
        private string ModifyHtmlBody(string body, string imageMap)
        {
            try
            {
                if (body != null && imageMap!=null)
                {
                    string[] entries = imageMap.Split(';');
                    for (int i = 0; i < entries.Length; i+=2)
                    {
                        body = Regex.Replace(body, entries[i + 1], entries[i]);
                    }
                }
                return body;
            }
            catch
            {
                throw;            
            }
        }

        /// <summary>
        /// Returns the MD5 hash of the buffer as 32 uppercase hex characters, two per byte.
        /// </summary>
        private string CreateMd5(byte[] inputBuffer)
        {
            try
            {
                string result = "";
                System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] output = md5.ComputeHash(inputBuffer);
                for (int index = 0; index < output.Length; index++)
                {
                    result += output[index].ToString("X2");
                }
                return result;
            }
            catch
            {
                throw;
            }           
        }

        /// <summary>
        /// Copies every attachment of oldMail that has a content ID into newMail as a hidden image
        /// attachment. Returns 'md5;contentId' pairs joined by ';' for ModifyHtmlBody, e.g.
        /// 'H1;cid1;H2;cid2' for two images. Returns an empty string when either mail is null or no
        /// attachment has a content ID.
        /// </summary>
        private string AddImages(RDOMail newMail, RDOMail oldMail)
        {
            try
            {
                string result = "";
                if (oldMail != null && newMail != null)
                {
                    const int PR_EXT_BACKFILL_CONTENT_ID = 923926558; //0x3712001E 
                    foreach (RDOAttachment attachment in oldMail.Attachments)
                    {
                        object field = attachment.get_Fields(PR_EXT_BACKFILL_CONTENT_ID);
                        if (field != null)
                        {
                            // The copy is added before the hashing step, so it stays on newMail
                            // even if that step fails, and its pair is then left out of the
                            // result.
                            RDOAttachment newAttachment = newMail.Attachments.Add(attachment, rdoAttachmentType.olByValue, 1, "");
                            try
                            {
                                string md5 = CreateMd5((byte[])attachment.AsArray);
                                if (result.Length == 0)
                                {
                                    result = md5 + ";" + field.ToString();
                                }
                                else
                                {
                                    result = result + ";" + md5 + ";" + field.ToString();
                                }
                                //指定图片的类型，以便Word可以显示出来
                                const int PR_ATTACH_MIME_TAG = 923664414; // 0x370E001E       'Content-Type
                                newAttachment.set_Fields(PR_ATTACH_MIME_TAG, "image/jpeg");
                                // Content-ID" required for images on non-MAPI clients
                                newAttachment.set_Fields(PR_EXT_BACKFILL_CONTENT_ID, field.ToString());
                                //RDOAttachment设置隐藏，避免发送到Word中，显示两次
                                newAttachment.Hidden = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Opens a message by entry and store ID through the session; any failure gives null.
        /// </summary>
        private RDOMail GetRDOMail(RDOSession session,string entryId, string storeId)
        {
            RDOMail mail = null;
            try
            {
                mail = session.GetMessageFromID(entryId, storeId, 16);
            }
            catch
            {
            }
            return mail;
        }

        /// <summary>
        /// Returns null when the ID is empty or unknown, when the lookup throws, or when the item
        /// is not a mail item.
        /// </summary>
        private MailItem GetMail(global::Microsoft.Office.Interop.Outlook.Application application, string entryId)
        {
            object ret = null;
            try
            {
                ret = application.Session.GetItemFromID(entryId, "");
                return ret as MailItem;
            }
            catch
            {
            }
            return ret as MailItem;
        }

        /// <summary>
        /// Returns a new unsaved mail item, or null if Outlook throws.
        /// </summary>
        private MailItem CreateMail(Microsoft.Office.Interop.Outlook.Application application)
        {
            MailItem mail = null;
            try
            {
                mail = application.CreateItem(OlItemType.olMailItem) as MailItem;
            }
            catch
            {
            }
            return mail;
        }

        /// <summary>
        /// Adds a new mail item to the session's default Inbox folder; returns null for a null
        /// session or on any failure.
        /// </summary>
        private RDOMail CreateRDOMail(RDOSession session)
        {
            RDOMail mail = null;
            try
            {
                if (session != null)
                {
                    mail = session.GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Items.Add(rdoItemType.olMailItem);
                }
            }
            catch
            {
            }
            return mail;
        }

        /// <summary>
        /// Plain-text counterpart of GetHeader plus content: the greeting with the bare alias, two
        /// line breaks, then the content.
        /// </summary>
        private string GetRepliedContent(string alias, string content)
        {
            string repliedContent = "";
            repliedContent = Utils.GetMessage("Message_0001").Replace("{0}", alias) + System.Environment.NewLine + System.Environment.NewLine + content;   
            return repliedContent;
        }

        /// <summary>
        /// Each raiser reads its event into a local once and invokes it directly, so every event
        /// needs a subscriber before ReplyEmails runs.
        /// </summary>
        private void OnSendEmailStepRaise(string subject, int step, int count)
        {
            try
            {
                SendEmailEventArgs args = new SendEmailEventArgs(subject, step, count);
                EventHandler<SendEmailEventArgs> handler = this.SendEmailStepEventHandler;
                handler(this, args);
            }
            catch
            {
                throw;
            }            
        }

        private void OnSendEmailStartRaise(int count)
        {
            try
            {
                SendEmailEventArgs args = new SendEmailEventArgs(count);
                EventHandler<SendEmailEventArgs> handler = this.SendEmailStartEventHandler;
                handler(this, args);
            }
            catch
            {
                throw;
            }            
        }

        /// <summary>
        /// Called from ReplyEmails' finally block; an exception here replaces any exception already
        /// on its way out.
        /// </summary>
        private void OnSendEmailCompleteRaise(int failedCount,int successfulCount)
        {
            try
            {
                SendEmailCompleteEventArgs args = new SendEmailCompleteEventArgs(failedCount, successfulCount);
                EventHandler<SendEmailCompleteEventArgs> handler = this.SendEmailCompleteEventHandler;
                handler(this, args);
            }
            catch
            {
                throw;
            }
        }
	}
}
