/*
 * Exports Outlook mail into Excel workbooks through Excel interop. It handles three cases: the
 * mails a user selected, conversation threads already combined into thread files, and threads
 * appended to a workbook made earlier. The public Save and Append methods only choose by format;
 * the Excel 2003 paths create or open the workbook, tag its document properties, make a hidden
 * folder named after a GUID, open the XML maps for attachments and participants, and write each
 * mail or message part as a row through InsertEmail or InsertAEM, both of which end in AddRow and
 * AddAttachments. Within one export the XML documents, the running maximum of attachment columns
 * and the row-order lists NewMailIndex and NewMailMd5 are shared by the calls that write rows.
 * Each path switches Outlook object model warnings off first and back on in its finally block, and
 * it writes the XML maps to disk before SaveExcelXML saves the workbook.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Reflection;

using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using AddInExpress;
using EMELib;
using log4net;
using Exception = System.Exception;

namespace EMEClassLibrary
{
    /// <summary>
    /// Apart from the Win32 import and the AttributeInfo struct, the public members are the Save
    /// overloads and Append; everything else is a private static helper. The class has no instance
    /// fields, so all state passes through parameters, ref arguments and the static logger.
    /// </summary>
    class Excel
    {
        private const string AttachmentsMap = "AttachmentsMap";
        /// <summary>
        /// Holds the same reply and forward prefixes that GetSubject strips with its own inline
        /// pattern.
        /// </summary>
        private const string Subject_ReplyAndForword = "转发|回复|FW|RE|答复|FWd";

        /// <summary>
        /// Logger for this type. Many helpers write an exception here and then carry on with a
        /// default such as an empty string, null or false instead of rethrowing, so a failed step
        /// often shows only in the log.
        /// </summary>
        private static ILog mlogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One name and value pair for an XML attribute, so CreateElement and ModifyElement can
        /// take any number of attributes through a params array. CreateElement appends the pairs in
        /// the order they are passed, and GetParticipantAlias depends on that order.
        /// </summary>
        public struct AttributeInfo
        {
            public string Name;
            public string Value;

            public AttributeInfo(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }
        }

        /// <summary>
        /// Win32 import that returns the ID of the thread that created a window and writes the ID
        /// of the owning process into the out parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Entry point for a list of mail items. Only Excel2003 runs the full export; any other
        /// format value goes to SaveMailToExcel2007, which returns an empty string without writing
        /// anything. The result is the path of the saved workbook, or an empty string when nothing
        /// was saved or the export was cancelled.
        /// </summary>
        public static string Save(BackgroundWorker exportBackgroundWorker, 
            DoWorkEventArgs e, 
            Microsoft.Office.Interop.Excel.Application oeApplication, 
            Enums.ExcelFormat Format, 
            ArrayList selection, 
            string workingFolder, 
            Enums.DisplayOrder order,
            int exportMode)
        {
            if (Format == Enums.ExcelFormat.Excel2003)
            {
                return SaveMailToExcel2003(exportBackgroundWorker, e, oeApplication, selection, workingFolder, order, exportMode);
            }
            else
            {
                return SaveMailToExcel2007(exportBackgroundWorker, e, oeApplication, selection);
            }
        }

        /// <summary>
        /// Same dispatch for an Outlook Selection. isActived reaches only the 2003 export, where
        /// false stops the loop once five mails have been counted.
        /// </summary>
        public static string Save(BackgroundWorker exportBackgroundWorker,
            DoWorkEventArgs e,
            Microsoft.Office.Interop.Excel.Application oeApplication,
            Enums.ExcelFormat Format,
            Selection olSelection,
            string workingFolder,
            bool isActived,
            Enums.DisplayOrder order,
            int exportMode)
        {
            if (Format == Enums.ExcelFormat.Excel2003)
            {
                return SaveMailToExcel2003(exportBackgroundWorker, e, oeApplication, olSelection, workingFolder, isActived, order, exportMode);
            }
            else
            {
                return SaveMailToExcel2007(exportBackgroundWorker, e, oeApplication, olSelection);
            }
        }

        /// <summary>
        /// Thread export. threadInfo maps a key to the subject, thread file path and part count of
        /// each combined thread; isSmartMode changes nothing but the tag written into the
        /// workbook's Comments property, which a later append reads to choose its sheet rule.
        /// </summary>
        public static string Save(BackgroundWorker exportBackgroundWorker,
            DoWorkEventArgs e,
            Microsoft.Office.Interop.Excel.Application oeApplication,
            Enums.ExcelFormat Format,
            Dictionary<string, Utils.ThreadInfo> threadInfo,
            bool isSmartMode,
            Enums.DisplayOrder order)
        {
            if (Format == Enums.ExcelFormat.Excel2003)
            {
                return SaveThreadToExcel2003(exportBackgroundWorker, e, oeApplication, threadInfo, isSmartMode, order);
            }
            else
            {
                return SaveThreadToExcel2007(exportBackgroundWorker, e, oeApplication, threadInfo, isSmartMode);
            }
        }

        /// <summary>
        /// Appends threads to the workbook named in appendDialogResult.File, following the layout
        /// tags that the first export stored in that file's document properties.
        /// </summary>
        public static string Append(BackgroundWorker exportBackgroundWorker,
            DoWorkEventArgs e,
            Microsoft.Office.Interop.Excel.Application oeApplication,
            Enums.ExcelFormat Format, 
            Dictionary<string, Utils.ThreadInfo> threadInfo, 
            Utils.AppendDialogResult appendDialogResult)
        {
            if (Format == Enums.ExcelFormat.Excel2003)
            {
                return AppendThreadToExcel2003(exportBackgroundWorker, e, oeApplication, threadInfo, appendDialogResult);
            }
            else
            {
                return AppendThreadToExcel2007(exportBackgroundWorker, e, oeApplication, threadInfo, appendDialogResult);
            }
        }
        #region Export Outlook Mail into Excel
        /// <summary>
        /// Writes the selected mails onto the first sheet of a new workbook. In manual export mode
        /// a mail found in the conversation index is written part by part from its thread file, and
        /// any other mail is split by the engine into its embedded messages, one row per part; in
        /// the other modes each mail is one row. Rows from the split and one-row paths are placed
        /// by date through GetRowIndex, while thread parts fill the rows after the current last
        /// row.
        /// </summary>
        private static string SaveMailToExcel2003(BackgroundWorker exportBackgroundWorker, 
            DoWorkEventArgs e, 
            Microsoft.Office.Interop.Excel.Application oeApplication, 
            Selection olSelection, 
            string workingFolder, 
            bool isActived, 
            Enums.DisplayOrder order,
            int exportMode)
        {
            // Created before the try block so the finally block can reach it on every exit,
            // including the early returns on cancel, and turn the Outlook warnings back on.
            OutlookSecurityManager securityManager = new OutlookSecurityManager();
            try
            {
                Workbook workbook;
                Worksheet worksheet;

                // Engine object that splits a combined mail into its parts, builds thread files
                // and reads parts back out of them; the thread path of InsertAEM receives it as a
                // parameter.
                CEMEApiClass EMEengine = new CEMEApiClass();
                // A separate Outlook application object that the security manager attaches to; its
                // object model warnings are switched off for as long as the export reads mail
                // properties and saves mails.
                Microsoft.Office.Interop.Outlook.Application olApplication = new Microsoft.Office.Interop.Outlook.Application();
                securityManager.ConnectTo(olApplication);
                securityManager.DisableOOMWarnings = true;

                MailItem olMail = null;

                // The worker argument must be a Utils.ExportInfo, or the cast throws. Its store ID
                // is passed with every entry ID when mails are opened through Redemption, and it
                // is stored in the participant-to-mail map.
                string storeID = ((Utils.ExportInfo)e.Argument).StoreId;

                // This one setting decides whether each mail is saved as an MHT file, whether its
                // attachments are saved and linked from column J onward, and whether the
                // attachment XML map is kept at all.
                bool isDownloadAttachment = Utils.IsDownloadAttachment();

                // Redemption session used by GetRDOMail and CollectParticipants; it is logged on
                // once and reused for every mail of the export.
                Redemption.RDOSession rdoSession = new Redemption.RDOSession();
                rdoSession.Logon();

                Redemption.RDOMail rdoMail = null;
                int sheetIndex = 1;
                float progressPercentage = 0;
                float currentProcess = 0;
                // The total counts every selected item, including items that are not mails; those
                // are passed over below without advancing currentProcess.
                float totalProcess = olSelection.Count;
                string sheetName = "";
                // Holds the subject chosen for the sheet and file name. It is set from the first
                // mail and replaced only while it still equals the localized "empty" text.
                string processingSheetName = "";
                string excelSaveFileName = "";
                // Dates of the rows written so far, kept in row order, so that GetRowIndex can
                // find where a new date belongs among them.
                ArrayList NewMailIndex = new ArrayList();
                // Keys of the message parts already written. The two seed entries make the list
                // index of a key equal to its sheet row, so InsertAEM can turn a found key
                // straight into a row number.
                ArrayList NewMailMd5 = InitNewMailMD5();
                // Maps entry IDs to saved mail file names, so a mail that occurs in several thread
                // parts is opened, saved and recorded only once in this export.
                Dictionary<string, string> entryIds = new Dictionary<string, string>();
                // Read once and passed to every row write, so all cells of this export share one
                // wrap setting.
                bool wrapText = Utils.GetExcelCellWrapTextFlag();
                
                workbook = oeApplication.Workbooks.Add(true);
                // The document properties carry tags that AppendThreadToExcel2003 reads back. The
                // second comma field of Comments selects how threads are placed on sheets ("1"
                // here, the first sheet), Subject holds the display order read by GetDisplayOrder,
                // Title holds the export mode after its colon, and Keywords holds the GUID that
                // names the folder of saved mails and maps.
                workbook.Comments = "Manual,1";
                workbook.Subject = "Order:" + Convert.ToInt16(order);
                workbook.Title = "OneEmailPerRow:" + exportMode;
                workbook.Keywords = Guid.NewGuid().ToString();
                // The folder path is the save folder string followed directly by the GUID, so an
                // append finds the same folder again from the Keywords property.
                string savedEmailParentFolder = Utils.GetExcelSaveFolder(false) + workbook.Keywords;

                // CreateDirectory also sets the folder's Hidden attribute.
                CreateDirectory(savedEmailParentFolder);

                XmlDocument attachmentDoc = null;
                if (isDownloadAttachment != false)
                {
                    // Without attachment download the map stays null; SaveDocument skips a null
                    // document, so no attachment map file is written for such an export.
                    attachmentDoc = CreateDoucment(savedEmailParentFolder + "\\AttachmentsMap.xml", "Attachments");
                }
                               
                // The participant map lives in the save folder itself, not in the GUID folder, and
                // is loaded when present, so aliases gathered by earlier exports are kept and
                // extended.
                XmlDocument participantDoc = CreateDoucment(Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml", "Participants");
                // Seeds the participant map with the aliases of the store's contacts before any
                // mail is read, so contact names take the place of names taken from mail headers.
                CollectParticipants(olApplication, rdoSession, storeID, participantDoc);

                // Map from participants to the mails they took part in, grouped by sheet ID and
                // kept per export folder; the mail exports use an empty sheet ID.
                XmlDocument participantAndEmailMapDoc = CreateDoucment(savedEmailParentFolder + "\\ParticipantAndEmailMap.xml", "ParticipantAndEmailMap");

                // Conversation index used to decide whether a mail belongs to a thread that can be
                // written from a thread file.
                XmlDocument convDoc = Utils.GetConversations();

                // All rows go to the first sheet of the new workbook; the workbook's other sheets
                // are left as Excel created them.
                worksheet = workbook.Worksheets[sheetIndex] as Worksheet;
                sheetIndex++;

                // InitSheet writes the header row and column widths, and freezing then keeps the
                // header in view while scrolling.
                InitSheet(worksheet, isDownloadAttachment);
                FreezeFirstRowinWindow(oeApplication, worksheet);

                // Starts at 1, so the attachment header in column J is sized and merged over at
                // least one column even when no mail has attachments.
                int attachmentCount = 1;

                foreach (object item in olSelection)
                {
                    // Cancelling, or Outlook closing, returns an empty string with e.Cancel set,
                    // before anything is saved; files already written to the folder stay there.
                    if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                    {
                        e.Cancel = true;
                        return "";
                    }
                    // Without activation only the first five mails are handled; the counter also
                    // includes mails whose split gave no parts.
                    if (!isActived && (currentProcess >= 5))
                    {
                        break;
                    }
                    // Items of any other Outlook type leave olMail null and are passed over
                    // without a row or a progress step.
                    if (item is MailItem)
                    {
                        olMail = (MailItem)item;
                    }
                    else
                    {
                        olMail = null;
                    }
                    if (olMail != null)
                    {
                        // The mail is reopened through Redemption by entry ID and store ID; the
                        // later steps read subject, bodies, sender and recipients from this
                        // object.
                        rdoMail = GetRDOMail(rdoSession, olMail.EntryID, storeID);

                        Utils.SetRDOMailCode(rdoMail);

                        // The subject is escaped before use: angle brackets and double quotes
                        // become entities, "%" becomes "&124;" and "#" becomes "&123;". InsertAEM
                        // undoes all five escapes when it writes a part's subject, while AddRow
                        // undoes only the last two.
                        sheetName = rdoMail.Subject;

                        // A mail without a subject gets the localized "empty" text, which then
                        // also counts as no name chosen yet.
                        if (sheetName == null)
                        {
                            sheetName = Utils.GetMessage("empty");
                        }
                        else
                        {
                            sheetName = sheetName.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("%", "&124;").Replace("#", "&123;");
                        }
                        
                        // The file name comes from the first mail, or from a later one while the
                        // name so far is still the "empty" text. For example a first subject "Re:
                        // Plan" loses its colon in AdjustSubject, and the file becomes the save
                        // folder followed by "Re Plan" and the extension.
                        if ((processingSheetName == "") || processingSheetName == Utils.GetMessage("empty"))
                        {
                            processingSheetName = sheetName;

                            // AdjustSubject runs on the escaped subject, so entities such as
                            // "&124;" reach it and stay in the name.
                            processingSheetName = AdjustSubject(processingSheetName);

                            excelSaveFileName = GetExcelFileName(processingSheetName);

                            //check if the worksheet has been opened by outlook program
                            if (Utils.CheckTheFileIsOpened(excelSaveFileName))
                            {
                                // When the target file is reported as open, the user is warned
                                // with the file name put in place of "#", and the export is
                                // cancelled before any row is written.
                                MessageBox.Show(Utils.GetMessage("message021").Replace("#", excelSaveFileName),
                                            Utils.GetMessage("warning"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning,
                                            MessageBoxDefaultButton.Button1);
                                e.Cancel = true;
                                return "";
                            }
                        }

                        // Manual export writes one row per message part found inside a mail; every
                        // other mode writes one row per mail.
                        if (exportMode == (int)Enums.EmailExportMode.ManualExport)
                        {
                            string easyMailCombinePreErrorMsg = "";
                            Utils.AEMInfo aemInfo = new Utils.AEMInfo();
                            Object replacedBodys = null;
                            // A mail listed in the conversation index is written from its thread
                            // file instead of being split here.
                            bool isThread = Utils.IsThreadEmail(convDoc, storeID, rdoMail.EntryID);
                            if (isThread)
                            {
                                // The thread file is an HTML file named by the thread ID in the
                                // combine working folder. It is built from this mail only when it
                                // does not exist yet, so a file from an earlier run is reused as
                                // it is.
                                string exportPath = Path.Combine(Utils.GetEasyCombineMailWorkingFolder(), Utils.GetThreadID(convDoc, storeID, rdoMail.EntryID) + ".html");
                                int aemCount = 0;
                                if (!File.Exists(exportPath))
                                {
                                    // exportPath and aemCount are passed by reference, so the
                                    // engine may change the path it wrote to and the count it
                                    // reports.
                                    EMEengine.EMEApi_Build_SBM_Export(Utils.GetExcelSaveFolder(false),
                                                                1,
                                                                rdoMail.HTMLBody,
                                                                rdoMail.EntryID,
                                                                Utils.GetRDOMailFrom(rdoMail),
                                                                rdoMail.To,
                                                                rdoMail.CC,
                                                                Utils.GetSentTime(rdoMail),
                                                                sheetName,
                                                                "",
                                                                ref exportPath,
                                                                ref aemCount,
                                                                ref easyMailCombinePreErrorMsg);
                                }

                                // The part count is always read back from the file, so an existing
                                // file and a freshly built one are handled alike.
                                EMEengine.EMEApi_Get_AEM_Count(exportPath, ref aemCount);
                                // Parts are written into the rows after the current last used row,
                                // without inserting rows. With 3 used rows and 4 parts, descending
                                // order puts part 3 in row 4 and part 0 in row 7, while ascending
                                // order puts part 0 in row 4 and part 3 in row 7.
                                int currentRowIndex = worksheet.UsedRange.Rows.Count;
                                if (order == Enums.DisplayOrder.Descending)
                                {
                                    for (int i = aemCount - 1; i >= 0; i--)
                                    {
                                        InsertAEM(rdoSession,
                                        olApplication,
                                        worksheet,
                                        EMEengine,
                                        entryIds,
                                        participantDoc,
                                        participantAndEmailMapDoc,
                                        attachmentDoc,
                                        savedEmailParentFolder,
                                        exportPath,
                                        "",
                                        storeID,
                                        isDownloadAttachment,
                                        wrapText,
                                        aemCount,
                                        currentRowIndex,
                                        ref attachmentCount,
                                        i,
                                        order);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < aemCount; i++)
                                    {
                                        InsertAEM(rdoSession,
                                        olApplication,
                                        worksheet,
                                        EMEengine,
                                        entryIds,
                                        participantDoc,
                                        participantAndEmailMapDoc,
                                        attachmentDoc,
                                        savedEmailParentFolder,
                                        exportPath,
                                        "",
                                        storeID,
                                        isDownloadAttachment,
                                        wrapText,
                                        aemCount,
                                        currentRowIndex,
                                        ref attachmentCount,
                                        i,
                                        order);
                                    }
                                }
                            }
                            else
                            {
                                // The engine splits the mail's HTML body into its parts and
                                // returns them in replacedBodys as a two-dimensional array;
                                // InsertAEM reads columns 0 to 6 of each row as key, sender, To,
                                // Cc, date, subject and content.
                                EMEengine.EMEApi_Split_CEM(1,
                                rdoMail.HTMLBody,
                                Utils.GetRDOMailFrom(rdoMail),
                                rdoMail.To,
                                rdoMail.CC,
                                Utils.GetSentTime(rdoMail),
                                sheetName,
                                out easyMailCombinePreErrorMsg,
                                out replacedBodys);

                                Array bodyContentArray = replacedBodys as Array;

                                // A mail the engine cannot split is left out, and the export
                                // goes on with the next one.
                                if (bodyContentArray == null)
                                {
                                    // The skipped mail still advances the counter, so both the
                                    // five-mail limit and the progress figures include it.
                                    currentProcess++;
                                    continue;
                                }

                                string attNames = "";
                                int newAttCount = 0;
                                // InsertAEM sets columnCount to the number of attachment cells a
                                // matching row already holds.
                                int columnCount = 0;
                                if (isDownloadAttachment != false)
                                {
                                    // The mail is saved as an MHT file, and its visible
                                    // attachments are saved once into the same folder; attNames
                                    // receives their saved names joined by ";".
                                    SaveMail(olMail, rdoMail, savedEmailParentFolder);
                                    attNames = SaveAttachments(rdoMail, savedEmailParentFolder, attachmentDoc);
                                    newAttCount = GetAttachmentCount(attNames);
                                    // The highest attachment count seen so far decides how many
                                    // attachment columns are widened and merged at the end.
                                    if (attachmentCount < newAttCount)
                                    {
                                        attachmentCount = newAttCount;
                                    }
                                }

                                // Adds the sender and recipients to the alias map, then records
                                // each of them against this mail's normalized subject.
                                CollectParticipants(rdoMail, participantDoc);
                                CollectParticipantAndEmailRelation(participantAndEmailMapDoc, rdoMail, "", storeID);

                                // In descending order the array is walked from its first part up,
                                // in ascending order from its last part down; the row each part
                                // lands in is still chosen from its date by GetRowIndex.
                                if (order == Enums.DisplayOrder.Descending)
                                {
                                    // Cancellation is checked before every part, so a mail with
                                    // many parts can be stopped between two of them.
                                    for (int m = 0; m <= bodyContentArray.GetUpperBound(0); m++)
                                    {
                                        if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                                        {
                                            e.Cancel = true;
                                            return "";
                                        }
                                        // GetAttachmnetsName passes the attachment names only with
                                        // part 0, so a mail's attachments appear on that part's
                                        // row. InsertAEM returns true when it writes a row or adds
                                        // attachments to an existing row.
                                        if (InsertAEM(rdoMail,
                                            participantDoc,
                                            worksheet,
                                            NewMailMd5,
                                            bodyContentArray,
                                            aemInfo,
                                            m,
                                            wrapText,
                                            savedEmailParentFolder,
                                            GetAttachmnetsName(attNames, m),
                                            isDownloadAttachment,
                                            order,
                                            ref NewMailIndex,
                                            ref columnCount))
                                        {
                                            if (isDownloadAttachment)
                                            {
                                                // A matching row gets the new attachments after its
                                                // existing ones, so the widest row needs newAttCount
                                                // plus columnCount columns; with 2 existing and 3
                                                // new cells that is 5.
                                                if (attachmentCount < newAttCount + columnCount)
                                                {
                                                    attachmentCount = newAttCount + columnCount;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (int m = bodyContentArray.GetUpperBound(0); m >= 0; m--)
                                    {
                                        if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                                        {
                                            e.Cancel = true;
                                            return "";
                                        }
                                        if (InsertAEM(rdoMail,
                                            participantDoc,
                                            worksheet,
                                            NewMailMd5,
                                            bodyContentArray,
                                            aemInfo,
                                            m,
                                            wrapText,
                                            savedEmailParentFolder,
                                            GetAttachmnetsName(attNames, m),
                                            isDownloadAttachment,
                                            order,
                                            ref NewMailIndex,
                                            ref columnCount))
                                        {
                                            if (isDownloadAttachment)
                                            {
                                                if (attachmentCount < newAttCount + columnCount)
                                                {
                                                    attachmentCount = newAttCount + columnCount;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // One-row-per-mail mode: the Outlook plain-text body of the whole mail
                            // goes into the content column.
                            string attachmentNames;
                            if (isDownloadAttachment != false)
                            {
                                SaveMail(olMail, rdoMail, savedEmailParentFolder);
                                attachmentNames = SaveAttachments(rdoMail, savedEmailParentFolder, attachmentDoc);

                                // The running maximum is kept here too, because this path also
                                // links attachments from column J.
                                int newAttCount = GetAttachmentCount(attachmentNames);
                                if (attachmentCount < newAttCount)
                                {
                                    attachmentCount = newAttCount;
                                }
                            }
                            else
                            {
                                attachmentNames = "";
                            }

                            CollectParticipants(rdoMail, participantDoc);
                            CollectParticipantAndEmailRelation(participantAndEmailMapDoc, rdoMail, "", storeID);

                            // Checked after the files are saved, so a cancel at this point leaves
                            // the saved MHT and attachment files in the folder.
                            if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                            {
                                e.Cancel = true;
                                return "";
                            }

                            // A sent time that cannot be read leaves the date empty. When
                            // Utils.IsDateTime rejects it, AddRow writes it as text and
                            // GetRowIndex places the row at the top of the data.
                            string newSentTime = "";
                            try
                            {
                                newSentTime = Utils.GetSentTime(rdoMail);
                            }
                            catch (Exception ex)
                            {
                                mlogger.Error(ex.Message, ex);
                            }

                            // InsertEmail takes the row position from the date and shifts later
                            // rows down, so rows stay ordered by date rather than by selection
                            // order.
                            InsertEmail(rdoMail,
                                        olMail,
                                        participantDoc,
                                        worksheet,
                                        wrapText,
                                        savedEmailParentFolder,
                                        attachmentNames,
                                        isDownloadAttachment,
                                        Utils.GetRDOMailFrom(rdoMail),
                                        rdoMail.To,
                                        rdoMail.CC,
                                        sheetName,
                                        newSentTime,
                                        order,
                                        ref NewMailIndex);
                        }

                        // Progress runs to 90 percent over the mails and leaves the rest for
                        // saving. For 3 of 12 mails the value is 22.5, which Convert.ToInt16
                        // rounds to the even 22.
                        currentProcess++;
                        progressPercentage = currentProcess / totalProcess * 90;
                        Utils.ReportProgress(exportBackgroundWorker,
                                             Convert.ToInt16(progressPercentage),
                                             String.Format(Utils.GetMessage("message006"), sheetName),
                                             Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());

                        rdoMail = null;
                    }
                }

                // Column J onward holds attachments: each of attachmentCount columns gets a fixed
                // width, and the header cell J1 is merged across them.
                if (isDownloadAttachment)
                {
                    SetAttachmentsColumnsWidth(worksheet, 10, attachmentCount);
                    MerageAttachmentsHeader(worksheet, 10, attachmentCount);

                    SaveDocument(attachmentDoc, savedEmailParentFolder + "\\AttachmentsMap.xml");
                }
                // The maps are written before the workbook, so they are on disk even when the user
                // later cancels the save.
                SaveDocument(participantDoc, Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml");
                SaveDocument(participantAndEmailMapDoc, savedEmailParentFolder + "\\ParticipantAndEmailMap.xml");

                // No mail was processed, so nothing is saved and an empty string comes back.
                if (processingSheetName == "")
                {
                    return "";
                }
                // Excel limits sheet names to 31 characters, so the adjusted subject is cut there
                // and then stripped of the characters that RemoveInvalidCharInSheetName removes.
                processingSheetName = AdjustSubject(processingSheetName);
                if (processingSheetName.Length > 31)
                {
                    sheetName = processingSheetName.Substring(0, 31);
                }
                else
                {
                    sheetName = processingSheetName;
                }
                sheetName = RemoveInvalidCharInSheetName(sheetName);
                worksheet.Name = sheetName;

                // Borders follow the used range, so they are set after every row and attachment
                // cell is written. The header style covers columns A to I, or A up to the last
                // attachment column; with 3 attachment columns that is A to L.
                SetSheetBorderStyle(worksheet);
                if (isDownloadAttachment)
                {
                    SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 10 + attachmentCount - 1]));
                }
                else
                {
                    SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 9]));
                }

                // promptOverwrite true makes SaveExcelXML ask before replacing an existing file
                // and save through SaveAs; verifySaveFileName false keeps the subject-based name
                // without a save dialog.
                string retDir = SaveExcelXML(exportBackgroundWorker, e, workbook, excelSaveFileName, true, false);

                return retDir;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (securityManager != null)
                {
                    securityManager.DisableOOMWarnings = false;
                }
            }
        }

        /// <summary>
        /// create directory
        /// </summary>
        /// <param name="directoryName">directory name</param>
        /// <returns></returns>
        private static string CreateDirectory(string directoryName)
        {
            try
            {
                // An existing folder is reused as it is, so an append writes into the folder of
                // the first export.
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                
                // The folder is hidden on every call, also when it already existed.
                HideDirectory(directoryName);

                return directoryName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// hide directory
        /// </summary>
        /// <param name="directoryName">directory name</param>
        private static void HideDirectory(string directoryName)
        {
            try
            {
                DirectoryInfo folder = new DirectoryInfo(directoryName);
                // Assigning Attributes replaces the whole set, so the folder ends up with Hidden
                // as its only attribute.
                folder.Attributes = FileAttributes.Hidden;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// save mail
        /// </summary>
        /// <param name="mail">Microsoft.Office.Interop.Outlook.MailIitem</param>
        /// <param name="rdoMail">Redemption Rdo.Mail</param>
        /// <param name="parentPath">parent path</param>
        private static void SaveMail(MailItem mail, Redemption.RDOMail rdoMail, string parentPath)
        {
            try
            {
                // Nothing is saved for a null mail or an empty folder path.
                if ((mail != null) && (parentPath != null) && (parentPath.Length > 0))
                {
                    // The file name depends only on the entry ID, so the same mail maps to the
                    // same file in every export that shares the folder, and the existence check
                    // below saves it only once.
                    string fileName = parentPath + "\\" +
                                      GetSaveEmailName(mail.EntryID);

                    if (!File.Exists(fileName))
                    {
                        mail.SaveAs(fileName, Redemption.rdoSaveAsType.olMHTML);
                    }
                }
            }
            catch (Exception ex)
            {
                // When saving through the Outlook object throws, the error is logged and the
                // Redemption copy of the same mail is saved under the same file name instead.
                mlogger.Error(ex.Message, ex);
                SaveMail(rdoMail, parentPath);
            }
        }

        /// <summary>
        /// save mail
        /// </summary>
        /// <param name="mail">Redemption.RDOMail</param>
        /// <param name="parentPath">parent path</param>
        private static void SaveMail(Redemption.RDOMail mail, string parentPath)
        {
            // Follows the same rules as the Outlook overload, but its errors reach the caller.
            try
            {
                if ((mail != null) && (parentPath != null) && (parentPath.Length > 0))
                {
                    string fileName = parentPath + "\\" +
                                      GetSaveEmailName(mail.EntryID);

                    if (!File.Exists(fileName))
                    {
                        mail.SaveAs(fileName, Redemption.rdoSaveAsType.olMHTML);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get saved email name
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns></returns>
        private static string GetSaveEmailName(string entryID)
        {
            try
            {
                string tempFileName = "";       

                // The entry ID's bytes in the system default encoding are hashed by
                // Utils.CreateMd5 and ".mht" is added. AddRow builds the subject hyperlink from
                // the same name, so the link and the saved file match.
                tempFileName =Utils.CreateMd5(System.Text.Encoding.Default.GetBytes(entryID)) + ".mht";

                return tempFileName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get store id
        /// </summary>
        /// <param name="mail">mailItem</param>
        /// <returns></returns>
        private static string GetStoreID(MailItem mail)
        {
            try
            {
                // An empty store ID comes back when the mail's parent is not a folder.
                string storeID = "";
                MAPIFolder folder = mail.Parent as MAPIFolder;
                if (folder != null)
                {
                    storeID = folder.StoreID;
                }

                return storeID;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get RDO Mail
        /// </summary>
        /// <param name="session">Redemption RDO Session</param>
        /// <param name="entryID">entryID</param>
        /// <param name="storeID">storeID</param>
        /// <returns>Redemption RDO Mail</returns>
        private static Redemption.RDOMail GetRDOMail(Redemption.RDOSession session, string entryID, string storeID)
        {
            try
            {
                Redemption.RDOMail rdoMail = null;
                try
                {
                    // A failure is logged and gives null instead of an exception; the thread paths
                    // check for null before they use the mail.
                    rdoMail = session.GetMessageFromID(entryID, storeID, 16);
                }
                catch (Exception ex)
                {
                    mlogger.Error(ex.Message, ex);
                }


                return rdoMail;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get Microsoft.Office.Interop.Outlook.MailItem
        /// </summary>
        /// <param name="application">Outlook Application</param>
        /// <param name="entryID">entryID</param>
        /// <returns>Microsoft.Office.Interop.Outlook.MailItem</returns>
        private static MailItem GetMail(Microsoft.Office.Interop.Outlook.Application application, string entryID)
        {
            try
            {
                MailItem olMail = null;
                try
                {
                    // Looked up in the Outlook session without a store ID; a missing item, an
                    // error or an item that is not a mail gives null.
                    olMail = application.Session.GetItemFromID(entryID, "") as MailItem;
                }
                catch (Exception ex)
                {
                    mlogger.Error(ex.Message, ex);
                }
                return olMail;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// create content id
        /// </summary>
        /// <param name="att">Redemption.RDOAttachment</param>
        /// <returns>content id</returns>
        private static string GetCID(Redemption.RDOAttachment att)
        {
            try
            {
                string cid = "";
                // Hidden attachments get an empty ID; SaveAttachments skips them before asking for
                // one.
                if ((att != null) && (att.Hidden != true))
                {
                    try
                    {
                        // The ID is a hash of the attachment's content, so identical files
                        // attached to different mails share one map entry and one saved file.
                        cid = Utils.CreateMd5((byte[])att.AsArray);
                    }
                    catch (Exception ex)
                    {
                        mlogger.Error(ex.Message, ex);
                        try
                        {
                            // When the content cannot be read as bytes, an embedded message is
                            // identified by a hash of its conversation index; if that fails as
                            // well, the ID stays empty.
                            if ((att.EmbeddedMsg != null) && (att.EmbeddedMsg.ConversationIndex != null))
                            {
                                cid = Utils.CreateMd5(System.Text.Encoding.Default.GetBytes(att.EmbeddedMsg.ConversationIndex));
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                return cid;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// merage attachment header
        /// </summary>
        /// <param name="sheet"> the working sheet</param>
        /// <param name="startColumn">start column index</param>
        /// <param name="attachmentCount">the count of attachment</param>
        private static void MerageAttachmentsHeader(Microsoft.Office.Interop.Excel.Worksheet sheet, int startColumn, int attachmentCount)
        {
            try
            {
                if ((attachmentCount > 0) && (sheet != null))
                {
                    // Merges row 1 from startColumn over attachmentCount cells, so for start 10
                    // and count 3 it merges J1 to L1; a count of 0 merges nothing.
                    sheet.get_Range(sheet.Cells[1, startColumn], sheet.Cells[1, attachmentCount + startColumn - 1]).Merge(false);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get old attachment Count
        /// </summary>
        /// <param name="sheet">Microsoft.Office.Interop.Excel.Worksheet</param>
        /// <returns>old attachment Count</returns>
        private static int GetOldAttachmentCount(Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            try
            {
                int attachmentCount = 0;
                if ((sheet.UsedRange) != null)
                {
                    attachmentCount = sheet.UsedRange.Columns.Count - 9;
                }
                return attachmentCount;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get attachment Count
        /// </summary>
        /// <param name="attachmentNames">the all attachment name of email </param>
        /// <returns> the count of attachment</returns>
        private static int GetAttachmentCount(string attachmentNames)
        {
            try
            {
                int count = 0;
                // Counts the ";" separated names, so "a.pdf;b.doc" gives 2, while null or an empty
                // string gives 0.
                if ((attachmentNames != null) && (attachmentNames.Length > 0))
                {
                    string[] fileNames = attachmentNames.Split(';');
                    if ((fileNames != null) && (fileNames.Length > 0))
                    {
                        count = fileNames.Length;
                    }
                }
                return count;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get the saved names of all attachments
        /// </summary>
        /// <param name="doc">xml doucment</param>
        /// <param name="attachmentCidAndName">attachment cids and names</param>
        private static string GetAllAttachmentNames(XmlDocument doc, string attachmentCidAndName)
        {
            try
            {
                string fileName = "";
                
                // The value is read as entries split by "|", and the text before the first ":" of
                // each entry is the content ID looked up in the attachment map. Entries whose ID
                // is not in the map are left out, and the saved names found are joined by ";".
                if ((attachmentCidAndName != null) && (attachmentCidAndName.Length > 0))
                {
                    string[] attachmentCidAndNames = attachmentCidAndName.Split('|');
                    string savedName = "";
                    for (int i = 0; i < attachmentCidAndNames.Length; ++i)
                    {
                        string[] temp = attachmentCidAndNames[i].Split(':');
                        if (GetFileNameByCID(doc, temp[0], ref savedName))
                        {
                            if (fileName.Length == 0)
                            {
                                fileName = savedName;
                            }
                            else
                            {
                                fileName += ";" + savedName;
                            }
                        }
                    }
                }
                return fileName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// save attachments to the specifieds directory
        /// </summary>
        /// <param name="mail">Redemption.RDOMail</param>
        /// <param name="parentPath"></param>
        /// <param name="doc">attachment Xml Doucment</param>
        /// <returns></returns>
        private static string SaveAttachments(Redemption.RDOMail mail, string parentPath, XmlDocument doc)
        {
            try
            {
                string attachmentName = "";
                if (mail != null)
                {
                    // Only visible attachments are saved. The map is keyed by content ID, so an
                    // attachment already saved for an earlier mail is not written a second time.
                    foreach (Redemption.RDOAttachment att in mail.Attachments)
                    {
                        if (att.Hidden != true)
                        {
                            string cid = GetCID(att);

                            string tempAttaName = "";
                            // Three cases follow. An ID in the map whose file still exists is
                            // reused under its mapped name; an ID in the map whose file is gone is
                            // saved again under a new name and its entry updated; an unknown ID is
                            // saved and added to the map.
                            bool isExistCidInDoc = GetFileNameByCID(doc, cid, ref tempAttaName);
                            //retry saving the attachment at most 10 times
                            for (int i = 0; ; ++i)
                            {
                                try
                                {
                                    if ((isExistCidInDoc) && (!File.Exists(parentPath + "\\" + tempAttaName)))
                                    {
                                        tempAttaName = GetSavedFileName(parentPath, att.FileName);
                                        att.SaveAsFile(parentPath + "\\" + tempAttaName);
                                        ModifyAttachmentElement(doc, cid, tempAttaName);
                                    }
                                    else if (isExistCidInDoc != true)
                                    {
                                        tempAttaName = GetSavedFileName(parentPath, att.FileName);
                                        att.SaveAsFile(parentPath + "\\" + tempAttaName);
                                        CreateAttachmentElement(doc, cid, tempAttaName);
                                    }
                                    break;
                                }
                                catch (COMException ex)
                                {
                                    // A COMException repeats the attempt while i is below 10, so
                                    // the save is tried up to eleven times. After that, or at once
                                    // on any other exception, the error is logged and the
                                    // attachment is left out of the result.
                                    if (i < 10)
                                    {
                                        continue;
                                    }
                                    mlogger.Error(ex.Message, ex);
                                    tempAttaName = "";
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    tempAttaName = "";
                                    mlogger.Error(ex.Message, ex);
                                    break;
                                }
                            }

                            // Joined by ";" so that GetAttachmentCount and AddAttachments can
                            // split the list again.
                            if (tempAttaName.Length > 0)
                            {
                                if (attachmentName.Length == 0)
                                {
                                    attachmentName = tempAttaName;
                                }
                                else
                                {
                                    attachmentName += ";" + tempAttaName;
                                }
                            }
                        }
                    }
                }
                return attachmentName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get saved file name
        /// </summary>
        /// <param name="parentPath">the parent path</param>
        /// <param name="fileName">the file name</param>
        /// <returns></returns>
        private static string GetSavedFileName(string parentPath, string fileName)
        {
            try
            {
                // Characters that Windows does not allow in file names, the backslash among them,
                // are replaced with spaces, so the name stays inside parentPath. This happens
                // before the existence check, so the cleaned name is the one checked.
                fileName = Regex.Replace(fileName, "[/\\\\|?*:<>\"\t]", " ");
                // A second pass removes square brackets, braces, parentheses and the characters +
                // @ % ^ # $ without putting anything in their place.
                fileName = fileName.Replace("[", "").Replace("]", "").Replace("+", "").Replace("{", "").Replace("}", "").Replace("(", "").Replace(")", "").Replace("@", "").Replace("%", "").Replace("^", "").Replace("#", "").Replace("$", "");

                string fileNameWithoutExtension = "";
                string fileNameExtension = "";

                // The last dot splits off the extension, so "a.b.pdf" gives the base "a.b" and the
                // extension "pdf".
                int tempCount = fileName.LastIndexOf(".");
                if (tempCount < 0)
                {
                    fileNameWithoutExtension = fileName;
                }
                else
                {
                    fileNameWithoutExtension = fileName.Substring(0, tempCount);
                    fileNameExtension = fileName.Substring(tempCount + 1, fileName.Length - tempCount - 1);
                }

                string destinationFileName = fileName;

                if ((parentPath.Length + fileName.Length + 1) > 245)
                {
                    // For example, with a 200-character folder the base name is cut to 45
                    // characters. A base name already shorter than that is kept whole.
                    fileNameWithoutExtension = fileNameWithoutExtension.Substring(0, Math.Min(fileNameWithoutExtension.Length, 245 - parentPath.Length));
                    if (fileNameExtension.Length > 0)
                    {
                        destinationFileName = fileNameWithoutExtension + "." + fileNameExtension;
                    }
                    else
                    {
                        destinationFileName = fileNameWithoutExtension;
                    }
                }

                int i = 1;
                // A name already taken gets " v" and a number before its extension: when
                // "report.pdf" exists the next is "report v1.pdf", then "report v2.pdf", until a
                // free name is found.
                while (File.Exists(parentPath + "\\" + destinationFileName))
                {
                    if (tempCount > 0)
                    {
                        destinationFileName = fileNameWithoutExtension + " v" + i.ToString() + "." + fileNameExtension;
                    }
                    else
                    {
                        destinationFileName = fileNameWithoutExtension + " v" + i.ToString();
                    }

                    ++i;
                }

                return destinationFileName;
            }
            catch
            {
                throw;
            }
        }

        private static string RemoveInvalidCharatctorInFullName(string fullName)
        {
            try
            {
                // Removes single and double quotes from a display name before it is stored as an
                // alias.
                string newFullName = Regex.Replace(fullName, "['\"]", "");
                return newFullName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// create the child element which is transfered
        /// </summary>
        /// <param name="doc">the xml docment which the element will append</param>
        /// <param name="parent">the parent element</param>
        /// <param name="name">the child element name</param>
        /// <param name="attribute">the child's attribute and value</param>
        /// <returns>the element which created</returns>
        private static XmlElement CreateElement(XmlDocument doc,
            XmlElement parent,
            string name,
            params AttributeInfo[] attributes)
        {
            try
            {
                XmlElement element = null;
                // Nothing is created and null is returned when the document, parent or name is
                // missing or the name is empty.
                if ((doc != null) && (parent != null) && (name != null) && (name.Length > 0))
                {
                    element = doc.CreateElement(name);

                    // Attributes keep the order of the arguments; GetParticipantAlias relies on
                    // this, since it reads a participant's second attribute as the alias.
                    foreach (AttributeInfo att in attributes)
                    {
                        XmlAttribute newAtt = doc.CreateAttribute(att.Name);
                        newAtt.Value = att.Value;
                        element.Attributes.Append(newAtt);
                    }
                    // The element is attached under parent before it is returned, so callers need
                    // not append it themselves.
                    parent.AppendChild(element);
                }
                return element;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// to modify the element which transfered
        /// </summary>
        /// <param name="element">the element which will be modified</param>
        /// <param name="attributes">the merge name and value.This parameter to be set different parameters numbers according to need.</param>
        private static void ModifyElement(XmlElement element, params AttributeInfo[] attributes)
        {
            try
            {
                // Only attributes that already exist are changed. A name the element lacks makes
                // the indexer return null, and the error from setting its value is logged and that
                // pair skipped.
                if (element != null)
                {
                    foreach (AttributeInfo att in attributes)
                    {
                        try
                        {
                            XmlAttribute xmlAtt = element.Attributes[att.Name];
                            xmlAtt.Value = att.Value;
                        }
                        catch (Exception ex)
                        {
                            mlogger.Error(ex.Message, ex);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// save contact in the contact folder of the inbox,get the email address and name
        /// save these information to the xmldoc
        /// </summary>
        /// <param name="application">outlook application</param>
        /// <param name="session">rdo session</param>
        /// <param name="storeID">store id</param>
        /// <param name="doc">xml doc</param>
        private static void CollectParticipants(Microsoft.Office.Interop.Outlook.Application application, Redemption.RDOSession session, string storeID, XmlDocument doc)
        {
            try
            {
                if ((session != null) && (doc != null))
                {
                    Redemption.RDOStore store = null;
                    try
                    {
                        // The store is found by ID through Redemption; on failure the contacts
                        // step is skipped and the map stays as loaded.
                        store = session.GetStoreFromID(storeID, 16);
                    }
                    catch (Exception ex)
                    {
                        mlogger.Error(ex.Message, ex);
                    }
                    if (store != null)
                    {
                        MAPIFolder folder = null;
                        try
                        {
                            Redemption.RDOFolder contactsFolder = store.GetDefaultFolder(Redemption.rdoDefaultFolders.olFolderContacts);
                            // The Redemption contacts folder is reopened through the Outlook
                            // session, so its items can be read as ContactItem objects.
                            folder = application.Session.GetFolderFromID(contactsFolder.EntryID, store.EntryID);
                        }
                        catch (Exception ex)
                        {
                            mlogger.Error(ex.Message, ex);
                        }
                        if (folder != null)
                        {
                            try
                            {
                                // Items are read by 1-based index. An error on any item is logged
                                // and ends the scan, so the contacts after it are not added.
                                for (int i = 1; i <= folder.Items.Count; i++)
                                {
                                    ContactItem contact = folder.Items[i] as ContactItem;
                                    if (contact != null)
                                    {
                                        string address = RemoveInvalidCharatctorInEmailAddress(contact.Email1Address);
                                        // A contact is added only with a usable alias and only
                                        // when its address is not in the map yet, so an alias
                                        // stored earlier is kept.
                                        if ((isHasAlais(doc, address, contact.FullName)) && (GetParticipantElement(doc, address) == null))
                                        {
                                            CreateParticipantElement(doc, address, RemoveInvalidCharatctorInFullName(contact.FullName));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                mlogger.Error(ex.Message, ex);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private static string RemoveInvalidCharatctorInEmailAddress(string address)
        {
            try
            {
                // Apostrophes are removed so the address can sit inside the single-quoted XPath
                // literals of the lookups; null comes back unchanged.
                if (address!=null)
                {
                    address = address.Replace("'", "");
                }
                return address;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Records one mail under a sheet in the participant-to-mail map. A Sheet holds Participant
        /// elements keyed by Address, and each Participant holds one Email per normalized subject
        /// with its EntryID and Date.
        /// </summary>
        private static void AddParticipantAndEmailRelation(XmlDocument doc, XmlElement sheetElement, Excel.AttributeInfo entryIDAtt, Excel.AttributeInfo dateAtt, Excel.AttributeInfo addressAtt, Excel.AttributeInfo subjectAtt)
        {
            try
            {
                if ((doc != null) && (sheetElement != null))
                {
                    XmlElement participantElement = GetParticipantElementInSheet(sheetElement, addressAtt.Value);
                    if (participantElement != null)
                    {
                        XmlElement emailElement = GetEmailElement(participantElement, subjectAtt.Value);
                        if (emailElement != null)
                        {
                            // An existing Email for the subject is overwritten unless its stored
                            // date is later, so the entry ends up pointing at the latest mail of
                            // that subject. A date value that does not convert makes
                            // Convert.ToDateTime throw to the caller.
                            if (CompareEmailDateTime(emailElement, Convert.ToDateTime(dateAtt.Value)) != true)
                            {
                                ModifyElement(emailElement, entryIDAtt, dateAtt);
                            }
                        }
                        else
                        {
                            CreateElement(doc, participantElement, "Email", subjectAtt, entryIDAtt, dateAtt);
                        }
                    }
                    else
                    {
                        // An address not seen in this sheet gets a new Participant holding its
                        // first Email.
                        participantElement = CreateElement(doc, sheetElement, "Participant", addressAtt);
                        CreateElement(doc, participantElement, "Email", subjectAtt, entryIDAtt, dateAtt);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private static string GetSubject(string subject)
        {
            try
            {
                if (subject != null)
                {
                    // The "RE:"/"FW:" style prefix at the start, including the Chinese forms and
                    // the full-width colon, is removed so that replies group under the same
                    // subject.
                    Regex reg = new Regex("^(转发|回复|FW|RE|答复|FWd)[\\s]*[:：](.*)", (RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    System.Text.RegularExpressions.Match match = reg.Match(subject.Trim());
                    if ((match != null) && (match.Success))
                    {
                        // Only the first prefix is removed: "FW: RE: Budget" gives "RE: Budget"
                        // here and "re: budget" at the end.
                        subject = match.Groups[2].Value.Trim();
                    }
                    // Apostrophes are dropped so the subject fits the single-quoted XPath literal
                    // in GetEmailElement.
                    subject = subject.Replace("'", "");
                }
                else
                {
                    subject = "";
                }
                // Trimmed and lower-cased, so subjects that differ only in case or outer spaces
                // match; null gives an empty string.
                return subject.Trim().ToLower();
            }
            catch
            {
                throw;
            }
        }


        private static void CollectParticipantAndEmailRelation(XmlDocument doc, Redemption.RDOMail mail, string sheetID, string storeID)
        {
            try
            {
                // Nothing is recorded without both a document and a mail.
                if ((doc != null) && (mail != null))
                {
                    // The sheet ID is empty for mail exports and is the thread file's base name
                    // for thread exports, so each thread gets its own Sheet element.
                    AttributeInfo id = new AttributeInfo("ID", sheetID);
                    AttributeInfo store = new AttributeInfo("StoreID", storeID);

                    AttributeInfo entryID = new AttributeInfo("EntryID", mail.EntryID);
                    // The current time is a fallback that the sent time replaces whenever it can
                    // be read.
                    AttributeInfo date = new AttributeInfo("Date", DateTime.Now.ToString());
                    try
                    {
                        date = new AttributeInfo("Date", Utils.GetSentTime(mail));
                    }
                    catch (Exception ex)
                    {
                        mlogger.Error(ex.Message, ex);
                    }
                    // The subject is normalized, so replies and forwards share one Email entry per
                    // participant.
                    AttributeInfo subject = new AttributeInfo("Subject", GetSubject(mail.Subject));

                    XmlElement sheetElement = GetSheetElement(doc, sheetID);

                    AttributeInfo address;
                    if (sheetElement == null)
                    {
                        // ChildNodes[1] is the root element because CreateDoucment puts the XML
                        // declaration first; the new Sheet carries the ID and StoreID attributes.
                        sheetElement = CreateElement(doc, (XmlElement)doc.ChildNodes[1], "Sheet", id, store);
                    }

                    // The sender and then every recipient with an SMTP address are recorded under
                    // the same subject, entry ID and date. Addresses are lower-cased, so case
                    // variants share one Participant.
                    string from = Utils.GetRDOMailFrom(mail);
                    if (string.IsNullOrEmpty(from) != true)
                    {
                        from=RemoveInvalidCharatctorInEmailAddress(from);
                        address = new AttributeInfo("Address", from.ToLower());
                        AddParticipantAndEmailRelation(doc, sheetElement, entryID, date, address, subject);
                    }

                    foreach (Redemption.RDORecipient rdoRecipient in mail.Recipients)
                    {
                        Redemption.RDOAddressEntry rdoEntry = rdoRecipient.AddressEntry;
                        if (rdoEntry != null)
                        {
                            string to = rdoEntry.SMTPAddress;
                            if (string.IsNullOrEmpty(to) != true)
                            {
                                to = RemoveInvalidCharatctorInEmailAddress(to);
                                address = new AttributeInfo("Address", to.ToLower());
                                AddParticipantAndEmailRelation(doc, sheetElement, entryID, date, address, subject);
                            }
                        }

                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private static bool CompareEmailDateTime(XmlElement email, DateTime receiveTime)
        {
            try
            {
                bool isLater = false;
                if (email != null)
                {
                    try
                    {
                        // Returns true only when the stored Date parses and is strictly later than
                        // receiveTime. A missing or unreadable stored date is logged and counts as
                        // not later, so the caller overwrites the entry.
                        DateTime oldEmailDateTime = Convert.ToDateTime(email.Attributes["Date"].Value);
                        if (oldEmailDateTime > receiveTime)
                        {
                            isLater = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        mlogger.Error(ex.Message, ex);
                    }
                }
                return isLater;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get Sheet element
        /// </summary>
        /// <param name="doc">doc</param>
        /// <param name="sheetID">sheetID</param>
        /// <returns>sheet element</returns>
        private static XmlElement GetSheetElement(XmlDocument doc, string sheetID)
        {
            try
            {
                XmlElement sheetElement = null;
                if (doc != null)
                {
                    // Matches the Sheet by its ID attribute under the root; any error while
                    // selecting gives null instead of an exception.
                    sheetElement = doc.SelectSingleNode("ParticipantAndEmailMap/Sheet[@ID='" + sheetID + "']") as XmlElement;
                }
                return sheetElement;
            }
            catch
            {
                return null;
            }
        }

        private static XmlElement GetParticipantElementInSheet(XmlElement sheet, string address)
        {
            try
            {
                XmlElement participantElement = null;
                if (sheet != null)
                {
                    // Addresses are lower-cased before they are stored and before lookup, so this
                    // match ignores case in effect.
                    participantElement = sheet.SelectSingleNode("Participant[@Address='" + address + "']") as XmlElement;
                }
                return participantElement;
            }
            catch
            {
                return null;
            }
        }

        private static XmlElement GetEmailElement(XmlElement participant, string subject)
        {
            try
            {
                XmlElement emailElement = null;
                if (participant != null)
                {
                    // Subjects are stored in the form GetSubject returns, and the lookup value
                    // comes from the same method.
                    emailElement = participant.SelectSingleNode("Email[@Subject='" + subject + "']") as XmlElement;
                }
                return emailElement;
            }
            catch
            {
                return null;
            }
        }

        private static void CollectParticipants(Redemption.RDOMail mail, XmlDocument doc)
        {
            try
            {
                if ((mail != null) && (doc != null))
                {
                    // The sender's alias is the sender name as given, while recipients' aliases
                    // have their quotes removed first.
                    string address = Utils.GetRDOMailFrom(mail);
                    string alias = mail.SenderName;

                    // Same rule as for contacts: an entry is added only with a usable alias and
                    // only when the address is new to the map.
                    if ((isHasAlais(doc, address, alias)) && (GetParticipantElement(doc, address) == null))
                    {
                        CreateParticipantElement(doc, address, alias);
                    }

                    foreach (Redemption.RDORecipient rdoRecipient in mail.Recipients)
                    {
                        Redemption.RDOAddressEntry rdoEntry = rdoRecipient.AddressEntry;
                        if (rdoEntry != null)
                        {
                            address = rdoEntry.SMTPAddress;
                            alias = rdoEntry.Name;

                            if ((isHasAlais(doc, address, alias)) && (GetParticipantElement(doc, address) == null))
                            {
                                CreateParticipantElement(doc, address, RemoveInvalidCharatctorInFullName(alias));
                            }
                        }

                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private static bool isHasAlais(XmlDocument doc, string address, string alias)
        {
            try
            {
                bool result = false;
                // An alias counts only when address and alias are both non-blank and the alias has
                // no "@", so a display name that is itself an address is not stored.
                if ((doc != null) && (address != null) && (alias != null) && (address.Trim().Length > 0) && (alias.Trim().Length > 0) && (alias.IndexOf("@") < 0))
                {
                    result = true;
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get the alias
        /// </summary>
        /// <param name="doc">the xml doucment</param>
        /// <param name="address">the email address</param>
        /// <returns>alias</returns>
        private static string GetParticipantAlias(XmlDocument doc, string address)
        {
            try
            {
                string alias = "";
                // Gives an empty string when the address is not in the map. Attribute 1 is the
                // Alias, because CreateParticipantElement adds Address first.
                XmlElement participant = GetParticipantElement(doc, address);
                if (participant != null)
                {
                    alias = participant.Attributes[1].Value;
                }
                return alias;
            }
            catch
            {
                throw;
            }
        }

        private static XmlDocument CreateDoucment(string xmlPath, string rootName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources named in a loaded file are not fetched.
                doc.XmlResolver = null;

                // An existing map is loaded, so its earlier entries are kept; otherwise a
                // declaration and an empty root are created. The helpers that add to a map use
                // ChildNodes[1] as the root, which matches this layout.
                if (File.Exists(xmlPath) == true)
                {
                    doc.Load(xmlPath);
                }
                else
                {
                    XmlDeclaration xmldecl;
                    xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    doc.AppendChild(xmldecl);

                    XmlElement element = doc.CreateElement(rootName);
                    doc.AppendChild(element);
                }

                return doc;
            }
            catch
            {
                throw;
            }
        }

        private static void SaveDocument(XmlDocument doc, string xmlPath)
        {
            try
            {
                // A null document, such as the attachment map when attachments are not downloaded,
                // is skipped.
                if (doc != null)
                {
                    doc.Save(xmlPath);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// create the attachment element in the xml doucment
        /// </summary>
        /// <param name="doc">the xml doucment</param>
        /// <param name="cid">the attachment cid</param>
        /// <param name="name">the attachment name</param>
        private static void CreateAttachmentElement(XmlDocument doc, string cid, string name)
        {
            try
            {
                if (doc != null)
                {
                    AttributeInfo cidAtt = new AttributeInfo("CID", cid);
                    AttributeInfo nameAtt = new AttributeInfo("Name", name);
                    // Appended under the root with the attributes CID then Name.
                    CreateElement(doc, (XmlElement)doc.ChildNodes[1], "Attachment", cidAtt, nameAtt);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// create the mail's participant element in the xml doucment
        /// </summary>
        /// <param name="doc">the xml doucment</param>
        /// <param name="address">the email address</param>
        /// <param name="alias">the email alias</param>
        private static void CreateParticipantElement(XmlDocument doc, string address, string alias)
        {
            try
            {
                if (doc != null)
                {
                    AttributeInfo addressAtt = new AttributeInfo("Address", address);
                    AttributeInfo aliasAtt = new AttributeInfo("Alias", alias);

                    // Appended under the root; the order Address then Alias is what
                    // GetParticipantAlias reads back.
                    CreateElement(doc, (XmlElement)doc.ChildNodes[1], "Participant", addressAtt, aliasAtt);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// modify the xml element which matched the cid
        /// </summary>
        /// <param name="doc">the xml doucment</param>
        /// <param name="cid">the cid</param>
        /// <param name="name">the atthachment name</param>
        private static void ModifyAttachmentElement(XmlDocument doc, string cid, string name)
        {
            try
            {
                if (doc != null)
                {
                    XmlElement attachmentElement = GetAttachmentElement(doc, cid);
                    if (attachmentElement != null)
                    {
                        // SetAttribute adds Name when the element lacks it; an ID that is not in
                        // the map changes nothing.
                        attachmentElement.SetAttribute("Name", name);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get attachment xml element by cid
        /// </summary>
        /// <param name="doc">the xml doucment</param>
        /// <param name="cid">attachment content id</param>
        /// <returns>xml element</returns>
        private static XmlElement GetAttachmentElement(XmlDocument doc, string cid)
        {
            try
            {
                XmlElement element = null;

                if (doc != null)
                {
                    // The path starts at the root name "Attachments" given to CreateDoucment, so
                    // it finds only top-level Attachment elements.
                    string xPath = "Attachments/Attachment[@CID='" + cid + "']";
                    element = doc.SelectSingleNode(xPath) as XmlElement;
                }

                return element;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// get participant xml element by address
        /// </summary>
        /// <param name="doc">the xml doucment</param>
        /// <param name="address">address</param>
        /// <returns>xml element</returns>
        private static XmlElement GetParticipantElement(XmlDocument doc, string address)
        {
            try
            {
                XmlElement element = null;

                if (doc != null)
                {
                    // An address that holds an apostrophe is put between double quotes.
                    string quote = (address != null && address.Contains("'")) ? "\"" : "'";
                    string xPath = "Participants/Participant[@Address=" + quote + address + quote + "]";
                    // An error from a path the XPath engine rejects is logged and gives null,
                    // which callers treat as an unknown address.
                    element = doc.SelectSingleNode(xPath) as XmlElement;
                }
                return element;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// get file name by cid
        /// </summary>
        /// <param name="doc">xml doucment</param>
        /// <param name="cid">attachment cid</param>
        /// <param name="fileName">attachment name</param>
        private static bool GetFileNameByCID(XmlDocument doc, string cid, ref string fileName)
        {
            try
            {
                bool nextCid = false;
                // fileName is set, and true returned, only when the ID is found; otherwise
                // fileName keeps its previous value, so callers use it only on true.
                XmlElement attachment = GetAttachmentElement(doc, cid);
                if (attachment != null)
                {
                    fileName = attachment.Attributes["Name"].Value;
                    nextCid = true;
                }
                return nextCid;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// initialize to judge the mail's hashTable
        /// </summary>
        /// <returns></returns>
        private static ArrayList InitNewMailMD5()
        {
            try
            {
                ArrayList NewMailMD5 = new ArrayList();
                // Two placeholders take list positions 0 and 1, so the first real key, inserted
                // for sheet row 2, lands at index 2.
                NewMailMD5.Add("0");
                NewMailMD5.Add("1");
                return NewMailMD5;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Export Outlook Mail into Excel2007
        /// <summary>
        /// The same export as the Selection overload but for an ArrayList of items, and without the
        /// five-item limit; its tags, folder, maps and row layout match that method.
        /// </summary>
        private static string SaveMailToExcel2003(BackgroundWorker exportBackgroundWorker, DoWorkEventArgs e, Microsoft.Office.Interop.Excel.Application oeApplication, ArrayList selection, string workingFolder, Enums.DisplayOrder order, int exportMode)
        {
            OutlookSecurityManager securityManager = new OutlookSecurityManager();
            try
            {
                Workbook workbook;
                Worksheet worksheet;

                CEMEApiClass EMEengine = new CEMEApiClass();
                Microsoft.Office.Interop.Outlook.Application olApplication = new Microsoft.Office.Interop.Outlook.Application();
                securityManager.ConnectTo(olApplication);
                securityManager.DisableOOMWarnings = true;

                MailItem olMail = null;

                string storeID = ((Utils.ExportInfo)e.Argument).StoreId;

                Redemption.RDOSession rdoSession = new Redemption.RDOSession();
                rdoSession.Logon();

                Redemption.RDOMail rdoMail = null;

                bool isDownloadAttachment = Utils.IsDownloadAttachment();
                int sheetIndex = 1;
                float progressPercentage = 0;
                float currentProcess = 0;
                // Items in the list that are not mails count toward the total but are passed over
                // in the loop.
                float totalProcess = selection.Count;
                string sheetName = "";
                string processingSheetName = "";
                string excelSaveFileName = "";
                ArrayList NewMailIndex = new ArrayList();
                ArrayList NewMailMd5 = InitNewMailMD5();
                Dictionary<string, string> entryIds = new Dictionary<string, string>();
                bool wrapText = Utils.GetExcelCellWrapTextFlag();

                workbook = oeApplication.Workbooks.Add(true);
                workbook.Comments = "Manual,1";
                workbook.Subject = "Order:" + Convert.ToInt16(order);
                workbook.Title = "OneEmailPerRow:" + exportMode;
                workbook.Keywords = Guid.NewGuid().ToString();
                string savedEmailParentFolder = Utils.GetExcelSaveFolder(false) + workbook.Keywords;

                CreateDirectory(savedEmailParentFolder);

                XmlDocument attachmentDoc = null;
                if (isDownloadAttachment != false)
                {
                    attachmentDoc = CreateDoucment(savedEmailParentFolder + "\\AttachmentsMap.xml", "Attachments");
                }
                                
                XmlDocument participantDoc = CreateDoucment(Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml", "Participants");
                CollectParticipants(olApplication, rdoSession, storeID, participantDoc);

                XmlDocument participantAndEmailMapDoc = CreateDoucment(savedEmailParentFolder + "\\ParticipantAndEmailMap.xml", "ParticipantAndEmailMap");

                XmlDocument convDoc = Utils.GetConversations();

                worksheet = workbook.Worksheets[sheetIndex] as Worksheet;
                sheetIndex++;
               
                InitSheet(worksheet, isDownloadAttachment);
                FreezeFirstRowinWindow(oeApplication, worksheet);

                int attachmentCount = 1;

                // No activation check stands in this loop, so every item in the list is handled.
                foreach (object item in selection)
                {
                    if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                    {
                        e.Cancel = true;
                        return "";
                    }                   

                    if (item is MailItem)
                    {
                        olMail = (MailItem)item;
                    }
                    else
                    {
                        olMail = null;
                    }
                    if (olMail != null)
                    {
                        rdoMail = GetRDOMail(rdoSession, olMail.EntryID, storeID);

                        Utils.SetRDOMailCode(rdoMail);

                        sheetName = rdoMail.Subject;
                       
                        if (sheetName == null)
                        {
                            sheetName = Utils.GetMessage("empty");
                        }
                        else
                        {
                            sheetName = sheetName.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("%", "&124;").Replace("#", "&123;");
                        }
                        
                        // As in the Selection export, the first mail with a real subject decides
                        // the file name and the open-file check.
                        if ((processingSheetName == "") || processingSheetName == Utils.GetMessage("empty"))
                        {
                            processingSheetName = sheetName;

                            processingSheetName = AdjustSubject(processingSheetName);

                            excelSaveFileName = GetExcelFileName(processingSheetName);

                            //check if the worksheet has been opened by outlook program
                            if (Utils.CheckTheFileIsOpened(excelSaveFileName))
                            {
                                MessageBox.Show(Utils.GetMessage("message021").Replace("#", excelSaveFileName),
                                            Utils.GetMessage("warning"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning,
                                            MessageBoxDefaultButton.Button1);
                                e.Cancel = true;
                                return "";
                            }
                        }

                        if (exportMode == (int)Enums.EmailExportMode.ManualExport)
                        {
                            string easyMailCombinePreErrorMsg = "";
                            Utils.AEMInfo aemInfo = new Utils.AEMInfo();
                            Object replacedBodys = null;
                            bool isThread = Utils.IsThreadEmail(convDoc, storeID, rdoMail.EntryID);
                            if (isThread)
                            {
                                string exportPath = Path.Combine(Utils.GetEasyCombineMailWorkingFolder(), Utils.GetThreadID(convDoc, storeID, rdoMail.EntryID) + ".html");
                                int aemCount = 0;
                                if (!File.Exists(exportPath))
                                {
                                    EMEengine.EMEApi_Build_SBM_Export(Utils.GetExcelSaveFolder(false),
                                                                1,
                                                                rdoMail.HTMLBody,
                                                                rdoMail.EntryID,
                                                                Utils.GetRDOMailFrom(rdoMail),
                                                                rdoMail.To,
                                                                rdoMail.CC,
                                                                Utils.GetSentTime(rdoMail),
                                                                sheetName,
                                                                "",
                                                                ref exportPath,
                                                                ref aemCount,
                                                                ref easyMailCombinePreErrorMsg);
                                }

                                EMEengine.EMEApi_Get_AEM_Count(exportPath, ref aemCount);
                                // Thread parts take the rows after the last used row; they are
                                // written straight into cells and do not enter NewMailIndex or
                                // NewMailMd5.
                                int currentRowIndex = worksheet.UsedRange.Rows.Count;
                                if (order == Enums.DisplayOrder.Descending)
                                {
                                    for (int i = aemCount - 1; i >= 0; i--)
                                    {
                                        InsertAEM(rdoSession,
                                        olApplication,
                                        worksheet,
                                        EMEengine,
                                        entryIds,
                                        participantDoc,
                                        participantAndEmailMapDoc,
                                        attachmentDoc,
                                        savedEmailParentFolder,
                                        exportPath,
                                        "",
                                        storeID,
                                        isDownloadAttachment,
                                        wrapText,
                                        aemCount,
                                        currentRowIndex,
                                        ref attachmentCount,
                                        i,
                                        order);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < aemCount; i++)
                                    {
                                        InsertAEM(rdoSession,
                                        olApplication,
                                        worksheet,
                                        EMEengine,
                                        entryIds,
                                        participantDoc,
                                        participantAndEmailMapDoc,
                                        attachmentDoc,
                                        savedEmailParentFolder,
                                        exportPath,
                                        "",
                                        storeID,
                                        isDownloadAttachment,
                                        wrapText,
                                        aemCount,
                                        currentRowIndex,
                                        ref attachmentCount,
                                        i,
                                        order);
                                    }
                                }
                            }
                            else
                            {
                                EMEengine.EMEApi_Split_CEM(1,
                                rdoMail.HTMLBody,
                                Utils.GetRDOMailFrom(rdoMail),
                                rdoMail.To,
                                rdoMail.CC,
                                Utils.GetSentTime(rdoMail),
                                sheetName,
                                out easyMailCombinePreErrorMsg,
                                out replacedBodys);

                                Array bodyContentArray = replacedBodys as Array;

                                // A split that returns no array adds no rows and still advances
                                // progress.
                                if (bodyContentArray == null)
                                {
                                    currentProcess++;
                                    continue;
                                }

                                string attNames = "";
                                int newAttCount = 0;
                                int columnCount = 0;
                                if (isDownloadAttachment != false)
                                {
                                    SaveMail(olMail, rdoMail, savedEmailParentFolder);
                                    attNames = SaveAttachments(rdoMail, savedEmailParentFolder, attachmentDoc);
                                    newAttCount = GetAttachmentCount(attNames);
                                    if (attachmentCount < newAttCount)
                                    {
                                        attachmentCount = newAttCount;
                                    }
                                }

                                CollectParticipants(rdoMail, participantDoc);
                                CollectParticipantAndEmailRelation(participantAndEmailMapDoc, rdoMail, "", storeID);
                                //list the content of the mail to the worksheet.(AEM)
                                if (order == Enums.DisplayOrder.Descending)
                                {
                                    for (int m = 0; m <= bodyContentArray.GetUpperBound(0); m++)
                                    {
                                        if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                                        {
                                            e.Cancel = true;
                                            return "";
                                        }
                                        if (InsertAEM(rdoMail,
                                            participantDoc,
                                            worksheet,
                                            NewMailMd5,
                                            bodyContentArray,
                                            aemInfo,
                                            m,
                                            wrapText,
                                            savedEmailParentFolder,
                                            GetAttachmnetsName(attNames, m),
                                            isDownloadAttachment,
                                            order,
                                            ref NewMailIndex,
                                            ref columnCount))
                                        {
                                            if (isDownloadAttachment)
                                            {
                                                if (attachmentCount < newAttCount + columnCount)
                                                {
                                                    attachmentCount = newAttCount + columnCount;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (int m = bodyContentArray.GetUpperBound(0); m >= 0; m--)
                                    {
                                        if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                                        {
                                            e.Cancel = true;
                                            return "";
                                        }
                                        if (InsertAEM(rdoMail,
                                            participantDoc,
                                            worksheet,
                                            NewMailMd5,
                                            bodyContentArray,
                                            aemInfo,
                                            m,
                                            wrapText,
                                            savedEmailParentFolder,
                                            GetAttachmnetsName(attNames, m),
                                            isDownloadAttachment,
                                            order,
                                            ref NewMailIndex,
                                            ref columnCount))
                                        {
                                            if (isDownloadAttachment)
                                            {
                                                if (attachmentCount < newAttCount + columnCount)
                                                {
                                                    attachmentCount = newAttCount + columnCount;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string attachmentNames;
                            if (isDownloadAttachment != false)
                            {
                                SaveMail(olMail, rdoMail, savedEmailParentFolder);
                                attachmentNames = SaveAttachments(rdoMail, savedEmailParentFolder, attachmentDoc);

                                int newAttCount = GetAttachmentCount(attachmentNames);
                                if (attachmentCount < newAttCount)
                                {
                                    attachmentCount = newAttCount;
                                }
                            }
                            else
                            {
                                attachmentNames = "";
                            }

                            CollectParticipants(rdoMail, participantDoc);
                            CollectParticipantAndEmailRelation(participantAndEmailMapDoc, rdoMail, "", storeID);

                            if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                            {
                                e.Cancel = true;
                                return "";
                            }

                            string newSentTime = "";
                            try
                            {
                                newSentTime = Utils.GetSentTime(rdoMail);
                            }
                            catch (Exception ex)
                            {
                                mlogger.Error(ex.Message, ex);
                            }

                            InsertEmail(rdoMail,
                                        olMail,
                                        participantDoc,
                                        worksheet,
                                        wrapText,
                                        savedEmailParentFolder,
                                        attachmentNames,
                                        isDownloadAttachment,
                                        Utils.GetRDOMailFrom(rdoMail),
                                        rdoMail.To,
                                        rdoMail.CC,
                                        sheetName,
                                        newSentTime,
                                        order,
                                        ref NewMailIndex);
                        }

                        currentProcess++;
                        // Progress is again scaled to 90 percent, leaving the last steps to
                        // SaveExcelXML.
                        progressPercentage = currentProcess / totalProcess * 90;
                        Utils.ReportProgress(exportBackgroundWorker,
                                             Convert.ToInt16(progressPercentage),
                                             String.Format(Utils.GetMessage("message006"), sheetName),
                                             Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());

                        rdoMail = null;
                    }
                }

                if (isDownloadAttachment)
                {
                    SetAttachmentsColumnsWidth(worksheet, 10, attachmentCount);
                    MerageAttachmentsHeader(worksheet, 10, attachmentCount);

                    SaveDocument(attachmentDoc, savedEmailParentFolder + "\\AttachmentsMap.xml");
                }
                SaveDocument(participantDoc, Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml");
                SaveDocument(participantAndEmailMapDoc, savedEmailParentFolder + "\\ParticipantAndEmailMap.xml");

                if (processingSheetName == "")
                {
                    return "";
                }
                // The name is adjusted again and cut to the 31 characters Excel allows for a
                // sheet.
                processingSheetName = AdjustSubject(processingSheetName);
                if (processingSheetName.Length > 31)
                {
                    sheetName = processingSheetName.Substring(0, 31);
                }
                else
                {
                    sheetName = processingSheetName;
                }

                sheetName = RemoveInvalidCharInSheetName(sheetName);
                worksheet.Name = sheetName;

                SetSheetBorderStyle(worksheet);
                if (isDownloadAttachment)
                {
                    SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 10 + attachmentCount - 1]));
                }
                else
                {
                    SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 9]));
                }

                // Saved under the subject-based name, with the overwrite prompt and without a save
                // dialog.
                string retDir = SaveExcelXML(exportBackgroundWorker, e, workbook, excelSaveFileName, true, false);

                return retDir;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (securityManager != null)
                {
                    securityManager.DisableOOMWarnings = false;
                }
            }
        }

        /// <summary>
        /// Only index 0 keeps the names; every later index gets an empty string, so a mail's
        /// attachments appear once, on the row of its first part.
        /// </summary>
        private static string GetAttachmnetsName(string allNames, int index)
        {
            try
            {
                if (index > 0)
                {
                    allNames = "";
                }
                return allNames;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string without writing any workbook.
        /// </summary>
        private static string SaveMailToExcel2007(BackgroundWorker exportBackgroundWorker, DoWorkEventArgs e, Microsoft.Office.Interop.Excel.Application oeApplication, Selection olSelection)
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string without writing any workbook.
        /// </summary>
        private static string SaveMailToExcel2007(BackgroundWorker exportBackgroundWorker, DoWorkEventArgs e, Microsoft.Office.Interop.Excel.Application oeApplication, ArrayList selection)
        {
            return "";
        }

        /// <summary>
        /// Writes each thread onto its own sheet of a new workbook, reading the parts from the
        /// thread file named in ThreadInfo. With one thread the file is named after its subject;
        /// several threads are saved as "Untitled" and the user picks the name in a save dialog. If
        /// the export is cancelled, the finally block deletes the folder of saved mails and maps.
        /// </summary>
        private static string SaveThreadToExcel2003(BackgroundWorker exportBackgroundWorker, 
            DoWorkEventArgs e, 
            Microsoft.Office.Interop.Excel.Application oeApplication, 
            Dictionary<string, Utils.ThreadInfo> threadInfo,
            bool isSmartMode,
            Enums.DisplayOrder order)
        {
            // An empty dictionary returns at once, before any Outlook session or workbook is
            // created.
            if (threadInfo.Count == 0)
            {
                return "";
            }

            // Declared outside the try so the finally block can delete the folder on cancel.
            string destinationDirectory = "";
            OutlookSecurityManager securityManager = new OutlookSecurityManager();
            try
            {
                Workbook workbook;
                Worksheet worksheet;

                CEMEApiClass EMEengine = new CEMEApiClass();
                Microsoft.Office.Interop.Outlook.Application olApplication = new Microsoft.Office.Interop.Outlook.Application();
                securityManager.ConnectTo(olApplication);
                securityManager.DisableOOMWarnings = true;

                Redemption.RDOSession rdoSession = new Redemption.RDOSession();
                rdoSession.Logon();

                int sheetIndex = 1;
                float progressPercentage = 0;
                float currentProcess = 0;
                float totalProcess = 0;
                string threadSubject = "";
                string processingSheetName = "";
                string tempSheetName = "";                
                string sheetMD5 = "";
                string storeID = ((Utils.ExportInfo)e.Argument).StoreId;
                bool isDownloadAttachment = Utils.IsDownloadAttachment();
                ArrayList sheetName = new ArrayList();
                Dictionary<string, string> entryIds = new Dictionary<string, string>();
                bool wrapText = Utils.GetExcelCellWrapTextFlag();

                workbook = oeApplication.Workbooks.Add(true);
                workbook.Subject = "Order:" + Convert.ToInt16(order);
                // The second comma field tells a later append how to place threads: "0" looks for
                // the sheet by its MD5 property, "2" adds a new sheet for each thread.
                if (isSmartMode)
                {
                    workbook.Comments = "Smart,0";
                }
                else
                {
                    workbook.Comments = "CombineManual,2";
                }
                workbook.Keywords = Guid.NewGuid().ToString();
                destinationDirectory = Utils.GetExcelSaveFolder(false) + workbook.Keywords;

                CreateDirectory(destinationDirectory);

                XmlDocument attachmentDoc = null;
                if (isDownloadAttachment != false)
                {
                    attachmentDoc = CreateDoucment(destinationDirectory + "\\AttachmentsMap.xml", "Attachments");
                }
                                
                XmlDocument participantDoc = CreateDoucment(Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml", "Participants");
                CollectParticipants(olApplication, rdoSession, storeID, participantDoc);

                XmlDocument participantAndEmailMapDoc = CreateDoucment(destinationDirectory + "\\ParticipantAndEmailMap.xml", "ParticipantAndEmailMap");
               
                foreach (KeyValuePair<string, Utils.ThreadInfo> tInfo in threadInfo)
                {
                    if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                    {
                        e.Cancel = true;
                        return "";
                    }
                    // The total is the sum of all part counts, since progress advances once per
                    // part.
                    totalProcess += tInfo.Value.AEMCount;
                }
                
                foreach (KeyValuePair<string, Utils.ThreadInfo> tInfo in threadInfo)
                {
                    // The sheets the new workbook already has are used first; later threads get a
                    // sheet added after the last one.
                    if (sheetIndex <= workbook.Worksheets.Count)
                    {
                        worksheet = workbook.Worksheets[sheetIndex] as Worksheet;
                    }
                    else
                    {
                        worksheet = (Worksheet)workbook.Worksheets.Add(Type.Missing, workbook.Worksheets[workbook.Worksheets.Count], Type.Missing, Type.Missing);
                    }
                    InitSheet(worksheet, isDownloadAttachment);
                    FreezeFirstRowinWindow(oeApplication, worksheet);
                    sheetIndex++;
                    threadSubject = AdjustSubject(tInfo.Value.Subject);
                    if (processingSheetName == "")
                    {
                        if (threadInfo.Count == 1)
                        {
                            // With a single thread the file is the save folder plus the adjusted
                            // subject, cut to 254 characters before the extension is added.
                            string fileName = Utils.GetExcelSaveFolder(false) + threadSubject;

                            if (fileName.Length > 254)
                            {
                                fileName = fileName.Substring(0, 254);
                            }
                            processingSheetName = fileName + GetExcelExtension();
                           
                            //check if the workbook has been opened, and whether it was opened by this export
                            if (Utils.CheckTheFileIsOpened(processingSheetName))
                            {
                                // A file already open in this Excel instance gets a numbered name
                                // instead; a file open anywhere else ends the export with a
                                // warning and e.Cancel set.
                                if (IsOpenedWorkbookInThisTime(oeApplication, processingSheetName))
                                {
                                    processingSheetName = GetWorkbookInThisTime(oeApplication, fileName, GetExcelExtension());
                                }
                                else
                                {
                                    MessageBox.Show(Utils.GetMessage("message021").Replace("#", processingSheetName),
                                                Utils.GetMessage("warning"),
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning,
                                                MessageBoxDefaultButton.Button1);
                                    e.Cancel = true;
                                    return "";
                                }
                            }
                        }
                        else
                        {
                            // Several threads share one file, first named "Untitled"; SaveExcelXML
                            // is later told to show the save dialog in this case.
                            processingSheetName = Utils.GetExcelSaveFolder(false) + "Untitled" + GetExcelExtension();
                        }
                    }

                    if (threadSubject.Length > 31)
                    {
                        tempSheetName = threadSubject.Substring(0, 31);
                    }
                    else
                    {
                        tempSheetName = threadSubject;
                    }

                    // Sheet names are kept lower-cased and trimmed in sheetName, so duplicates are
                    // found without regard to case, as Excel compares sheet names. A taken name
                    // gets a number: "Budget" becomes "Budget 1", and a name too long for the
                    // suffix is cut first so the result stays within 31 characters.
                    tempSheetName = RemoveInvalidCharInSheetName(tempSheetName);
                    if (sheetName.Contains(tempSheetName.ToLower().Trim()))
                    {
                        for (int i = 1; i < Int32.MaxValue; ++i)
                        {
                            if (tempSheetName.Length > (31 - (" " + i.ToString()).Length))
                            {
                                tempSheetName = tempSheetName.Substring(0, 31 - (" " + i.ToString()).Length) + " " + i.ToString();
                            }
                            else
                            {
                                tempSheetName = tempSheetName + " " + i.ToString();
                            }
                            if (!sheetName.Contains(tempSheetName.ToLower().Trim()))
                            {
                                break;
                            }
                        }
                    }
                    sheetName.Add(tempSheetName.ToLower().Trim());
                    worksheet.Name = tempSheetName.Trim();

                    // The thread file's base name is stored as the sheet's MD5 custom property; a
                    // later append finds the sheet by it, and it is the sheet ID in the
                    // participant map.
                    sheetMD5 = Path.GetFileNameWithoutExtension(tInfo.Value.ThreadPath);
                    worksheet.CustomProperties.Add("MD5", sheetMD5);

                    int aemCount = tInfo.Value.AEMCount;
                    string threadPath = tInfo.Value.ThreadPath;
                    // Parts fill the rows after the last used row; the thread version of InsertAEM
                    // computes each part's row from its index.
                    int currentRowIndex = worksheet.UsedRange.Rows.Count;
                    // Each sheet sizes its own attachment columns, starting from one.
                    int attachmentCount = 1;
                    if (order == Enums.DisplayOrder.Descending)
                    {
                        for (int i = aemCount - 1; i >= 0; i--)
                        {
                            if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                            {
                                e.Cancel = true;
                                return "";
                            }
                            InsertAEM(rdoSession,
                            olApplication,
                            worksheet,
                            EMEengine,
                            entryIds,
                            participantDoc,
                            participantAndEmailMapDoc,
                            attachmentDoc,
                            destinationDirectory,
                            threadPath,
                            sheetMD5,
                            storeID,
                            isDownloadAttachment,
                            wrapText,
                            aemCount,
                            currentRowIndex,
                            ref attachmentCount,
                            i,
                            order);

                            currentProcess++;
                            progressPercentage = currentProcess / totalProcess * 90;
                            Utils.ReportProgress(exportBackgroundWorker,
                                                 Convert.ToInt16(progressPercentage),
                                                 String.Format(Utils.GetMessage("message006"), tempSheetName),
                                                 Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());
                        }
                    }
                    else
                    {
                        for (int i = 0; i < aemCount; i++)
                        {
                            if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                            {
                                e.Cancel = true;
                                return "";
                            }
                            InsertAEM(rdoSession,
                            olApplication,
                            worksheet,
                            EMEengine,
                            entryIds,
                            participantDoc,
                            participantAndEmailMapDoc,
                            attachmentDoc,
                            destinationDirectory,
                            threadPath,
                            sheetMD5,
                            storeID,
                            isDownloadAttachment,
                            wrapText,
                            aemCount,
                            currentRowIndex,
                            ref attachmentCount,
                            i,
                            order);

                            currentProcess++;
                            progressPercentage = currentProcess / totalProcess * 90;
                            Utils.ReportProgress(exportBackgroundWorker,
                                                 Convert.ToInt16(progressPercentage),
                                                 String.Format(Utils.GetMessage("message006"), tempSheetName),
                                                 Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());
                        }
                    }

                    // Attachment columns, borders and header style are set per sheet once its
                    // parts are written, since each sheet can need a different number of
                    // attachment columns.
                    if (isDownloadAttachment)
                    {
                        SetAttachmentsColumnsWidth(worksheet, 10, attachmentCount);
                        MerageAttachmentsHeader(worksheet, 10, attachmentCount);
                    }

                    SetSheetBorderStyle(worksheet);
                    if (isDownloadAttachment)
                    {
                        SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 10 + attachmentCount - 1]));
                    }
                    else
                    {
                        SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 9]));
                    }
                }
                               
                if (isDownloadAttachment)
                {
                    SaveDocument(attachmentDoc, destinationDirectory + "\\AttachmentsMap.xml");
                }
                SaveDocument(participantDoc, Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml");
                SaveDocument(participantAndEmailMapDoc, destinationDirectory + "\\ParticipantAndEmailMap.xml");

                // The save dialog appears only when there are several threads; with one thread the
                // subject-based name is used, and an existing file brings the overwrite prompt.
                string retDir = SaveExcelXML(exportBackgroundWorker, e, workbook, processingSheetName, true, (threadInfo.Count > 1));

                return retDir;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (securityManager != null)
                {
                    securityManager.DisableOOMWarnings = false;
                }
                // On cancel the GUID folder and everything saved into it are deleted, including
                // the attachment and participant-to-mail maps; the participant map in the save
                // folder is not touched.
                if ((e.Cancel == true) && (System.IO.Directory.Exists(destinationDirectory)))
                {
                    System.IO.Directory.Delete(destinationDirectory, true);
                }
            }
        }

        private static bool IsOpenedWorkbookInThisTime(Microsoft.Office.Interop.Excel.Application application, string fileName)
        {
            try
            {
                bool result = false;
                if ((application != null) && (fileName != null))
                {
                    for (int i = 1; i <= application.Workbooks.Count; i++)
                    {
                        // True when any workbook open in this Excel instance has the same full
                        // path, compared without regard to case.
                        if (String.Equals(application.Workbooks[i].FullName, fileName,StringComparison.OrdinalIgnoreCase))
                        {
                            result = true;
                            break;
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

        private static string GetWorkbookInThisTime(Microsoft.Office.Interop.Excel.Application application, string fileName,string extenstion)
        {
            try
            {
                // Tries "name.xls", then "name (1).xls", "name (2).xls" and so on, and returns the
                // first path not open in this Excel instance.
                string newFileName =  fileName + extenstion;
                int i = 1;
                if ((application != null) && (fileName != null))
                {
                    while (IsOpenedWorkbookInThisTime(application, newFileName))
                    {
                        newFileName = fileName + " (" + i.ToString() + ")" + extenstion;
                        i++;
                    }
                }

                return newFileName;
            }
            catch
            {
                throw;
            }
        }
        #region Insert to  Excel

        /// <summary>
        /// Writes one whole mail as a new row. The row is chosen from the date by GetRowIndex, a
        /// sheet row is inserted there so later rows shift down, and the Outlook plain-text body
        /// goes into the content column.
        /// </summary>
        private static void InsertEmail(Redemption.RDOMail rdoMail,
                                        MailItem mailItem,
                                        XmlDocument participantDoc,
                                        Worksheet sheet,
                                        bool wrapText,
                                        string savedEmailAndAttachmentsDirectory,
                                        string allAttachemntsName,
                                        bool isDownloadAttachment,
                                        string from,
                                        string to,
                                        string cc,
                                        string subject,
                                        string date,
                                        Enums.DisplayOrder order,
                                        ref ArrayList NewMailIndex)
        {
            try
            {
                int newRowIndex = 0;
                
                newRowIndex = GetRowIndex(ref NewMailIndex, date, sheet.UsedRange.Rows.Count, order);
                
                // GetRowIndex counts data rows from 1, so adding 1 skips the header; the first
                // mail gets position 1 and lands in row 2.
                newRowIndex++;                

                ((Microsoft.Office.Interop.Excel.Range)sheet.Rows[newRowIndex.ToString(),Missing.Value]).Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, Missing.Value);

                // The range starts at column A; AddRow addresses cells relative to its top-left
                // corner, which also reaches the columns past the sixth.
                Microsoft.Office.Interop.Excel.Range row = sheet.get_Range(sheet.Cells[newRowIndex, 1], sheet.Cells[newRowIndex, 6]);
                string newBody = "";
                if (mailItem.Body!=null)
                {
                    // Runs of two or more line breaks, with the spaces around them, become one
                    // "&#10;" marker; AddRow later turns the marker back into a newline.
                    newBody = Regex.Replace(mailItem.Body, @"(\s*((\n)|(\r)|(\r\n)){1,}\s*){2,}", @"&#10;");
                    // Removes a marker left at the very start or end of the body, so the cell does
                    // not begin or end with an empty line.
                    newBody=Regex.Replace(newBody, @"(^(&#10;)|(&#10;)$)", "");
                }
                AddRow(row, 
                       date, 
                       from,
                       GetParticipantAlias (participantDoc,from),
                       to,
                       cc,
                       subject, 
                       newBody, 
                       wrapText, 
                       savedEmailAndAttachmentsDirectory, 
                       GetSaveEmailName(rdoMail.EntryID),
                       allAttachemntsName,
                       isDownloadAttachment);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes one part of a split mail. A part's key is its hash followed by the lower-cased
        /// sender; a key already in NewMailMd5 means the part was written before, so only
        /// attachments are added to that row, and nothing happens when there are none.
        /// </summary>
        private static bool InsertAEM(Redemption.RDOMail rdoMail,
                                        XmlDocument participantDoc,
                                        Worksheet sheet,
                                        ArrayList NewMailMd5,
                                        Array contentArray,
                                        Utils.AEMInfo aemInfo,
                                        int m,
                                        bool wrapText,
                                        string savedEmailAndAttachmentsDirectory,
                                        string allAttachemntsName,
                                        bool isDownloadAttachment,
                                        Enums.DisplayOrder order,
                                        ref ArrayList NewMailIndex,
                                        ref int oldAttCount)
        {
            try
            {
                // The part's fields come from columns 0 to 6 of row m in the engine's array, in
                // the order key, sender, To, Cc, date, subject and content.
                aemInfo.md5 = contentArray.GetValue(m, 0).ToString();
                aemInfo.from = Utils.GetContactByFullName(contentArray.GetValue(m, 1).ToString());
                aemInfo.to = Utils.GetContactByFullName(contentArray.GetValue(m, 2).ToString());
                aemInfo.cc = Utils.GetContactByFullName(contentArray.GetValue(m, 3).ToString());
                aemInfo.date = Utils.FormatDate(contentArray.GetValue(m, 4).ToString());
                aemInfo.subject = contentArray.GetValue(m, 5).ToString();
                // Undoes the escapes the export applied to the subject before it was passed to the
                // engine.
                aemInfo.subject = aemInfo.subject.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&124;", "%").Replace("&123;", "#");
                aemInfo.mailName = GetSaveEmailName(rdoMail.EntryID);
                aemInfo.content = contentArray.GetValue(m, 6).ToString();

                Microsoft.Office.Interop.Excel.Range row = null;
                string rowMd5 = aemInfo.md5 + aemInfo.from.ToLower().Trim();
                int appendRowOffset = 2;
                if (NewMailMd5.Contains(rowMd5))
                {
                    if (allAttachemntsName.Length == 0)
                    {
                        return false;
                    }

                    // The key's list index is its sheet row, thanks to the two seed entries. The
                    // attachment cells already in that row decide where the new names start, so
                    // with 2 existing cells they begin in column L, and the count goes back
                    // through oldAttCount.
                    appendRowOffset = NewMailMd5.IndexOf(rowMd5);
                    int count = GetAttachmentCount(sheet, appendRowOffset);
                    oldAttCount = count;

                    row = sheet.get_Range(sheet.Cells[appendRowOffset, 1], sheet.Cells[appendRowOffset, 6]);
                    AddAttachments(row, (10 + count), savedEmailAndAttachmentsDirectory, allAttachemntsName, wrapText);

                    return true;
                }

                int newRowIndex = 0;
                // The position among data rows comes from the part's date; the header row is added
                // below.
                newRowIndex = GetRowIndex(ref NewMailIndex, aemInfo.date, sheet.UsedRange.Rows.Count, order);
                // Line breaks are kept as the "&#10;" marker; AddRow turns the marker back into a
                // newline when it writes the cell.
                aemInfo.content = Utils.StripHTML(aemInfo.content).Replace("\r\r","&#10;").Replace("\r", "&#10;");
                newRowIndex++;

                // The key is inserted at the same index as the new sheet row, which keeps the list
                // in step with the rows shifted down by the insert.
                NewMailMd5.Insert(newRowIndex, rowMd5);

                ((Microsoft.Office.Interop.Excel.Range)sheet.Rows[newRowIndex.ToString(), Missing.Value]).Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, Missing.Value);
                row = sheet.get_Range(sheet.Cells[newRowIndex, 1], sheet.Cells[newRowIndex, 6]);
                AddRow(row, 
                       aemInfo.date, 
                       aemInfo.from,
                       GetParticipantAlias(participantDoc, aemInfo.from),
                       aemInfo.to,
                       aemInfo.cc,
                       aemInfo.subject, 
                       aemInfo.content, 
                       wrapText, 
                       savedEmailAndAttachmentsDirectory, 
                       aemInfo.mailName,
                       allAttachemntsName, 
                       isDownloadAttachment);

                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// get the attachment count 
        /// </summary>
        /// <param name="sheet">the working sheet</param>
        /// <param name="rowIndex">row index</param>
        /// <returns>the attachment count</returns>
        private static int GetAttachmentCount(Worksheet sheet, int rowIndex)
        {
            // Counts the non-empty cells in the row from column J to the last used column; a
            // hyperlink cell holds its display text and is counted.
            try
            {
                int count = 0;
                if (sheet != null)
                {
                    int columnCount = sheet.UsedRange.Columns.Count;
                    for (int i = 10; i <= columnCount; ++i)
                    {
                        Microsoft.Office.Interop.Excel.Range range = sheet.Cells[rowIndex, i] as Microsoft.Office.Interop.Excel.Range;

                        if ((range != null) && (range.Value2 != null) && ((range.Value2).ToString().Length > 0))
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a whole thread at once from its thread file, one row per message, into the rows
        /// after currentRowIndex without inserting rows. AppendThreadToExcel2003 uses it when the
        /// workbook's Title holds export mode "5".
        /// </summary>
        private static void InsertEmail(Redemption.RDOSession rdoSession, 
                                        Microsoft.Office.Interop.Outlook.Application olApplication,
                                        Worksheet sheet, 
                                        CEMEApiClass EMEengine, 
                                        XmlDocument participantDoc,
                                        XmlDocument participantAndEmailMap, 
                                        XmlDocument doc,
                                        string savedEmailAndAttachmentsDirectory,
                                        string threadPath, 
                                        string sheetMD5,
                                        string storeID,
                                        bool isDownloadAttachment,
                                        bool wrapText, 
                                        int currentRowIndex,
                                        ref int attachmentCount,
                                        Enums.DisplayOrder order)
        {
            try
            {
                Redemption.RDOMail rdoMail = null;
                MailItem olMail = null;
                string mailName = "";
                Object replacedBodys = null;
                Array bodyContentArray = null;
                int aemCount = 0;
                string originalFrom = "";
                string originalTo = "";
                string originalCc = "";
                string originalDate = "";
                string originalSubject = "";
                string originalHtmlBody = "";
                string newBody = "";
                string entryID = "";

                // The engine returns the part count and fills replacedBodys with one row per
                // message: entry ID, subject, date, sender, To, Cc, and in column 6 the value read
                // as the attachment ID list.
                aemCount = EMEengine.EMEApi_GetSbmInfor(threadPath, ref replacedBodys);
                if (aemCount > 0)
                {
                    bodyContentArray = replacedBodys as Array;

                    if (bodyContentArray != null)
                    {
                        if (order == Enums.DisplayOrder.Descending)
                        {
                            for (int i = aemCount - 1; i >= 0; i--)
                            {
                                entryID = bodyContentArray.GetValue(i, 0).ToString();//EntryID
                                originalSubject = bodyContentArray.GetValue(i, 1).ToString();
                                originalDate = bodyContentArray.GetValue(i, 2).ToString();
                                originalFrom = bodyContentArray.GetValue(i, 3).ToString();
                                originalTo = bodyContentArray.GetValue(i, 4).ToString();
                                originalCc = bodyContentArray.GetValue(i, 5).ToString();
                                originalHtmlBody = bodyContentArray.GetValue(i, 6).ToString();
                                // A message that cannot be opened by entry ID is passed over, and
                                // its row stays empty.
                                rdoMail = GetRDOMail(rdoSession, entryID, storeID);
                                olMail = GetMail(olApplication, entryID);

                                if (rdoMail != null)
                                {
                                    mailName = GetSaveEmailName(rdoMail.EntryID);

                                    if (isDownloadAttachment != false)
                                    {
                                        SaveMail(olMail, rdoMail, savedEmailAndAttachmentsDirectory);
                                        SaveAttachments(rdoMail, savedEmailAndAttachmentsDirectory, doc);
                                    }

                                    CollectParticipants(rdoMail, participantDoc);
                                    CollectParticipantAndEmailRelation(participantAndEmailMap, rdoMail, sheetMD5, storeID);

                                    // The plain body is taken from the mail object, not from the
                                    // thread file. Runs of two or more line breaks, including the
                                    // spaces around them, collapse into a single "&#10;" marker.
                                    if (olMail.Body!=null)
                                    {
                                        newBody = Regex.Replace(olMail.Body, @"(\s*((\n)|(\r)|(\r\n)){1,}\s*){2,}", @"&#10;");
                                        newBody = Regex.Replace(newBody, @"(^(&#10;)|(&#10;)$)", "");
                                    }
                                    if (originalSubject==null)
                                    {
                                        originalSubject = "";
                                    }
                                    originalSubject = originalSubject.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&124;", "%").Replace("&123;", "#");
                                    Microsoft.Office.Interop.Excel.Range row = null;
                                    // Rows follow the same rule as the thread version of
                                    // InsertAEM: with 3 used rows and 4 messages, message 3 goes
                                    // to row 4 and message 0 to row 7.
                                    row = sheet.get_Range(sheet.Cells[currentRowIndex + aemCount - i, 1], sheet.Cells[currentRowIndex + aemCount - i, 6]);

                                    string allAttachemntsName = "";
                                    if (isDownloadAttachment)
                                    {
                                        allAttachemntsName = GetAllAttachmentNames(doc, originalHtmlBody);
                                        int count = GetAttachmentCount(allAttachemntsName);
                                        // The maximum goes back to the caller, which sizes the
                                        // attachment columns and header with it.
                                        if (attachmentCount < count)
                                        {
                                            attachmentCount = count;
                                        }
                                    }

                                    AddRow(row, 
                                        Utils.FormatDate(originalDate), 
                                        Utils.GetContactByFullName(originalFrom),
                                        GetParticipantAlias(participantDoc, originalFrom),
                                        Utils.GetContactByFullName(originalTo), 
                                        Utils.GetContactByFullName(originalCc), 
                                        originalSubject,
                                        newBody, 
                                        wrapText, 
                                        savedEmailAndAttachmentsDirectory,
                                        mailName, 
                                        allAttachemntsName,
                                        isDownloadAttachment);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < aemCount; i++)
                            {
                                entryID = bodyContentArray.GetValue(i, 0).ToString();//EntryID
                                originalSubject = bodyContentArray.GetValue(i, 1).ToString();
                                originalDate = bodyContentArray.GetValue(i, 2).ToString();
                                originalFrom = bodyContentArray.GetValue(i, 3).ToString();
                                originalTo = bodyContentArray.GetValue(i, 4).ToString();
                                originalCc = bodyContentArray.GetValue(i, 5).ToString();
                                originalHtmlBody = bodyContentArray.GetValue(i, 6).ToString();
                                rdoMail = GetRDOMail(rdoSession, entryID, storeID);
                                olMail = GetMail(olApplication, entryID);

                                if (rdoMail != null)
                                {
                                    mailName = GetSaveEmailName(rdoMail.EntryID);

                                    if (isDownloadAttachment != false)
                                    {
                                        SaveMail(olMail, rdoMail, savedEmailAndAttachmentsDirectory);
                                        SaveAttachments(rdoMail, savedEmailAndAttachmentsDirectory, doc);
                                    }

                                    CollectParticipants(rdoMail, participantDoc);
                                    CollectParticipantAndEmailRelation(participantAndEmailMap, rdoMail, sheetMD5, storeID);

                                    if (olMail.Body!=null)
                                    {
                                        newBody = Regex.Replace(olMail.Body, @"(\s*((\n)|(\r)|(\r\n)){1,}\s*){2,}", @"&#10;");
                                        newBody = Regex.Replace(newBody, @"(^(&#10;)|(&#10;)$)", "");
                                    }
                                    if (originalSubject==null)
                                    {
                                        originalSubject = "";
                                    }
                                    originalSubject = originalSubject.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&124;", "%").Replace("&123;", "#");
                                    Microsoft.Office.Interop.Excel.Range row = null;
                                    // In ascending order message i goes to row currentRowIndex + i
                                    // + 1, so with 3 used rows message 0 lands in row 4.
                                    row = sheet.get_Range(sheet.Cells[currentRowIndex + i + 1, 1], sheet.Cells[currentRowIndex + i + 1, 6]);

                                    string allAttachemntsName = "";
                                    if (isDownloadAttachment)
                                    {
                                        allAttachemntsName = GetAllAttachmentNames(doc, originalHtmlBody);
                                        int count = GetAttachmentCount(allAttachemntsName);
                                        if (attachmentCount < count)
                                        {
                                            attachmentCount = count;
                                        }
                                    }

                                    AddRow(row, 
                                        Utils.FormatDate(originalDate), 
                                        Utils.GetContactByFullName(originalFrom),
                                        GetParticipantAlias(participantDoc, originalFrom),
                                        Utils.GetContactByFullName(originalTo), 
                                        Utils.GetContactByFullName(originalCc),
                                        originalSubject, 
                                        newBody, 
                                        wrapText,
                                        savedEmailAndAttachmentsDirectory,
                                        mailName, 
                                        allAttachemntsName,
                                        isDownloadAttachment);
                                }
                            }                            
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes part i of a thread file to its row. The engine returns the part's entry ID,
        /// header fields, attachment ID list and converted body; the mail behind the entry ID is
        /// opened, saved and recorded only the first time this export meets it, through entryIds.
        /// </summary>
        private static void InsertAEM(Redemption.RDOSession rdoSession, 
                                        Microsoft.Office.Interop.Outlook.Application olApplication,
                                        Worksheet sheet, 
                                        CEMEApiClass EMEengine, 
                                        Dictionary<string, string> entryIds,
                                        XmlDocument participantDoc, 
                                        XmlDocument participantAndEmailMap, 
                                        XmlDocument doc,
                                        string savedEmailAndAttachmentsDirectory,
                                        string threadPath, 
                                        string sheetMD5,
                                        string storeID,
                                        bool isDownloadAttachment,
                                        bool wrapText, 
                                        int aemCount,
                                        int currentRowIndex,
                                        ref int attachmentCount,
                                        int i,
                                        Enums.DisplayOrder order)
        {
            try
            {
                string from = "";
                string date = "";
                string cc = "";
                string to = "";
                string subject = "";
                string htmlBody = "";
                string newHtmlBody = "";
                string entryID = "";
                EMEengine.EMEApi_Get_AEM_ByIndex(threadPath, i, out entryID, ref from, ref date, ref to, ref cc, out subject, ref htmlBody, out newHtmlBody);
                Redemption.RDOMail rdoMail = null;
                MailItem olMail = null;
                string mailName = "";

                // A mail met before reuses its saved file name, so its MHT and attachments are not
                // saved again and its participants are not recorded twice.
                if (!entryIds.ContainsKey(entryID))
                {
                    rdoMail = GetRDOMail(rdoSession, entryID, storeID);
                    olMail = GetMail(olApplication, entryID);

                    if (rdoMail != null)
                    {
                        mailName = GetSaveEmailName(rdoMail.EntryID);
                        // Added only when the mail opened. An entry ID that failed is tried again
                        // at its next occurrence and leaves mailName empty, so AddRow writes the
                        // subject without a link.
                        entryIds.Add(entryID, mailName);

                        if (isDownloadAttachment != false)
                        {
                            SaveMail(olMail, rdoMail, savedEmailAndAttachmentsDirectory);
                            SaveAttachments(rdoMail, savedEmailAndAttachmentsDirectory, doc);
                        }

                        CollectParticipants(rdoMail, participantDoc);
                        CollectParticipantAndEmailRelation(participantAndEmailMap, rdoMail, sheetMD5, storeID);
                    }
                }
                else
                {
                    mailName = entryIds[entryID];
                }

                // The HTML body is reduced to text, and carriage returns become "&#10;" markers
                // that AddRow turns into newlines.
                newHtmlBody = Utils.StripHTML(newHtmlBody).Replace("\r\r", "&#10;").Replace("\r", "&#10;");
                if (subject==null)
                {
                    subject = "";
                }
                subject = subject.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&124;", "%").Replace("&123;", "#");
                Microsoft.Office.Interop.Excel.Range row = null;
                // Descending fills rows from the bottom: part i lands in row currentRowIndex +
                // aemCount - i, so the last part comes first. Ascending puts part i in row
                // currentRowIndex + i + 1.
                if (order == Enums.DisplayOrder.Descending)
                {
                    row = sheet.get_Range(sheet.Cells[currentRowIndex + aemCount - i, 1], sheet.Cells[currentRowIndex + aemCount - i, 6]);
                }
                else
                {
                    row = sheet.get_Range(sheet.Cells[currentRowIndex + i + 1, 1], sheet.Cells[currentRowIndex + i + 1, 6]);
                }

                string allAttachemntsName = "";
                if (isDownloadAttachment)
                {
                    // Names come from the attachment map built by SaveAttachments, so attachments
                    // that were not saved do not appear; attachmentCount keeps the largest count
                    // for the caller.
                    allAttachemntsName = GetAllAttachmentNames(doc, htmlBody);
                    int count = GetAttachmentCount(allAttachemntsName);
                    if (attachmentCount < count)
                    {
                        attachmentCount = count;
                    }
                }

                AddRow(row,  
                    Utils.FormatDate(date), 
                    Utils.GetContactByFullName(from), 
                    GetParticipantAlias(participantDoc, from),
                    Utils.GetContactByFullName(to), 
                    Utils.GetContactByFullName(cc), 
                    subject,
                    newHtmlBody, 
                    wrapText, 
                    savedEmailAndAttachmentsDirectory,
                    mailName, 
                    allAttachemntsName,
                    isDownloadAttachment);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string without writing any workbook.
        /// </summary>
        private static string SaveThreadToExcel2007(BackgroundWorker exportBackgroundWorker, DoWorkEventArgs e, Microsoft.Office.Interop.Excel.Application oeApplication, Dictionary<string, Utils.ThreadInfo> threadInfo, bool isSmartMode)
        {
            return "";
        }
        #endregion

        #endregion
        /// <summary>
        /// Reads the order stored by the exports as "Order:n" in the workbook Subject: "Order:1"
        /// splits into two fields and gives the DisplayOrder whose value is 1. Empty text, a field
        /// count other than two, or a number that does not convert keeps Descending.
        /// </summary>
        private static Enums.DisplayOrder GetDisplayOrder(string text)
        {
            try
            {
                Enums.DisplayOrder order = Enums.DisplayOrder.Descending;
                if ((text != null) && (text.Length > 0))
                {
                    string[] comment = text.Split(':');
                    if (comment.Length == 2)
                    {
                        try
                        {
                            order = (Enums.DisplayOrder)Convert.ToInt16(comment[1]);
                        }
                        catch (Exception ex)
                        {
                            mlogger.Error(ex.Message, ex);
                        }
                    }
                }
                return order;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds threads to an existing workbook, following the tags its first export stored. The
        /// second comma field of Comments picks the sheet: a new one for "2" or a single field, the
        /// sheet with the thread's MD5 property (or a new one) for "0", and the first sheet for
        /// "1". Mode "5" from the Title writes each thread whole through InsertEmail; other modes
        /// write it part by part. The workbook is saved in place.
        /// </summary>
        private static string AppendThreadToExcel2003(BackgroundWorker exportBackgroundWorker,
                DoWorkEventArgs e, 
                Microsoft.Office.Interop.Excel.Application oeApplication, 
                Dictionary<string, Utils.ThreadInfo> threadInfo, 
                Utils.AppendDialogResult appendDialogResult)
        {
            if (threadInfo.Count == 0)
            {
                return ""; 
            }

            OutlookSecurityManager securityManager = new OutlookSecurityManager();
            try
            {
                string[] comments = null;
                // Comments and Title are read through Utils from the file named in the dialog
                // result before Excel opens it.
                string comment = Utils.GetExcelMemo(appendDialogResult.File);
                if (comment != null)
                {
                    comments = comment.Split(',');
                }

                string title = Utils.GetExcelTitle(appendDialogResult.File);
                string exportMode = "";
                if ((title != null) && (title.Length > 0))
                {
                    // The mode is the text after the first colon, so "OneEmailPerRow:5" gives "5".
                    exportMode = title.Split(':')[1];
                }
                
                Worksheet worksheet = null;

                CEMEApiClass EMEengine = new CEMEApiClass();
                Microsoft.Office.Interop.Outlook.Application olApplication = new Microsoft.Office.Interop.Outlook.Application();
                securityManager.ConnectTo(olApplication);
                securityManager.DisableOOMWarnings = true;

                bool isDownloadAttachment = Utils.IsDownloadAttachment();

                Redemption.RDOSession rdoSession = new Redemption.RDOSession();
                rdoSession.Logon();

                int sheetIndex = 0;
                float progressPercentage = 0;
                float currentProcess = 0;
                float totalProcess = 0;
                string threadSubject = "";
                string tempSheetName = "";
                int attachmentCount = 0;
                string storeID = ((Utils.ExportInfo)e.Argument).StoreId;
                ArrayList sheetName = new ArrayList();
                Dictionary<string, string> entryIds = new Dictionary<string, string>();
                bool wrapText = Utils.GetExcelCellWrapTextFlag();
                
                // Opened by path in the given Excel instance, with every optional argument passed
                // as Missing.Value.
                Workbook  workbook = oeApplication.Workbooks.Open(appendDialogResult.File, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                if (workbook == null)
                {
                    MessageBox.Show(Utils.GetMessage("message010"),
                              Utils.GetMessage("warning"),
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Warning,
                              MessageBoxDefaultButton.Button1);
                    return "";
                }

                // The Comments read earlier are written back unchanged into the opened workbook.
                workbook.Comments = comment;
                Enums.DisplayOrder order = GetDisplayOrder(workbook.Subject);
                                
                // The folder comes from the workbook's Keywords GUID, so the appended mails,
                // attachments and maps go into the same folder as the first export.
                string parentPath = Utils.GetExcelSaveFolder(false) + workbook.Keywords;
                CreateDirectory(parentPath);

                XmlDocument attachmentDoc = null;
                if (isDownloadAttachment)
                {
                    attachmentDoc = CreateDoucment(parentPath + "\\AttachmentsMap.xml", "Attachments");
                }

                XmlDocument participantDoc = CreateDoucment(Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml", "Participants");
                CollectParticipants(olApplication, rdoSession, storeID, participantDoc);

                XmlDocument participantAndEmailMapDoc = CreateDoucment(parentPath + "\\ParticipantAndEmailMap.xml", "ParticipantAndEmailMap");

                foreach (KeyValuePair<string, Utils.ThreadInfo> tInfo in threadInfo)
                {
                    if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                    {
                        e.Cancel = true;
                        return "";
                    }
                    // In mode "5" progress advances once per thread, otherwise once per part.
                    if (exportMode == "5")
                    {
                        totalProcess += 1;
                    }
                    else
                    {
                        totalProcess += tInfo.Value.AEMCount;
                    }
                }
               
                // Existing sheet names are collected lower-cased, so sheets added below get names
                // that do not clash with them.
                for (int i = 1; i <= workbook.Worksheets.Count; i++)
                {
                    sheetName.Add(((Worksheet)workbook.Worksheets[i]).Name.ToLower().Trim());
                }

                foreach (KeyValuePair<string, Utils.ThreadInfo> tInfo in threadInfo)
                {
                    sheetIndex++;
                    
                    string sheetMD5 = "";
                    int attachCount = 1;
                    if ((comments.Length == 1) || ((comments.Length > 1) && (comments[1] == "2")))
                    {
                        worksheet = (Worksheet)workbook.Worksheets.Add(Type.Missing, workbook.Worksheets[workbook.Worksheets.Count], Type.Missing, Type.Missing);
                        InitSheet(worksheet, isDownloadAttachment);

                        threadSubject = AdjustSubject(tInfo.Value.Subject);
                        tempSheetName = GetShortName(ref sheetName, threadSubject);
                        worksheet.Name = tempSheetName;
                    }
                    else if (comments[1] == "0")
                    {
                        sheetMD5 = Path.GetFileNameWithoutExtension(tInfo.Value.ThreadPath);
                        worksheet = GetSheetByMD5(workbook, sheetMD5);

                        if (worksheet == null)
                        {
                            worksheet = (Worksheet)workbook.Worksheets.Add(Type.Missing, workbook.Worksheets[workbook.Worksheets.Count], Type.Missing, Type.Missing);
                            InitSheet(worksheet, isDownloadAttachment);

                            threadSubject = AdjustSubject(tInfo.Value.Subject);
                            tempSheetName = GetShortName(ref sheetName, threadSubject);
                            worksheet.Name = tempSheetName;
                            // The new sheet gets the MD5 property, so a later append finds it
                            // again.
                            worksheet.CustomProperties.Add("MD5", sheetMD5);
                        }
                        else
                        {
                            // A sheet with fewer than nine used columns has the older layout: two
                            // columns are inserted and the header is rewritten before rows are
                            // added.
                            if (IsOldEEMExcel(worksheet))
                            {
                                InsertNewColumns(worksheet);
                                InitSheet(worksheet, isDownloadAttachment);
                            }
                            else if (isDownloadAttachment)
                            {
                                AddAttachmentsColumn(worksheet);

                            }
                            // The existing attachment columns give the start count, so the final
                            // widths and header cover old and new attachments.
                            attachCount = GetOldAttachmentCount(worksheet);
                        }
                               
                    }
                    else if (comments[1] == "1")
                    {
                        worksheet = workbook.Worksheets[1] as Worksheet;
                        if (IsOldEEMExcel(worksheet))
                        {
                            InsertNewColumns(worksheet);
                            InitSheet(worksheet, isDownloadAttachment);
                        }
                        else if (isDownloadAttachment)
                        {
                            AddAttachmentsColumn(worksheet);
                            
                        }
                        attachCount = GetOldAttachmentCount(worksheet);
                    }

                    int aemCount = tInfo.Value.AEMCount;
                    string threadPath = tInfo.Value.ThreadPath;
                    // New rows go after the last used row of the chosen sheet.
                    int currentRowIndex = worksheet.UsedRange.Rows.Count;

                    if (exportMode == "5")
                    {
                        if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                        {
                            e.Cancel = true;
                            return "";
                        }
                        InsertEmail(rdoSession,
                            olApplication,
                            worksheet,
                            EMEengine,
                            participantDoc,
                            participantAndEmailMapDoc,
                            attachmentDoc,
                            parentPath,
                            threadPath,
                            sheetMD5,
                            storeID,
                            isDownloadAttachment,
                            wrapText,
                            currentRowIndex,
                            ref attachCount,
                            order);

                        currentProcess++;
                        progressPercentage = currentProcess / totalProcess * 90;
                        Utils.ReportProgress(exportBackgroundWorker,
                                             Convert.ToInt16(progressPercentage),
                                             String.Format(Utils.GetMessage("message006"), tempSheetName),
                                             Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());
                    }
                    else  if (order == Enums.DisplayOrder.Descending)
                    {
                        for (int i = aemCount - 1; i >= 0; i--)
                        {
                            if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                            {
                                e.Cancel = true;
                                return "";
                            }
                            InsertAEM(rdoSession,
                            olApplication,
                            worksheet,
                            EMEengine,
                            entryIds,
                            participantDoc,
                            participantAndEmailMapDoc,
                            attachmentDoc,
                            parentPath,
                            threadPath,
                            sheetMD5,
                            storeID,
                            isDownloadAttachment,
                            wrapText,
                            aemCount,
                            currentRowIndex,
                            ref attachCount,
                            i,
                            order);

                            currentProcess++;
                            progressPercentage = currentProcess / totalProcess * 90;
                            Utils.ReportProgress(exportBackgroundWorker,
                                                 Convert.ToInt16(progressPercentage),
                                                 String.Format(Utils.GetMessage("message006"), tempSheetName),
                                                 Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());
                        }
                    }
                    else
                    {
                        for (int i = 0; i < aemCount; i++)
                        {
                            if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                            {
                                e.Cancel = true;
                                return "";
                            }
                            InsertAEM(rdoSession,
                                olApplication,
                                worksheet,
                                EMEengine,
                                entryIds,
                                participantDoc,
                                participantAndEmailMapDoc,
                                attachmentDoc,
                                parentPath,
                                threadPath,
                                sheetMD5,
                                storeID,
                                isDownloadAttachment,
                                wrapText,
                                aemCount,
                                currentRowIndex,
                                ref attachCount,
                                i,
                                order);

                            currentProcess++;
                            progressPercentage = currentProcess / totalProcess * 90;
                            Utils.ReportProgress(exportBackgroundWorker,
                                                 Convert.ToInt16(progressPercentage),
                                                 String.Format(Utils.GetMessage("message006"), tempSheetName),
                                                 Utils.GetMessage("message003") + currentProcess.ToString() + "/" + totalProcess.ToString());
                        }
                    }

                    if (isDownloadAttachment)
                    {
                        SetAttachmentsColumnsWidth(worksheet, 10, attachCount);
                        MerageAttachmentsHeader(worksheet, 10, attachCount);
                    }

                    SetSheetBorderStyle(worksheet);
                    // The header range runs from A to column 10 + attachCount - 1; a count of 1
                    // gives A to J.
                    SetHeaderRangeStyle(worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, 10 + attachCount - 1]));
                }

                if (isDownloadAttachment)
                {
                    SaveDocument(attachmentDoc, parentPath + "\\AttachmentsMap.xml");
                }
                SaveDocument(participantDoc, Utils.GetExcelSaveFolder(false) + "\\ParticipantMap.xml");
                SaveDocument(participantAndEmailMapDoc, parentPath + "\\ParticipantAndEmailMap.xml");
                
                // promptOverwrite false makes SaveExcelXML save the workbook in place with Save
                // instead of SaveAs.
                string retDir = SaveExcelXML(exportBackgroundWorker, e, workbook, appendDialogResult.File, false, false);

                return retDir;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (securityManager != null)
                {
                    securityManager.DisableOOMWarnings = false;
                }
            }
        }

        /// <summary>
        /// Returns an empty string without writing any workbook.
        /// </summary>
        private static string AppendThreadToExcel2007(BackgroundWorker exportBackgroundWorker, 
            DoWorkEventArgs e, 
            Microsoft.Office.Interop.Excel.Application oeApplication, 
            Dictionary<string, Utils.ThreadInfo> threadInfo, 
            Utils.AppendDialogResult appendDialogResult)
        {
            return "";
        }
        /// <summary>
        /// remove invalid charachter in sheet name
        /// </summary>
        /// <param name="name">name</param>
        /// <returns></returns>
        private static string RemoveInvalidCharInSheetName(string name)
        {
            try
            {
                if (name!=null)
                {
                    // Removes "<", ">", "." and "!", so "v1.2!" becomes "v12"; null comes back
                    // unchanged.
                    name = Regex.Replace(name, "[<>.!]", "");
                }
                return name;
            }
            catch
            {
                throw;
            }
        }

        private static string GetExcelExtension()
        {
            try
            {
                string result = ".xls";
                // The per-user registry value ExcelType decides the extension, with XLS passed as
                // the default: XLS gives ".xls" and any other value ".csv".
                int excelType = (int)Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelType", Enums.ExcelType.XLS);
                if (excelType == (int)Enums.ExcelType.XLS)
                {
                    result = ".xls";
                }
                else
                {
                    result = ".csv";
                }
                return result;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// get Excel file name
        /// </summary>
        /// <param name="threadSubject"> thread subject</param>
        /// <returns>excel file name</returns>
        private static string GetExcelFileName(string threadSubject)
        {
            try
            {
                string result = Utils.GetExcelSaveFolder(false) + threadSubject;

                // The folder plus subject is cut to 214 characters before the extension; a
                // 20-character folder and a 250-character subject give 214 characters, and ".xls"
                // makes 218.
                if (result.Length > 214)
                {
                    result = result.Substring(0, 214);
                }

                return result + GetExcelExtension();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// get Property MD5 value
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private static string GetMd5InSheet(Worksheet sheet)
        {
            string result = "";
            if (sheet != null)
            {
                // Property names match without regard to case; a sheet without the property gives
                // an empty string.
                for (int i = 1; i <= sheet.CustomProperties.Count; i++)
                {
                    if (String.Equals(sheet.CustomProperties[i].Name, "MD5", StringComparison.OrdinalIgnoreCase))
                    {
                        result = (string)sheet.CustomProperties[i].Value;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first sheet whose MD5 property equals md5 exactly, or null; sheets without
        /// the property give an empty string and match only an empty md5.
        /// </summary>
        private static Worksheet GetSheetByMD5(Workbook workbook, string md5)
        {
            for (int i = 1; i <= workbook.Worksheets.Count; i++)
            {
                Worksheet sheet = workbook.Worksheets[i] as Worksheet;
                string temp = GetMd5InSheet(sheet);
                if ((temp != null) && String.Equals(md5, temp))
                {
                    return sheet;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match on the sheet name; null when no sheet matches.
        /// </summary>
        private static Worksheet GetSheetByName(Workbook workbook, string name)
        {
            for (int i = 1; i <= workbook.Worksheets.Count; i++)
            {
                if (((Worksheet)workbook.Worksheets[i]).Name.Equals(name))
                {
                    return (Worksheet)workbook.Worksheets[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Header style: bold, size 10, black text, centred, on a solid fill of a fixed colour. The
        /// font is first set to Arial and then replaced by the application setting for zh-CN or for
        /// any other culture.
        /// </summary>
        private static void SetHeaderRangeStyle(Microsoft.Office.Interop.Excel.Range range)
        {
            range.Font.Bold = true;
            range.Font.Name = "Arial";
            if (Utils.GetCurrentCultureLanguage() == "zh-CN")
            {
                range.Font.Name = Utils.GetApplicationSetting("excelStyleFontName_zhCN");
            }
            else
            {
                range.Font.Name = Utils.GetApplicationSetting("excelStyleFontName_en");
            }
            range.Font.Size = 10;
            range.Font.Color = 0;
            range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            range.Interior.Pattern = XlPattern.xlPatternSolid;
            range.Interior.Color = 12632256;            
        }

        /// <summary>
        /// Data cell style: not bold, black, size 10, top-aligned and not underlined, with the
        /// culture's font. Because it clears underlining, AddRow applies it to a link cell before
        /// underlining it.
        /// </summary>
        private static void SetColumnRangeStyle(Microsoft.Office.Interop.Excel.Range range)
        {
            range.Font.Bold = false;
            range.Font.Color = 0;
            if (Utils.GetCurrentCultureLanguage() == "zh-CN")
            {
                range.Font.Name = Utils.GetApplicationSetting("excelStyleFontName_zhCN");
            }
            else
            {
                range.Font.Name = Utils.GetApplicationSetting("excelStyleFontName_en");
            }
            range.Font.Size = 10;
            range.VerticalAlignment = XlVAlign.xlVAlignTop;
            range.Font.Underline = false;
        }

        /// <summary>
        /// Selecting B2 before freezing keeps row 1 and column A fixed; column A is hidden by
        /// InitSheet. The sheet is activated first: only the active sheet's cells can be selected,
        /// and the window freezes the active sheet.
        /// </summary>
        private static void FreezeFirstRowinWindow(Microsoft.Office.Interop.Excel.Application oeApplication, Worksheet sheet)
        {
            sheet.Activate();
            sheet.get_Range("B2", Type.Missing).Select();
            oeApplication.ActiveWindow.FreezePanes=true;
        }

        /// <summary>
        /// set the range width
        /// </summary>
        /// <param name="sheet">worksheet</param>
        /// <param name="attachmentCount">attchment count</param>
        private static void SetAttachmentsColumnsWidth(Worksheet sheet, int startColumn, int attachmentCount)
        {
            try
            {
                // Sets a width of 24.32 on attachmentCount columns from startColumn; a count of 0
                // leaves every width as it is.
                for (int i = 0; i < attachmentCount; ++i)
                {
                    ((Microsoft.Office.Interop.Excel.Range)sheet.Columns[startColumn + i, Type.Missing]).ColumnWidth = 24.32;
                }
            }
            catch
            {
                throw;
            }
        }

        private static bool IsOldEEMExcel(Worksheet sheet)
        {
            try
            {
                bool result = false;
                // Fewer than nine used columns marks a sheet written in the older layout, which
                // lacks two of the present columns.
                if ((sheet.UsedRange != null) && (sheet.UsedRange.Columns.Count < 9))
                {
                    result = true;
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts a blank column at C and then one at A. Doing C first means "C" still names the
        /// column that was there before, and the A insert then shifts the whole layout right by
        /// one, so two columns are added in total.
        /// </summary>
        private static void InsertNewColumns(Worksheet sheet)
        {
            try
            {
                ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["C", Type.Missing]).Insert(XlInsertShiftDirection.xlShiftToRight, Type.Missing);
                ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["A", Type.Missing]).Insert(XlInsertShiftDirection.xlShiftToRight, Type.Missing);
            }
            catch
            {
                throw;
            }
        }

        private static void InitSheet(Worksheet sheet, bool isDownloadAttachment)
        {
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["A", Type.Missing]).ColumnWidth = 14.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["B", Type.Missing]).ColumnWidth = 18.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["C", Type.Missing]).ColumnWidth = 24.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["D", Type.Missing]).ColumnWidth = 13.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["E", Type.Missing]).ColumnWidth = 24.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["F", Type.Missing]).ColumnWidth = 24.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["G", Type.Missing]).ColumnWidth = 24.32;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["H", Type.Missing]).ColumnWidth = 82.75;
             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["I", Type.Missing]).ColumnWidth = 30;

             ((Microsoft.Office.Interop.Excel.Range)sheet.Columns["A", Type.Missing]).Hidden=true ;

             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["A", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["B", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["C", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["D", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["E", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["F", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["G", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["H", Type.Missing]);
             SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)sheet.Columns["I", Type.Missing]);

                 sheet.Cells[1,2].Value2 = Utils.GetMessage("excelColumnDate");
                 sheet.Cells[1, 3].Value2 = Utils.GetMessage("excelColumnFrom");
                 sheet.Cells[1, 4].Value2 = Utils.GetMessage("excelColumnAlias");
                 sheet.Cells[1, 5].Value2 = Utils.GetMessage("excelColumnTo");
                 sheet.Cells[1, 6].Value2 = Utils.GetMessage("excelColumnCC");
                 sheet.Cells[1, 7].Value2 = Utils.GetMessage("excelColumnSubject");
                 sheet.Cells[1, 8].Value2 = Utils.GetMessage("excelColumnContent");
                 sheet.Cells[1, 9].Value2 = Utils.GetMessage("excelColumnCustomizeEmailContent");

             if (isDownloadAttachment)
             {
                 sheet.Cells[1, 10].Value2 = Utils.GetMessage("excelColumnAttachment");
             }
        }

        /// <summary>
        /// Writes only the header text in J1; the attachment cells themselves are added by
        /// AddAttachments.
        /// </summary>
        private static void AddAttachmentsColumn(Worksheet sheet)
        {
            try
            {
                sheet.Cells[1, 10].Value2 = Utils.GetMessage("excelColumnAttachment");
            }
            catch
            {
                throw;
            }
        }

        private static void SetSheetBorderStyle(Worksheet sheet)
        {
            // Applies to the used range only, so cells written after this call have no border.
            Microsoft.Office.Interop.Excel.Range range = sheet.UsedRange;
            range.Borders.Color = 0;
            range.Borders.LineStyle = XlLineStyle.xlContinuous;
        }
        /// <summary>
        /// ajust subject
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        private static string AdjustSubject(string subject)
        {
            // Removes characters not wanted in file and sheet names: angle brackets, slash, ASCII
            // and full-width colons and question marks, apostrophe, asterisk, plus, percent, pipe,
            // square brackets, double quotes and backslash. "Re: Q1/Q2 plan?" becomes "Re Q1Q2
            // plan".
            return Regex.Replace(subject, "[<|>|/|:|'|*|?|+|-|%|？|：]", "").Replace("[", "").Replace("]", "").Replace("\"", "").Replace("\\", "");
        }

        /// <summary>
        /// Saves the workbook and returns its path, or closes it unsaved and returns an empty
        /// string when the user cancels. It reports 90 percent before saving and 95 and 98 percent
        /// after.
        /// </summary>
        private static string SaveExcelXML(BackgroundWorker exportBackgroundWorker, DoWorkEventArgs e, Microsoft.Office.Interop.Excel.Workbook workbook, string excelSaveFileName, bool promptOverwrite, bool verifySaveFileName)
        {
            Utils.ReportProgress(exportBackgroundWorker,
                                 90,
                                 Utils.GetMessage("message007"),
                                 "");
            Enums.ExcelType excelType = (Enums.ExcelType)Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelType", Enums.ExcelType.XLS);
            if (verifySaveFileName)
            {
                // With verifySaveFileName the user picks the name in a save dialog run through
                // Utils.invokeMethod; an empty result cancels. A chosen file is deleted first, so
                // SaveAs writes a new one.
                excelSaveFileName = Utils.invokeMethod.Invoke(Utils.ShowSaveFileDialog, new object[] { excelSaveFileName, excelType }).ToString();
                if (excelSaveFileName=="")
                {
                    e.Cancel = true;
                    workbook.Close(false, excelSaveFileName, Type.Missing);
                    return "";
                }
                System.IO.File.Delete(excelSaveFileName);
            }

            if (File.Exists(excelSaveFileName))
            {
                // An existing file with promptOverwrite asks the user: Yes deletes the file, No
                // opens the save dialog for another name, which is then deleted in turn.
                if ((promptOverwrite) && (!verifySaveFileName))
                {
                    Utils.MyMessageDialogResult dialogResult = (Utils.MyMessageDialogResult)Utils.invokeMethod.Invoke(Utils.ShowMyMessage, new object[0]);
                    
                    if (dialogResult.DialogResult==DialogResult.Yes)
                    {
                        File.Delete(excelSaveFileName);
                    }
                    if (dialogResult.DialogResult == DialogResult.No)
                    {
                        excelSaveFileName = Utils.invokeMethod.Invoke(Utils.ShowSaveFileDialog, new object[] { excelSaveFileName, excelType }).ToString();
                        if (excelSaveFileName == "")
                        {
                            e.Cancel = true;
                            workbook.Close(false, excelSaveFileName, Type.Missing);
                            return "";
                        }
                        File.Delete(excelSaveFileName);
                    }
                }
            }

            // The first sheet is activated, so the saved workbook opens on it.
            if (workbook != null)
            {
                ((Worksheet)workbook.Worksheets[1]).Activate();
            }

            bool isFinished = false;
            while (!isFinished)
            {
                try
                {
                    // New workbooks are saved through SaveAs in the xlWorkbookNormal format with
                    // exclusive access; appended workbooks are saved in place under their own
                    // name.
                    if (promptOverwrite)
                    {
                        workbook.SaveAs(excelSaveFileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        workbook.Save();
                    }
                    isFinished = true;
                }
                catch (Exception ex)
                {
                    mlogger.Error(ex.Message, ex);
                    isFinished = false;
                }
                // A failed save is logged and the user may retry or cancel. Retry runs the loop
                // again until a save works; Cancel closes the workbook unsaved and sets e.Cancel.
                if (isFinished == false)
                {
                    if (MessageBox.Show(Utils.GetMessage("message011"),
                                        Utils.GetMessage("prompt"),
                                        MessageBoxButtons.RetryCancel,
                                        MessageBoxIcon.None)
                                        == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        workbook.Close(false, excelSaveFileName, Type.Missing);
                        return "";
                    }
                }
            }
            
            Utils.ReportProgress(exportBackgroundWorker,
                                 95,
                                 Utils.GetMessage("message007"),
                                 "");
            Utils.ReportProgress(exportBackgroundWorker,
                                 98,
                                 Utils.GetMessage("message007"),
                                 "");

            return excelSaveFileName;
        }

        /// <summary>
        /// Picks a unique sheet name from subject, at most 31 characters, and records it
        /// lower-cased in sheetName. A taken "Budget" becomes "Budget 1"; a taken 31-character name
        /// is cut to 29 characters before " 1" is added.
        /// </summary>
        private static  string GetShortName(ref ArrayList sheetName,string subject)
        {
            string newSubject = "";
            if (subject.Length > 31)
            {
                newSubject = subject.Substring(0, 31);
            }
            else
            {
                newSubject = subject;
            }

            if (sheetName.Contains(newSubject.ToLower().Trim()))
            {
                for (int i = 1; i < Int32.MaxValue; ++i)
                {
                    string temp = " " + i.ToString();
                    if (newSubject.Length > (31 - temp.Length))
                    {
                        newSubject = newSubject.Substring(0, 31 - temp.Length) + " " + i.ToString();
                    }
                    else
                    {
                        newSubject = newSubject + " " + i.ToString();
                    }
                    if (!sheetName.Contains(newSubject.ToLower().Trim()))
                    {
                        break;
                    }
                }
            }
            sheetName.Add(newSubject.ToLower().Trim());
            return newSubject.Trim();
        }
        /// <summary>
        /// start replace export format
        /// </summary>
        /// <param name="excelSaveFileName">excel save file name</param>
        /// <returns>true is successs; false is failed</returns>
        private static bool StartReplaceExcelFormat(string excelSaveFileName)
        {
            // Rewrites the file with each "&#10;" escaped as "&amp;#10;", reading it as UTF-8. The
            // whole file is read and the reader closed before it is reopened for writing; an
            // IOException gives false and other errors reach the caller.
            try
            {
                StreamReader streamReader = new StreamReader(excelSaveFileName, System.Text.Encoding.UTF8);
                string content = streamReader.ReadToEnd();
                content = content.Replace("&#10;", "&amp;#10;");
                streamReader.Close();

                StreamWriter streamWrite = new StreamWriter(excelSaveFileName);
                streamWrite.Write(content);
                streamWrite.Close();

                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills one row through a range whose top-left is column A of that row: B date, C sender,
        /// D alias, E To, F Cc, G subject, H content, and attachments from J. Null text values
        /// become empty strings before use.
        /// </summary>
        private static void AddRow(Microsoft.Office.Interop.Excel.Range range,string date, string from,string alias,string to, string cc, string subject, string content,bool wrapText,string parentFolderName, string linkEmailName, string allAttachmentsName,bool isDownloadAttachment)
        {
           if (date == null) { date = ""; }
            // A value that Utils.IsDateTime accepts is stored as an OLE Automation date number, so
            // the cell's date format applies; any other text is stored as it is.
            if (Utils.IsDateTime(date))
            {
                ((Microsoft.Office.Interop.Excel.Range)range[1, 2]).Value2 = Convert.ToDateTime(date).ToOADate();
            }
            else
            {
                ((Microsoft.Office.Interop.Excel.Range)range[1, 2]).Value2 = date;
            }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 2]).NumberFormat = "m-d-yyyy h:mm";
            ((Microsoft.Office.Interop.Excel.Range)range[1, 2]).NumberFormatLocal = "m-d-yyyy h:mm";
            ((Microsoft.Office.Interop.Excel.Range)range[1, 2]).HorizontalAlignment = XlHAlign.xlHAlignLeft;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 2]).VerticalAlignment = XlVAlign.xlVAlignTop;

            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 2]);

            if (from == null) { from = ""; }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 3]).WrapText = wrapText;
            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 3]);
            // A sender with exactly one "@" and no comma or semicolon is written as a mailto link
            // that shows the address; any other value is plain text.
            if (!IsAddHyperLink(from))
            {
                ((Microsoft.Office.Interop.Excel.Range)range[1, 3]).Value2 = from;
            }
            else
            {
                if (from.Length > 0)
                {
                    ((Microsoft.Office.Interop.Excel.Range)range[1, 3]).Hyperlinks.Add(((Microsoft.Office.Interop.Excel.Range)range[1, 3]), @"mailto:" + from, "mailto:" + from, Missing.Value, from);
                }
                ((Microsoft.Office.Interop.Excel.Range)range[1, 3]).Font.Underline = true;
            }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 3]).VerticalAlignment = XlVAlign.xlVAlignTop;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 4]).Value2 = alias;
            ((Microsoft.Office.Interop.Excel.Range)range[1, 4]).WrapText = wrapText;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 4]).VerticalAlignment = XlVAlign.xlVAlignTop;

            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 4]);

            if (to == null) { to = ""; }

            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 5]);
            // A plain To value also deletes any hyperlink already in the cell.
            if (!IsAddHyperLink(to))
            {
                ((Microsoft.Office.Interop.Excel.Range)range[1, 5]).Value2 = to;

                ((Microsoft.Office.Interop.Excel.Range)range[1, 5]).Hyperlinks.Delete();
            }
            else
            {
               
                if (to.Length > 0)
                {
                    ((Microsoft.Office.Interop.Excel.Range)range[1, 5]).Hyperlinks.Add(((Microsoft.Office.Interop.Excel.Range)range[1, 5]), @"mailto:" + to, "mailto:" + to, Missing.Value, to);
                }
                ((Microsoft.Office.Interop.Excel.Range)range[1, 5]).Font.Underline = true;
            }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 5]).WrapText = wrapText;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 5]).VerticalAlignment = XlVAlign.xlVAlignTop;

            if (cc == null) { cc = ""; }

            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 6]);
            // The Cc column follows the same rule as To: a single address becomes a mailto link,
            // anything else plain text with links removed.
            if (!IsAddHyperLink(cc))
            {
                ((Microsoft.Office.Interop.Excel.Range)range[1, 6]).Value2 = cc;
                ((Microsoft.Office.Interop.Excel.Range)range[1, 6]).Hyperlinks.Delete();
            }
            else
            {
                if (cc.Length > 0)
                {
                    ((Microsoft.Office.Interop.Excel.Range)range[1, 6]).Hyperlinks.Add(((Microsoft.Office.Interop.Excel.Range)range[1, 6]), @"mailto:" + cc, "mailto:" + cc, Missing.Value, cc);
                }
                ((Microsoft.Office.Interop.Excel.Range)range[1, 6]).Font.Underline = true;
            }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 6]).WrapText = wrapText;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 6]).VerticalAlignment = XlVAlign.xlVAlignTop;

            if (subject == null) { subject = ""; }

            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 7]);

            if (subject.Length > 0)
            {
                // Only the "%" and "#" escapes are undone here.
                subject = subject.Replace("&124;", "%").Replace("&123;", "#");

                // With downloads on and a saved mail name, the subject links to the saved MHT file
                // in the export folder; otherwise it is plain text.
                if (linkEmailName.Length > 0 && isDownloadAttachment != false)
                {
                    ((Microsoft.Office.Interop.Excel.Range)range[1, 7]).Hyperlinks.Add(((Microsoft.Office.Interop.Excel.Range)range[1, 7]), parentFolderName + @"//" + linkEmailName, "", Missing.Value, subject);
                    ((Microsoft.Office.Interop.Excel.Range)range[1, 7]).Font.Underline = true;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel.Range)range[1, 7]).Value2 = subject;
                }
            }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 7]).WrapText = wrapText;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 7]).VerticalAlignment = XlVAlign.xlVAlignTop;

            if (content == null) { content = ""; }
            // Control characters from 0x01 to 0x1F are removed, which includes real line breaks;
            // only the "&#10;" markers are turned into newlines afterwards.
            string pattern = "[\\x01-\\x1F]+";
            content = Regex.Replace(content, pattern, "", RegexOptions.IgnoreCase);
            content = content.Replace("&#10;", "\n");
            try
            {
                if (content.Length > 0)
                {
                    // A body starting with "-" or "=" gets a leading newline, so Excel does not
                    // read the cell as a formula.
                    if ((content.Substring(0, 1) == "-") || (content.Substring(0, 1) == "="))
                    {
                        content = "\n" + content;
                    }
                }

                // A failed assignment is logged, and the rest of the row is still formatted.
                range[1, 8] = content;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
            }

            ((Microsoft.Office.Interop.Excel.Range)range[1, 8]).WrapText = wrapText;

            ((Microsoft.Office.Interop.Excel.Range)range[1, 8]).VerticalAlignment = XlVAlign.xlVAlignTop;

            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, 8]);

            if (isDownloadAttachment)
            {
                // Attachments start at column J, after the hidden column and the eight fixed
                // columns.
                AddAttachments(range, 10, parentFolderName, allAttachmentsName, wrapText);
            }
        }

        private static void AddAttachments(Microsoft.Office.Interop.Excel.Range range, int startColumn, string parentFolderName, string attachmentNames,bool wrapText)
        {
            try
            {
                // Each ";" separated name goes into its own cell from startColumn, as a link to
                // the file in parentFolderName that shows the name; "a.pdf;b.doc" from column 10
                // fills J and K.
                if ((attachmentNames != null) && (attachmentNames.Length > 0))
                {
                    string[] attchs = attachmentNames.Split(';');
                    if ((attchs != null) && (attchs.Length > 0))
                    {
                        for (int i = 0; i < attchs.Length; ++i)
                        {
                            SetColumnRangeStyle((Microsoft.Office.Interop.Excel.Range)range[1, i + startColumn]);
                            ((Microsoft.Office.Interop.Excel.Range)range[1, i + startColumn]).Hyperlinks.Add(
                                ((Microsoft.Office.Interop.Excel.Range)range[1, i + startColumn]), 
                                parentFolderName + @"//" + attchs[i], 
                                "", 
                                Missing.Value,
                                attchs[i]);
                            ((Microsoft.Office.Interop.Excel.Range)range[1, i + startColumn]).Font.Underline = true;
                            ((Microsoft.Office.Interop.Excel.Range)range[1, i + startColumn]).WrapText = wrapText;

                            ((Microsoft.Office.Interop.Excel.Range)range[1, i + startColumn]).VerticalAlignment = XlVAlign.xlVAlignTop;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// is there a link on the emailaddress
        /// </summary>
        /// <param name="content">email address</param>
        static bool IsAddHyperLink(string content)
        {
            try
            {
                // True only for a single address: no comma or semicolon and exactly one "@". A
                // null value would throw, so AddRow replaces nulls with empty strings first.
                return (Regex.Matches(content, "(,|;)").Count==0) && (Regex.Matches(content, "@").Count==1);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// get row index
        /// </summary>
        /// <param name="NewMailIndex">judge the email index</param>
        /// <param name="date">current Date</param>
        /// <param name="sheetRowCount">row count in working sheet</param>
        /// <param name="order">the insert order</param>
        /// <returns>the rowindex</returns>
        private static int GetRowIndex(ref ArrayList NewMailIndex, string date, int sheetRowCount, Enums.DisplayOrder order)
        {
            // Keeps NewMailIndex, the dates in row order, and returns the 1-based data position
            // for date; callers add one for the header. In descending order, with entries for a
            // later time T3 and an earlier T1, a date T2 between them is inserted at index 1 and
            // the caller uses row 3. A date sorting after every entry is appended, with position
            // sheetRowCount, which the caller turns into the row after the last used one.
            int index = 0;
            if (!NewMailIndex.Contains(date))
            {
                if (NewMailIndex.Count == 0)
                {
                    index = NewMailIndex.Add(date);
                }
                else
                {
                    // A date that Utils.IsDateTime rejects is put first, so its row goes to the
                    // top of the data.
                    if (Utils.IsDateTime(date))
                    {
                        bool insertFlag = false;
                        foreach (string str in NewMailIndex)
                        {
                            try
                            {
                                if (order == Enums.DisplayOrder.Descending)
                                {
                                    //倒序
                                    if (Convert.ToDateTime(date) > Convert.ToDateTime(str))
                                    {
                                        insertFlag = true;
                                        index = NewMailIndex.IndexOf(str);
                                        NewMailIndex.Insert(index<0? 0: index, date);
                                        break;
                                    }
                                }
                                else
                                {
                                    //升序
                                    if (Convert.ToDateTime(date) < Convert.ToDateTime(str))
                                    {
                                        insertFlag = true;
                                        index = NewMailIndex.IndexOf(str);
                                        NewMailIndex.Insert(index < 0 ? 0 : index, date);
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An entry that fails to convert is logged and left out of the
                                // comparison.
                                mlogger.Error(ex.Message, ex);
                            }

                        }
                        if (!insertFlag)
                        {
                            NewMailIndex.Add(date);
                            index = sheetRowCount - 1;
                        }
                    }
                    else
                    {
                        index = 0;
                        NewMailIndex.Insert(index < 0 ? 0 : index, date);
                    }
                }
            }
            else
            {
                // A date already in the list is inserted before its first copy, so among rows with
                // equal dates the one written last ends up on top.
                index = NewMailIndex.IndexOf(date);
                NewMailIndex.Insert(index < 0 ? 0 : index, date);
            }

            if (index < 0)
            {
                index = 0; 
            }

            return index + 1;
        }
    }
}
