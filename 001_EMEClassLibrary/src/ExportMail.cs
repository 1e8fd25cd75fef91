/*
 * Reads selected Outlook mail and writes it out as Excel workbooks, either as fresh exports or
 * appended to existing ones, while a BackgroundWorker runs and reports progress. Each Export and
 * Append method creates one Excel instance, then passes the mail either straight to Excel.Save or
 * first through AnalysisEmail. AnalysisEmail opens each mail through a Redemption session, builds
 * or reuses an HTML file per conversation thread, and returns a dictionary keyed by that file's
 * path. The cancel flag on DoWorkEventArgs is set during analysis and read afterwards in each
 * caller's finally block, which decides whether Excel is shown or closed.
 */
namespace EMEClassLibrary
{
    /// <summary>
    /// Holds only static members, so callers use the methods directly and no state is kept between
    /// calls apart from what the Utils helpers hold.
    /// </summary>
    internal class ExportMail
    {
        #region Export
        /// <summary>
        /// 导出Mail
        /// </summary>
        /// <param name="exportBackgroundWorker">BackgroundWorker</param>
        /// <param name="e">DoWorkEventArgs</param>
        /// <param name="OlSelection">Selection</param>
        /// <param name="exportDialogResult">ExportDialogResult</param>
        /// <param name="workingFolder">workingFolder</param>
        /// <param name="isActived">isActived</param>
        public static void Export(System.ComponentModel.BackgroundWorker exportBackgroundWorker, System.ComponentModel.DoWorkEventArgs e, Microsoft.Office.Interop.Outlook.Selection OlSelection, Utils.ExportDialogResult exportDialogResult, string workingFolder, bool isActived)
        {
            // The outer try only rethrows, and the inner try's finally still decides whether Excel
            // is shown or closed, so an exception from analysis or saving leaves Excel handled
            // before it reaches the caller.
            try
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                string excelFile = "";
                // Stays null in every mode except the multi-file thread mode, and the finally
                // block reads a null or empty list as "no workbooks were produced".
                System.Collections.ArrayList arrayListExcelFiles = null;
                try
                {
                    // Excel is created before the mode is checked, so the finally block has an
                    // instance to show or close whatever path runs, including a mode that matches
                    // neither branch below.
                    Utils.CreateExcel(ref excelApp);
                    // The two thread modes group mail by conversation first, and the two other
                    // named modes give the raw selection to Excel.Save. Any other mode value saves
                    // nothing, but Excel is still created and then handled by the finally block.
                    if (exportDialogResult.ExportMode == (int)Enums.EmailExportMode.EmailExportSmart || exportDialogResult.ExportMode == (int)Enums.EmailExportMode.EmailExportSmartMultiFile)//Export Mails as Separate Threads
                    {
                        // Keys are thread HTML paths, so several selected mails from one
                        // conversation end up as a single entry.
                        System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictThread = AnalysisEmail(exportBackgroundWorker, e, OlSelection, workingFolder, isActived);
                        if (exportDialogResult.ExportMode == (int)Enums.EmailExportMode.EmailExportSmart)
                        {
                            // All threads go to one Excel2003 workbook in a single Save call.
                            excelFile = Excel.Save(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, dictThread, true, exportDialogResult.Order);
                        }
                        else
                        {
                            arrayListExcelFiles = new System.Collections.ArrayList();
                            foreach (System.Collections.Generic.KeyValuePair<string, Utils.ThreadInfo> t in dictThread)
                            {
                                // Each thread is wrapped in its own one-entry dictionary so the
                                // same Save overload writes one workbook per thread.
                                System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictSingleThread = new System.Collections.Generic.Dictionary<string, Utils.ThreadInfo>();
                                dictSingleThread.Add(t.Value.ThreadPath, t.Value);
                                excelFile = Excel.Save(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, dictSingleThread, true, exportDialogResult.Order);
                                // A file name is kept only when Save returned a non-empty name and
                                // the open-file flag is still set at that point.
                                if (excelFile != "" && Utils.GetExcelOpenFileFlag())
                                {
                                    arrayListExcelFiles.Add(excelFile);
                                }
                                // Reset so the name of one thread's workbook is not left over for
                                // the next pass.
                                excelFile = "";
                            }
                        }
                    }
                    else if (exportDialogResult.ExportMode == (int)Enums.EmailExportMode.ManualExport || exportDialogResult.ExportMode == (int)Enums.EmailExportMode.OneFilePerMail)//Export Mails as One ExcelFile
                    {
                        // This Save overload takes the Outlook selection itself along with
                        // isActived and the export mode, so no thread analysis runs here.
                        excelFile = Excel.Save(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, OlSelection, workingFolder, isActived, exportDialogResult.Order, exportDialogResult.ExportMode);
                    }
                }
                catch
                {
                    // The bare throw keeps the original stack trace, and the finally block below
                    // still runs first.
                    throw;
                }
                finally
                {
                    if (excelApp != null)
                    {
                        // Example: a multi-file export cancelled after two threads were saved,
                        // with the flag still set, has e.Cancel true. It therefore enters this
                        // branch, passes the inner check with two files and shows Excel instead of
                        // closing it.
                        if (e.Cancel || !Utils.GetExcelOpenFileFlag())
                        {
                            // This can only be true when the run was cancelled, because the outer
                            // test is entered with the flag set only when e.Cancel is true, and
                            // only when the multi-file branch saved at least one workbook.
                            if (Utils.GetExcelOpenFileFlag() && arrayListExcelFiles != null && arrayListExcelFiles.Count > 0)
                            {
                                Utils.ReportProgress(exportBackgroundWorker, 98, Utils.GetMessage("message008"), "");
                                excelApp.Visible = true;
                                Utils.ReportProgress(exportBackgroundWorker, 100);
                            }
                            else
                            {
                                // Covers a cleared flag in any mode, and a cancel with no
                                // collected files, for example in single-file or manual mode.
                                Utils.NormalCloseExcel(excelApp);
                            }
                        }
                        else
                        {
                            // Normal end: the 98 step carries a localized message before Excel is
                            // made visible, then 100 is reported.
                            Utils.ReportProgress(exportBackgroundWorker, 98, Utils.GetMessage("message008"), "");
                            excelApp.Visible = true;
                            Utils.ReportProgress(exportBackgroundWorker, 100);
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
        /// Does the same as the Selection overload, but for a plain ArrayList of items and with no
        /// isActived argument. The analysis used here therefore has no item limit.
        /// </summary>
        public static void Export(System.ComponentModel.BackgroundWorker exportBackgroundWorker, System.ComponentModel.DoWorkEventArgs e, System.Collections.ArrayList selection, Utils.ExportDialogResult exportDialogResult, string workingFolder)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                string excelFile = "";
                System.Collections.ArrayList arrayListExcelFiles = null;
                try
                {
                    Utils.CreateExcel(ref excelApp);
                    if (exportDialogResult.ExportMode == (int)Enums.EmailExportMode.EmailExportSmart || exportDialogResult.ExportMode == (int)Enums.EmailExportMode.EmailExportSmartMultiFile)//Export Mails as Separate Threads
                    {
                        // This overload of AnalysisEmail has no isActived parameter, so every item
                        // in the list is visited.
                        System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictThread = AnalysisEmail(exportBackgroundWorker, e, selection, workingFolder);
                        if (exportDialogResult.ExportMode == (int)Enums.EmailExportMode.EmailExportSmart)
                        {
                            excelFile = Excel.Save(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, dictThread, true, exportDialogResult.Order);
                        }
                        else
                        {
                            arrayListExcelFiles = new System.Collections.ArrayList();
                            foreach (System.Collections.Generic.KeyValuePair<string, Utils.ThreadInfo> t in dictThread)
                            {
                                System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictSingleThread = new System.Collections.Generic.Dictionary<string, Utils.ThreadInfo>();
                                dictSingleThread.Add(t.Value.ThreadPath, t.Value);
                                excelFile = Excel.Save(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, dictSingleThread, true, exportDialogResult.Order);
                                if (excelFile != "" && Utils.GetExcelOpenFileFlag())
                                {
                                    arrayListExcelFiles.Add(excelFile);
                                }
                                excelFile = "";
                            }
                        }
                    }
                    else if (exportDialogResult.ExportMode == (int)Enums.EmailExportMode.ManualExport || exportDialogResult.ExportMode == (int)Enums.EmailExportMode.OneFilePerMail)//Export Mails as One ExcelFile
                    {
                        // This is the ArrayList form of the direct Save call, with no isActived
                        // argument.
                        excelFile = Excel.Save(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, selection, workingFolder, exportDialogResult.Order, exportDialogResult.ExportMode);
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (excelApp != null)
                    {
                        // Uses the same show-or-close rules as the Selection overload, including
                        // showing Excel after a cancel once multi-file workbooks exist.
                        if (e.Cancel || !Utils.GetExcelOpenFileFlag())
                        {
                            if (Utils.GetExcelOpenFileFlag() && arrayListExcelFiles != null && arrayListExcelFiles.Count > 0)
                            {
                                Utils.ReportProgress(exportBackgroundWorker, 98, Utils.GetMessage("message008"), "");
                                excelApp.Visible = true;
                                Utils.ReportProgress(exportBackgroundWorker, 100);
                            }
                            else
                            {
                                Utils.NormalCloseExcel(excelApp);
                            }
                        }
                        else
                        {
                            Utils.ReportProgress(exportBackgroundWorker, 98, Utils.GetMessage("message008"), "");
                            excelApp.Visible = true;
                            Utils.ReportProgress(exportBackgroundWorker, 100);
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
        /// 导出Append Mail
        /// </summary>
        /// <param name="exportBackgroundWorker">BackgroundWorker</param>
        /// <param name="e">DoWorkEventArgs</param>
        /// <param name="OlSelection">Selection</param>
        /// <param name="appendDialogResult">AppendDialogResult</param>
        /// <param name="workingFolder">workingFolder</param>
        /// <param name="isActived">isActived</param>
        public static void Append(System.ComponentModel.BackgroundWorker exportBackgroundWorker, System.ComponentModel.DoWorkEventArgs e, Microsoft.Office.Interop.Outlook.Selection OlSelection, Utils.AppendDialogResult appendDialogResult, string workingFolder, bool isActived)
        {
            // Append has no mode dispatch: every selected mail is grouped into threads and the
            // whole dictionary is handed to Excel.Append.
            try
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                try
                {
                    Utils.CreateExcel(ref excelApp);
                    // With isActived false, the analysis stops after at most five items, so only
                    // those reach Excel.Append.
                    System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictThread = AnalysisEmail(exportBackgroundWorker, e, OlSelection, workingFolder, isActived);
                    // appendDialogResult is passed through unchanged, and this method does not
                    // read it.
                    Excel.Append(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, dictThread, appendDialogResult);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // A cancelled run, or one with the open-file flag cleared, closes Excel.
                    // Otherwise Excel, when it was created, is shown, and progress is reported at
                    // 98 and then at 100.
                    if (e.Cancel || !Utils.GetExcelOpenFileFlag())
                    {
                        Utils.NormalCloseExcel(excelApp);
                    }
                    else if (excelApp != null)
                    {
                        Utils.ReportProgress(exportBackgroundWorker, 98, Utils.GetMessage("message008"), "");
                        excelApp.Visible = true;
                        Utils.ReportProgress(exportBackgroundWorker, 100);
                    }
                }
            
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// 导出Append Mail
        /// </summary>
        /// <param name="exportBackgroundWorker">BackgroundWorker</param>
        /// <param name="e">DoWorkEventArgs</param>
        /// <param name="selection">ArrayList</param>
        /// <param name="appendDialogResult">AppendDialogResult</param>
        /// <param name="workingFolder">workingFolder</param>
        public static void Append(System.ComponentModel.BackgroundWorker exportBackgroundWorker, System.ComponentModel.DoWorkEventArgs e, System.Collections.ArrayList selection, Utils.AppendDialogResult appendDialogResult, string workingFolder)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                try
                {
                    Utils.CreateExcel(ref excelApp);
                    // The analysis visits every item in the list, because this overload has no
                    // isActived cap.
                    System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictThread = AnalysisEmail(exportBackgroundWorker, e, selection, workingFolder);
                    // Excel2003 format is fixed here, as in every Save and Append call in this
                    // class.
                    Excel.Append(exportBackgroundWorker, e, excelApp, Enums.ExcelFormat.Excel2003, dictThread, appendDialogResult);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Close on cancel or when the flag is cleared. Otherwise show Excel, when it
                    // was created, with the final progress steps.
                    if (e.Cancel || !Utils.GetExcelOpenFileFlag())
                    {
                        Utils.NormalCloseExcel(excelApp);
                    }
                    else if (excelApp != null)
                    {
                        Utils.ReportProgress(exportBackgroundWorker, 98, Utils.GetMessage("message008"), "");
                        excelApp.Visible = true;
                        Utils.ReportProgress(exportBackgroundWorker, 100);
                    }
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion

        #region AnalysisEmail
        /// <summary>
        /// Builds the thread dictionary from an Outlook Selection. Each mail item gets an escaped
        /// subject and either a thread HTML path with its AEM count or a path produced for a
        /// standalone mail. Progress is reported per mail item, and on cancel it returns an empty
        /// dictionary with e.Cancel set.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> AnalysisEmail(System.ComponentModel.BackgroundWorker exportBackgroundWorker, System.ComponentModel.DoWorkEventArgs e, Microsoft.Office.Interop.Outlook.Selection olSelection, string workingFolder, bool isActived)
        {
            try
            {
                //创建 CEMEApiClass 对象
                EMELib.CEMEApiClass cemeApiClass = new EMELib.CEMEApiClass();
                //声明 RDO 变量
                Redemption.RDOSession redemptionSession = new Redemption.RDOSessionClass();//创建RDOSession对象
                // One Redemption session is logged on per call and used for every GetMessageFromID
                // lookup below.
                redemptionSession.Logon("", "", false, true, null, false);//登录系统

                Redemption.RDOMail rdoMailItem = null;
                Microsoft.Office.Interop.Outlook.MAPIFolder olFolder = null;
                Microsoft.Office.Interop.Outlook.MailItem olMailItem = null;
                // The conversations XML is loaded once and reused for every thread check and
                // thread ID lookup in the loop.
                System.Xml.XmlDocument conversaitonsxml = Utils.GetConversations();
                // e.Argument must be a Utils.ExportInfo, otherwise the cast throws before any mail
                // is read. Its StoreId is used only for the conversation lookups.
                string storeId = ((Utils.ExportInfo)e.Argument).StoreId;

                System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictThread = new System.Collections.Generic.Dictionary<string, Utils.ThreadInfo>();
                // These are floats so that the percentage below is not cut to zero by integer
                // division. totalNumber counts every selected item, not only mail items.
                float processNumber = 0, currentProcess = 0, totalNumber = olSelection.Count;
                // Counts calls to EMEApi_Build_SBM_Export in this run, so that only the first call
                // receives 1 as its second argument.
                int count = 0;


                foreach (object item in olSelection)
                {
                    // With isActived false, the check runs before the counter is raised, so items
                    // one to five are visited and the loop stops at the sixth. Non-mail items also
                    // use up these five places.
                    if (!isActived && processNumber >= 5)
                    {
                        break;
                    }
                    // Raised before the cancel check and before the item type is checked, so
                    // skipped non-mail items still advance the counter.
                    processNumber++;
                    //响应取消检测是否按下取消按钮
                    if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                    {
                        //取消标志设为 true
                        e.Cancel = true;
                        // On cancel, threads gathered so far are dropped and an empty dictionary
                        // is returned, so no partial result goes on to Save or Append.
                        dictThread.Clear();
                        break;
                    }

                    if (item is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        olMailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
                    }
                    else
                    {
                        // Non-mail items such as meeting requests fall through with a null item,
                        // so nothing is built and no progress is reported for them.
                        olMailItem = null;
                    }

                    if (olMailItem != null)
                    {
                        #region Analysis Outlook EMail
                        if (olFolder == null)
                        {
                            // The folder is taken from the first mail item only, and its StoreID
                            // is then used to open every later mail in this call.
                            olFolder = olMailItem.Parent as Microsoft.Office.Interop.Outlook.MAPIFolder;
                        }
                        rdoMailItem = redemptionSession.GetMessageFromID(olMailItem.EntryID, olFolder.StoreID, 16);
                        Utils.SetRDOMailCode(rdoMailItem);
                        int count_aem = 0;
                        string path = "";
                        string retValue = "";
                        string subject = rdoMailItem.Subject;
                        if (subject != null)
                        {
                            // The subject is escaped before it goes into the HTML build and the
                            // ThreadInfo. For example, a<b #5% becomes a&lt;b &123;5&124;. The
                            // replacement order matters: none of the inserted sequences contain a
                            // character that a later Replace would touch.
                            subject = subject.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("%", "&124;").Replace("#", "&123;");
                        }
                        else
                        {
                            // The placeholder is a localized message and is not escaped.
                            subject = Utils.GetMessage("empty");
                        }

                        // Thread membership is decided by looking up the mail's EntryID in the
                        // conversations XML for the current store.
                        if (Utils.IsThreadEmail(conversaitonsxml, storeId, olMailItem.EntryID))
                        {
                            // The thread file name is the thread ID plus .html in the working
                            // folder. All mails of one conversation therefore map to the same path
                            // and dictionary key.
                            path = System.IO.Path.Combine(Utils.GetEasyCombineMailWorkingFolder(), Utils.GetThreadID(conversaitonsxml, storeId, olMailItem.EntryID) + ".html");
                            if (!System.IO.File.Exists(path))
                            {
                                count++;
                                // The build runs only when the thread file does not yet exist, and
                                // it is passed an empty attachment string. path is passed by ref,
                                // so the API may set the value used as the key below.
                                cemeApiClass.EMEApi_Build_SBM_Export(Utils.GetExcelSaveFolder(false), count == 1 ? 1 : 0, rdoMailItem.HTMLBody, rdoMailItem.EntryID, Utils.GetRDOMailFrom(rdoMailItem), rdoMailItem.To, rdoMailItem.CC, Utils.GetSentTime(rdoMailItem), subject, "", ref path, ref count_aem, ref retValue);
                            }
                            else
                            {
                                //如果当前邮件不在要导出的邮件列表中并且邮件线程文件已经存在,需要修正count_aem的无问题
                                if (!dictThread.ContainsKey(path))
                                {
                                    // When the thread file already exists and this thread is not
                                    // yet in the dictionary, its AEM count is read from the file.
                                    // Example: a second selected mail of the same thread finds the
                                    // key present, so count_aem stays 0 and, because the key check
                                    // below fails, the first entry is kept.
                                    cemeApiClass.EMEApi_Get_AEM_Count(path, ref count_aem);
                                }
                            }
                        }
                        else
                        {
                            count++;
                            string attachments = Utils.CollectAttachment(rdoMailItem);
                            // A standalone mail gets its attachments collected and passed to the
                            // build, and the path it returns becomes the key.
                            cemeApiClass.EMEApi_Build_SBM_Export(Utils.GetExcelSaveFolder(false), count == 1 ? 1 : 0, rdoMailItem.HTMLBody, rdoMailItem.EntryID, Utils.GetRDOMailFrom(rdoMailItem), rdoMailItem.To, rdoMailItem.CC, Utils.GetSentTime(rdoMailItem), subject, attachments, ref path, ref count_aem, ref retValue);
                            //如果当前邮件不是线程邮件,不应放在线程列表中
                            if (dictThread.ContainsKey(path))
                            {
                                // The old entry is removed so the add below stores this mail's
                                // ThreadInfo. For standalone paths the latest mail therefore wins,
                                // while for thread paths the first one is kept.
                                dictThread.Remove(path);
                            }
                        }

                        Utils.ThreadInfo threadInfo = new Utils.ThreadInfo();
                        threadInfo.ThreadPath = path;
                        threadInfo.Subject = subject;
                        threadInfo.AEMCount = count_aem;
                        // Adds only a new key, so a repeated thread path leaves the earlier
                        // subject and AEM count in place.
                        if (!dictThread.ContainsKey(path))
                        {
                            dictThread.Add(path, threadInfo);
                        }

                        // Only the local reference is dropped, and the next item gets a fresh one
                        // from GetMessageFromID.
                        rdoMailItem = null;
                        #endregion
                        // Example: the third of eight selected items gives 3 / 8 * 100 = 37.5,
                        // which Convert.ToInt16 rounds to 38. Because processNumber counts
                        // non-mail items too, the percentage can jump past skipped entries.
                        currentProcess = (processNumber / totalNumber) * 100;
                        // The message shows the escaped subject, and the status text is the
                        // localized prefix followed by a count such as 3/8.
                        Utils.ReportProgress(exportBackgroundWorker, System.Convert.ToInt16(currentProcess), subject, Utils.GetMessage("message003") + processNumber.ToString() + "/" + totalNumber.ToString());

                    }
                }
                // Reached after a normal end, after the isActived cap, or after a cancel with the
                // dictionary already cleared.
                return dictThread;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps as the Selection overload, over an ArrayList and without the
        /// isActived cap. The cancel check, folder reuse and thread rules match the Selection
        /// overload step for step.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> AnalysisEmail(System.ComponentModel.BackgroundWorker exportBackgroundWorker, System.ComponentModel.DoWorkEventArgs e, System.Collections.ArrayList selection, string workingFolder)
        {
            try
            {
                //创建 CEMEApiClass 对象
                EMELib.CEMEApiClass cemeApiClass = new EMELib.CEMEApiClass();
                //声明 RDO 变量
                Redemption.RDOSession redemptionSession = new Redemption.RDOSessionClass();//创建RDOSession对象
                redemptionSession.Logon("", "", false, true, null, false);//登录系统

                Redemption.RDOMail rdoMailItem = null;
                Microsoft.Office.Interop.Outlook.MAPIFolder olFolder = null;
                Microsoft.Office.Interop.Outlook.MailItem olMailItem = null;
                System.Xml.XmlDocument conversaitonsxml = Utils.GetConversations();
                string storeId = ((Utils.ExportInfo)e.Argument).StoreId;

                System.Collections.Generic.Dictionary<string, Utils.ThreadInfo> dictThread = new System.Collections.Generic.Dictionary<string, Utils.ThreadInfo>();
                // selection.Count includes non-mail entries, so the denominator covers the whole
                // list.
                float processNumber = 0, currentProcess = 0, totalNumber = selection.Count;
                int count = 0;


                // There is no item limit here, and every entry is visited unless a cancel or
                // Outlook exit stops the loop.
                foreach (object item in selection)
                {
                    processNumber++;
                    //响应取消检测是否按下取消按钮
                    if (exportBackgroundWorker.CancellationPending || Utils.outlookExit)
                    {
                        //取消标志设为 true
                        e.Cancel = true;
                        // Clearing the dictionary means a cancelled call returns nothing even if
                        // threads were already built on disk.
                        dictThread.Clear();
                        break;
                    }

                    if (item is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        olMailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
                    }
                    else
                    {
                        olMailItem = null;
                    }

                    if (olMailItem != null)
                    {
                        #region Analysis Outlook EMail
                        if (olFolder == null)
                        {
                            // As in the other overload, the store of the first mail's parent
                            // folder is used to open all later items.
                            olFolder = olMailItem.Parent as Microsoft.Office.Interop.Outlook.MAPIFolder;
                        }
                        rdoMailItem = redemptionSession.GetMessageFromID(olMailItem.EntryID, olFolder.StoreID, 16);
                        // As in the Selection overload, the code is set on the RDO item before its
                        // fields are read.
                        Utils.SetRDOMailCode(rdoMailItem);
                        int count_aem = 0;
                        string path = "";
                        string retValue = "";
                        string subject = rdoMailItem.Subject;
                        if (subject != null)
                        {
                            // Uses the same escape chain and order as the Selection overload, so
                            // subjects look the same from either entry point.
                            subject = subject.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("%", "&124;").Replace("#", "&123;");
                        }
                        else
                        {
                            subject = Utils.GetMessage("empty");
                        }

                        if (Utils.IsThreadEmail(conversaitonsxml, storeId, olMailItem.EntryID))
                        {
                            path = System.IO.Path.Combine(Utils.GetEasyCombineMailWorkingFolder(), Utils.GetThreadID(conversaitonsxml, storeId, olMailItem.EntryID) + ".html");
                            // An existing thread file is reused rather than rebuilt, so a
                            // conversation already on disk keeps its earlier HTML.
                            if (!System.IO.File.Exists(path))
                            {
                                count++;
                                cemeApiClass.EMEApi_Build_SBM_Export(Utils.GetExcelSaveFolder(false), count == 1 ? 1 : 0, rdoMailItem.HTMLBody, rdoMailItem.EntryID, Utils.GetRDOMailFrom(rdoMailItem), rdoMailItem.To, rdoMailItem.CC, Utils.GetSentTime(rdoMailItem), subject, "", ref path, ref count_aem, ref retValue);
                            }
                            else
                            {
                                //如果当前邮件不在要导出的邮件列表中并且邮件线程文件已经存在,需要修正count_aem的无问题
                                if (!dictThread.ContainsKey(path))
                                {
                                    // Reads the AEM count from the existing file only when this
                                    // path was not already added in this call.
                                    cemeApiClass.EMEApi_Get_AEM_Count(path, ref count_aem);
                                }
                            }
                        }
                        else
                        {
                            count++;
                            string attachments = Utils.CollectAttachment(rdoMailItem);
                            cemeApiClass.EMEApi_Build_SBM_Export(Utils.GetExcelSaveFolder(false), count == 1 ? 1 : 0, rdoMailItem.HTMLBody, rdoMailItem.EntryID, Utils.GetRDOMailFrom(rdoMailItem), rdoMailItem.To, rdoMailItem.CC, Utils.GetSentTime(rdoMailItem), subject, attachments, ref path, ref count_aem, ref retValue);
                            //如果当前邮件不是线程邮件,不应放在线程列表中
                            if (dictThread.ContainsKey(path))
                            {
                                // Removal followed by the add below replaces an earlier standalone
                                // entry that has the same returned path.
                                dictThread.Remove(path);
                            }
                        }
                        

                        Utils.ThreadInfo threadInfo = new Utils.ThreadInfo();
                        threadInfo.ThreadPath = path;
                        threadInfo.Subject = subject;
                        threadInfo.AEMCount = count_aem;
                        if (!dictThread.ContainsKey(path))
                        {
                            dictThread.Add(path, threadInfo);
                        }

                        rdoMailItem = null;
                        #endregion
                        // Uses the same percentage formula as the other overload: for example,
                        // item 1 of 3 gives 33.3, which is reported as 33.
                        currentProcess = (processNumber / totalNumber) * 100;
                        Utils.ReportProgress(exportBackgroundWorker, System.Convert.ToInt16(currentProcess), subject, Utils.GetMessage("message003") + processNumber.ToString() + "/" + totalNumber.ToString());

                    }
                }
                return dictThread;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region OpenExcel
        /// <summary>
        /// Declares a callback type that takes the worker and a single workbook file name.
        /// </summary>
        private delegate void OpenExcelCallBack(System.ComponentModel.BackgroundWorker worker, string excelFileName);
        #endregion

        #region OpenMutiExcel
        /// <summary>
        /// Declares a callback type that takes the worker and a list of workbook file names,
        /// matching the list built in multi-file export.
        /// </summary>
        private delegate void OpenMutiExcelCallBack(System.ComponentModel.BackgroundWorker worker, System.Collections.ArrayList arrayListExcelFiles);
        #endregion
    }
}
