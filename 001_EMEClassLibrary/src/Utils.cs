using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Microsoft.Win32;
using ZenmeNex.GarneVo.Active;

namespace EMEClassLibrary
{
    /// <summary>
    /// Shared helpers of the export library and the Outlook add-in: messages, settings kept under
    /// HKCU\Software\ZenmeNex\ELMExportPro, Excel and Redemption helpers, text and date helpers.
    /// </summary>
    public static class Utils
    {
        private static ILog mlogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RegistryPath = @"Software\ZenmeNex\ELMExportPro";
        private const string OutlookAddinKey = @"Software\Microsoft\Office\Outlook\Addins\EMEOLAddin.Connect";
        private const string ExcelAddinKey = @"Software\Microsoft\Office\Excel\Addins\ReplyEmailsExcelAddin.Connect";

        private static readonly ResourceManager messages = new ResourceManager("EMEClassLibrary.Messages", Assembly.GetExecutingAssembly());

        #region State shared with the export

        /// <summary>
        /// True while an export runs; the export worker clears it when the export ends.
        /// </summary>
        public static bool ExortStarting;

        /// <summary>
        /// Set when Outlook closes; the export loops then stop as if cancelled.
        /// </summary>
        public static volatile bool outlookExit;

        /// <summary>
        /// Runs the save dialogs of the export on the UI thread: the export's progress dialog.
        /// </summary>
        internal static ISynchronizeInvoke invokeMethod;

        internal delegate string ShowSaveFileDialogHandler(string fileName, Enums.ExcelType excelType);

        internal delegate MyMessageDialogResult ShowMyMessageHandler();

        /// <summary>
        /// Asks where to save a workbook; gives the chosen path, or "" when cancelled.
        /// </summary>
        internal static ShowSaveFileDialogHandler ShowSaveFileDialog = SaveFileDialogShow;

        /// <summary>
        /// Asks whether an existing workbook of the same name is replaced (Yes) or saved under
        /// another name (No).
        /// </summary>
        internal static ShowMyMessageHandler ShowMyMessage = FileExistsMessageShow;

        #endregion

        #region Nested types

        internal class ThreadInfo
        {
            public string ThreadPath;
            public string Subject;
            public int AEMCount;
        }

        internal class ExportInfo
        {
            public string StoreId;
        }

        internal class ExportDialogResult
        {
            public int ExportMode;
            public Enums.DisplayOrder Order;
            public Enums.ExcelFormat ExcelFormat;
            public DialogResult DialogResult;
        }

        internal class AppendDialogResult
        {
            public string File;
            public DialogResult DialogResult;
        }

        internal class AEMInfo
        {
            public string md5;
            public string from;
            public string to;
            public string cc;
            public string date;
            public string subject;
            public string mailName;
            public string content;
        }

        internal class MyMessageDialogResult
        {
            public DialogResult DialogResult;
        }

        #endregion

        #region Messages, errors, culture

        /// <summary>
        /// The library's message in the thread's current culture; an unknown id gives the id.
        /// </summary>
        public static string GetMessage(string id)
        {
            return messages.GetString(id, Thread.CurrentThread.CurrentCulture) ?? id;
        }

        public static void ShowError(Exception ex)
        {
            try
            {
                mlogger.Error(ex.Message, ex);
                MessageBox.Show(ex.Message, GetMessage("warning"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The user interface culture name, such as "en-US" or "zh-CN".
        /// </summary>
        public static string GetCurrentCultureLanguage()
        {
            string culture = Convert.ToString(GetCurrentUserRegisterValue(RegistryPath, "CultureInfo", GetApplicationSetting("currentCultureInfo")));
            return new CultureInfo(culture).Name;
        }

        public static void SetCurrentCultureLanguage(string cultureName)
        {
            SetCurrentUserRegisterValue(RegistryPath, "CultureInfo", cultureName);
        }

        /// <summary>
        /// Sets the thread's culture (messages) and UI culture (form resources) to the user's.
        /// </summary>
        public static void SetCurrnetThreadCulture()
        {
            CultureInfo culture = new CultureInfo(GetCurrentCultureLanguage());
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        #endregion

        #region Registry and settings

        /// <summary>
        /// The value as stored (REG_DWORD as a boxed Int32), or defaultValue when the key or the
        /// value is missing.
        /// </summary>
        public static object GetCurrentUserRegisterValue(string keyPath, string valueName, object defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value ?? defaultValue;
            }
        }

        public static void SetCurrentUserRegisterValue(string keyPath, string valueName, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value);
            }
        }

        private static bool GetFlag(string valueName, bool defaultValue)
        {
            return Convert.ToBoolean(GetCurrentUserRegisterValue(RegistryPath, valueName, defaultValue));
        }

        /// <summary>
        /// The folder workbooks are saved in, ending in a backslash. With useDefault, or when none
        /// is set, a folder under the user's documents; the folder is created.
        /// </summary>
        public static string GetExcelSaveFolder(bool useDefault)
        {
            string folder = useDefault ? null : GetCurrentUserRegisterValue(RegistryPath, "ExcelSaveFolder", null) as string;
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), GetApplicationSetting("productName")) + "\\";
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void SetExcelSaveFolder(string folder)
        {
            SetCurrentUserRegisterValue(RegistryPath, "ExcelSaveFolder", folder);
        }

        public static bool GetExcelOpenFileFlag()
        {
            return GetFlag("OpenFile", true);
        }

        public static void SetExcelOpenFileFlag(bool open)
        {
            SetCurrentUserRegisterValue(RegistryPath, "OpenFile", open);
        }

        public static bool GetExcelCellWrapTextFlag()
        {
            return GetFlag("WrapText", true);
        }

        public static void SetExcelCellWrapTextFlag(bool wrap)
        {
            SetCurrentUserRegisterValue(RegistryPath, "WrapText", wrap);
        }

        /// <summary>
        /// Whether the export dialog is shown before each export.
        /// </summary>
        public static bool GetEmailExportDefaultFlag()
        {
            return GetFlag("EmailExportPrompt", true);
        }

        public static void SetEmailExportDefaultFlag(bool prompt)
        {
            SetCurrentUserRegisterValue(RegistryPath, "EmailExportPrompt", prompt);
        }

        public static bool IsDownloadAttachment()
        {
            return GetFlag("Download Attachment", false);
        }

        public static Enums.DisplayOrder GetDisplayOrder()
        {
            return (Enums.DisplayOrder)Convert.ToInt32(GetCurrentUserRegisterValue(RegistryPath, "DisplayOrder", (int)Enums.DisplayOrder.Descending));
        }

        public static void SetDisplayOrder(Enums.DisplayOrder order)
        {
            SetCurrentUserRegisterValue(RegistryPath, "DisplayOrder", (int)order);
        }

        /// <summary>
        /// Whether Outlook loads the add-in: its LoadBehavior (3 loads at start, 2 does not).
        /// </summary>
        public static bool GetAddinStatus()
        {
            return Convert.ToInt32(GetCurrentUserRegisterValue(OutlookAddinKey, "LoadBehavior", 3)) == 3;
        }

        public static void SetAddinStatus(bool enabled)
        {
            SetCurrentUserRegisterValue(OutlookAddinKey, "LoadBehavior", enabled ? 3 : 2);
        }

        /// <summary>
        /// The same switch for the Excel add-in that replies to a workbook's participants.
        /// </summary>
        public static void SetEEMReplyEmailAddinStatus(bool enabled)
        {
            SetCurrentUserRegisterValue(ExcelAddinKey, "LoadBehavior", enabled ? 3 : 2);
        }

        /// <summary>
        /// An application setting of the add-in (productName, buyNow, fonts, productEdition, ...).
        /// </summary>
        public static string GetApplicationSetting(string name)
        {
            return Convert.ToString(EMEOLAddin.Properties.Settings.Default[name]);
        }

        #endregion

        #region Excel

        internal static void CreateExcel(ref Microsoft.Office.Interop.Excel.Application app)
        {
            try
            {
                app = new Microsoft.Office.Interop.Excel.Application();
            }
            catch (Exception ex)
            {
                throw new NoExcelException(GetMessage("messageNoExcel"), ex);
            }
        }

        /// <summary>
        /// Closes every workbook without saving and quits; null is allowed.
        /// </summary>
        internal static void NormalCloseExcel(Microsoft.Office.Interop.Excel.Application app)
        {
            if (app == null)
            {
                return;
            }
            foreach (Microsoft.Office.Interop.Excel.Workbook workbook in app.Workbooks)
            {
                workbook.Close(false, Type.Missing, Type.Missing);
            }
            app.Quit();
        }

        /// <summary>
        /// True when the file exists and is open (in use) somewhere.
        /// </summary>
        internal static bool CheckTheFileIsOpened(string fullPath)
        {
            if (!File.Exists(fullPath))
            {
                return false;
            }
            try
            {
                using (new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// The Comments property of a saved workbook ("" when unset).
        /// </summary>
        internal static string GetExcelMemo(string file)
        {
            return ReadWorkbookProperty(file, wb => wb.Comments);
        }

        /// <summary>
        /// The Title property of a saved workbook ("" when unset).
        /// </summary>
        internal static string GetExcelTitle(string file)
        {
            return ReadWorkbookProperty(file, wb => wb.Title);
        }

        private static string ReadWorkbookProperty(string file, Func<Microsoft.Office.Interop.Excel.Workbook, string> property)
        {
            Microsoft.Office.Interop.Excel.Application app = null;
            try
            {
                CreateExcel(ref app);
                Microsoft.Office.Interop.Excel.Workbook workbook = app.Workbooks.Open(file, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                return property(workbook) ?? "";
            }
            finally
            {
                NormalCloseExcel(app);
            }
        }

        private static string SaveFileDialogShow(string fileName, Enums.ExcelType excelType)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = excelType == Enums.ExcelType.XLS ? "Excel (*.xls)|*.xls" : "CSV (*.csv)|*.csv";
                dialog.InitialDirectory = Path.GetDirectoryName(fileName);
                dialog.FileName = Path.GetFileName(fileName);
                dialog.OverwritePrompt = true;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }

        private static MyMessageDialogResult FileExistsMessageShow()
        {
            MyMessageDialogResult result = new MyMessageDialogResult();
            result.DialogResult = MessageBox.Show(GetMessage("messageFileExists"), GetMessage("prompt"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return result;
        }

        #endregion

        #region Progress

        /// <summary>
        /// Reports the percentage with the two lines of the progress dialog (status, counter).
        /// </summary>
        internal static void ReportProgress(BackgroundWorker w, int percent, string status, string counter)
        {
            if (w.WorkerReportsProgress)
            {
                w.ReportProgress(Math.Max(0, Math.Min(100, percent)), new string[] { status, counter });
            }
        }

        internal static void ReportProgress(BackgroundWorker w, int percent)
        {
            if (w.WorkerReportsProgress)
            {
                w.ReportProgress(Math.Max(0, Math.Min(100, percent)));
            }
        }

        #endregion

        #region Conversations

        /// <summary>
        /// The folder of the combined conversations: their thread files and Conversations.xml.
        /// </summary>
        internal static string GetEasyCombineMailWorkingFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EasyCombineMail");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The combined conversations: &lt;Conversations FolderPath StoreID&gt; holding
        /// &lt;Conversation ID&gt; elements with one &lt;Mail EntryID&gt; per mail. Empty when
        /// there is no such file.
        /// </summary>
        internal static XmlDocument GetConversations()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string file = Path.Combine(GetEasyCombineMailWorkingFolder(), "Conversations.xml");
            if (File.Exists(file))
            {
                doc.Load(file);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("Conversations"));
            }
            return doc;
        }

        private static XmlElement GetConversation(XmlDocument conv, string storeId, string entryId)
        {
            if (conv == null || conv.DocumentElement == null || entryId == null || entryId.Contains("'"))
            {
                return null;
            }
            string store = conv.DocumentElement.GetAttribute("StoreID");
            if (store.Length > 0 && store != storeId)
            {
                return null;
            }
            XmlNode mail = conv.SelectSingleNode("/Conversations/Conversation/Mail[@EntryID='" + entryId + "']");
            return mail == null ? null : (XmlElement)mail.ParentNode;
        }

        internal static bool IsThreadEmail(XmlDocument conv, string storeId, string entryId)
        {
            return GetConversation(conv, storeId, entryId) != null;
        }

        internal static string GetThreadID(XmlDocument conv, string storeId, string entryId)
        {
            return GetConversation(conv, storeId, entryId).GetAttribute("ID");
        }

        public static bool CurrentFolderIsCombinedConversationsFolder(string fullFolderPath, string storeID)
        {
            XmlElement root = GetConversations().DocumentElement;
            string store = root.GetAttribute("StoreID");
            return root.HasAttribute("FolderPath")
                && string.Equals(root.GetAttribute("FolderPath"), fullFolderPath, StringComparison.OrdinalIgnoreCase)
                && (store.Length == 0 || store == storeID);
        }

        #endregion

        #region Redemption mails

        /// <summary>
        /// Reads the item's text as Unicode (UTF-8) before its fields are read.
        /// </summary>
        internal static void SetRDOMailCode(Redemption.RDOMail m)
        {
            if (m != null && m.InternetCodepage == 0)
            {
                m.InternetCodepage = 65001;
            }
        }

        /// <summary>
        /// The sender's SMTP address, or "".
        /// </summary>
        internal static string GetRDOMailFrom(Redemption.RDOMail m)
        {
            return m.SenderEmailAddress ?? "";
        }

        /// <summary>
        /// The sent time as "yyyy-MM-dd HH:mm:ss", which any culture parses.
        /// </summary>
        internal static string GetSentTime(Redemption.RDOMail m)
        {
            return m.SentOn.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "cid:name|cid:name" for the visible attachments; the cid is the MD5 of the bytes, as in
        /// the attachments map.
        /// </summary>
        internal static string CollectAttachment(Redemption.RDOMail m)
        {
            StringBuilder result = new StringBuilder();
            foreach (Redemption.RDOAttachment att in m.Attachments)
            {
                if (att.Hidden)
                {
                    continue;
                }
                string cid;
                try
                {
                    cid = CreateMd5((byte[])att.AsArray);
                }
                catch (Exception ex)
                {
                    mlogger.Error(ex.Message, ex);
                    if (att.EmbeddedMsg == null || att.EmbeddedMsg.ConversationIndex == null)
                    {
                        continue;
                    }
                    cid = CreateMd5(Encoding.Default.GetBytes(att.EmbeddedMsg.ConversationIndex));
                }
                if (result.Length > 0)
                {
                    result.Append("|");
                }
                result.Append(cid).Append(":").Append(att.FileName.Replace("|", ""));
            }
            return result.ToString();
        }

        /// <summary>
        /// Upper-case hex MD5.
        /// </summary>
        internal static string CreateMd5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("X2")));
            }
        }

        #endregion

        #region Text and dates

        /// <summary>
        /// Turns the names of a quoted header ("Name [mailto:a@b]", "Name &lt;a@b&gt;", lists
        /// separated by ';') into their addresses; a name without an address stays as it is.
        /// </summary>
        internal static string GetContactByFullName(string names)
        {
            if (string.IsNullOrEmpty(names))
            {
                return "";
            }
            string[] parts = names.Split(';').Select(part =>
            {
                Match address = Regex.Match(part, @"[\w.+'-]+@[\w-]+(\.[\w-]+)+");
                return address.Success ? address.Value : part.Trim();
            }).Where(part => part.Length > 0).ToArray();
            return string.Join("; ", parts);
        }

        /// <summary>
        /// A date as "yyyy-MM-dd HH:mm:ss" when it can be read; other text is left as it is.
        /// </summary>
        internal static string FormatDate(string engineDate)
        {
            DateTime date;
            foreach (CultureInfo culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture, new CultureInfo("en-US"), new CultureInfo("zh-CN") })
            {
                if (DateTime.TryParse(engineDate, culture, DateTimeStyles.AllowWhiteSpaces, out date))
                {
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
            return engineDate;
        }

        /// <summary>
        /// Whether Convert.ToDateTime reads the text in the current culture.
        /// </summary>
        internal static bool IsDateTime(string text)
        {
            DateTime date;
            return DateTime.TryParse(text, out date);
        }

        /// <summary>
        /// HTML as text, with "\r\n" line breaks.
        /// </summary>
        internal static string StripHTML(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            string text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|hr)\b[^>]*>|</(p|div|tr|li|h[1-6])\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            text = WebUtility.HtmlDecode(text).Replace('\u00a0', ' ');
            text = Regex.Replace(text, @" *\r\n *", "\r\n");
            return text.Trim();
        }

        #endregion

        #region Product and licence

        /// <summary>
        /// The activation wizard's own check for this add-in; never true without a key.
        /// </summary>
        public static bool CheckIsActived()
        {
            return ActiveClass.IsActived(GetApplicationPath() + "EMEOLAddin.DLL", GetEdition(), RegistryPath);
        }

        /// <summary>
        /// The add-in's folder, ending in a separator.
        /// </summary>
        public static string GetApplicationPath()
        {
            return Path.GetDirectoryName(typeof(Utils).Assembly.Location) + Path.DirectorySeparatorChar;
        }

        public static string GetEdition()
        {
            return GetApplicationSetting("productEdition");
        }

        /// <summary>
        /// Opens the buy page in the user's browser.
        /// </summary>
        public static void Buy()
        {
            OpenInBrowser(GetApplicationSetting("buyNow"));
        }

        /// <summary>
        /// The product's web site: the site of the buy page.
        /// </summary>
        public static string GetTellaFriendURL()
        {
            return new Uri(GetApplicationSetting("buyNow")).GetLeftPart(UriPartial.Authority) + "/";
        }

        /// <summary>
        /// Opens the help page shipped beside the add-in.
        /// </summary>
        public static void OpenHelp()
        {
            OpenInBrowser(GetApplicationPath() + "Help.html");
        }

        /// <summary>
        /// Opens a page as the desktop opens it: Windows by itself, other systems through xdg-open.
        /// </summary>
        private static void OpenInBrowser(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", "\"" + target + "\"");
            }
            else
            {
                Process.Start(target);
            }
        }

        /// <summary>
        /// The registered owner and organisation of Windows where present, else the account name.
        /// </summary>
        public static string GetUserNameAndCompany()
        {
            string owner = "", company = "";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key != null)
                {
                    owner = Convert.ToString(key.GetValue("RegisteredOwner", ""));
                    company = Convert.ToString(key.GetValue("RegisteredOrganization", ""));
                }
            }
            if (owner.Length == 0)
            {
                owner = Environment.UserName;
            }
            return company.Length == 0 ? owner : owner + Environment.NewLine + company;
        }

        #endregion
    }
}
