/*
 * Shows a modal options dialog that reads settings from the current user's registry and Utils
 * helpers into three tabs, and writes them back when OK is pressed. Load runs InitOption with
 * isLoading set, so the change handlers ignore the values it fills in. After that a handler only
 * raises a flag, and several settings are written only when their flag is set, while the export
 * mode, prompt, attachment, format, file type and display order are written on every OK. When
 * opened through MyShowDialog, the form acts as an export prompt: OK also copies the chosen mode,
 * order and format into exportDialogResult, and FormClosed turns any other outcome into Cancel
 * before the caller reads it.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EMEClassLibrary
{
    public class frmOptions : Form
    {
        /// <summary>
        /// Static logger shared by all instances; every catch in this form logs through it before
        /// showing or rethrowing.
        /// </summary>
        private static ILog mlogger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Change flags are raised by the control handlers only after loading has finished.
        /// SaveOption and SaveExportToExcelOptions read mChangedLanguage, enabledAddinChanged,
        /// mSaveExcelFolderChanged, excelOpenFileChanged, excelCellWrapTextChanged and
        /// emailDefaultChanged, and write a setting only when its flag is true. Toggling a box
        /// twice still leaves the flag set, so the current state is written.
        /// </summary>
        private bool mChangedLanguage = false;
        private bool enabledAddinChanged = false;
        private bool excelSaveTypeChanged = false;
        private bool mSaveExcelFolderChanged = false;
        private bool excelOpenFileChanged = false;
        private bool excelCellWrapTextChanged = false;
        private bool emailDefaultChanged = false;
        private bool threadDefaultChanged = false;

        /// <summary>
        /// Culture names split from the "cultureInfo" message, kept so a combo box index can be
        /// mapped back to a culture string when saving.
        /// </summary>
        private string[] arrayCultureInfo;
        /// <summary>
        /// True only while frmOptions_Load runs InitOption, so that filling the controls does not
        /// count as a user change.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Set only by MyShowDialog. It makes Shown open the email method tab and lets ReturnResult
        /// fill exportDialogResult.
        /// </summary>
        private bool isExport = false;

        private Enums.ExportMode exportMode;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TabControl OptionsTabControl;
        private System.Windows.Forms.TabPage tabEmailMethod;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbEmailExportSmart;
        private System.Windows.Forms.RadioButton rbEmailExportManual;
        private System.Windows.Forms.TabPage tabExport;
        private System.Windows.Forms.CheckBox chkWrapText;
        private System.Windows.Forms.Label lblContentDisplayMode;
        private System.Windows.Forms.CheckBox chkOpenFile;
        private System.Windows.Forms.Button btnBrowseSaveFolder;
        private System.Windows.Forms.TextBox txtExcelSaveFolder;
        private System.Windows.Forms.Label lblSaveExcelFolder;
        private ucLine ucLineContentMode;
        private ucLine ucLineSave;
        private System.Windows.Forms.TabPage GeneralTab;
        private ucLine ucLine2;
        private ucLine ucLineLanguage;
        private System.Windows.Forms.ComboBox LanguageComboBox;
        private System.Windows.Forms.CheckBox chkEnabledAddin;
        private System.Windows.Forms.RadioButton rbEmailExportSmartMultifile;
        private System.Windows.Forms.RadioButton rdbxlsType;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton rdbcsvType;
        private System.Windows.Forms.CheckBox chkEmailDefault;
        private ucLine ucLine1;
        private ucLine ucLine3;
        private ucLine ucLine4;
        private System.Windows.Forms.CheckBox chkDownloadAttachment;
        private System.Windows.Forms.Panel panel4;
        private ucLine ucLine5;
        private System.Windows.Forms.CheckBox chkDisplayOrder;
        private System.Windows.Forms.RadioButton rdbOneEmailPerRow;

        /// <summary>
        /// One result object per form instance. ReturnResult sets it to OK, and a failed OK or
        /// FormClosed sets it to Cancel. MyShowDialog hands this same object back to the caller.
        /// </summary>
        private Utils.ExportDialogResult exportDialogResult = new Utils.ExportDialogResult();

        public frmOptions()
        {
            InitializeComponent();
            this.CancelButton = btnCancel;
            this.AcceptButton = btnOK;
            // Cancel ends a modal ShowDialog through its DialogResult. OK closes the dialog itself,
            // and only once the options are saved.
            this.btnCancel.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The culture is set before InitializeComponent because the localized resources are
        /// applied there, and ApplyResources without a culture argument uses the current UI
        /// culture.
        /// </summary>
        public frmOptions(bool SetCurrnetThreadCulture)
        {
            if (SetCurrnetThreadCulture)
            {
                Utils.SetCurrnetThreadCulture();
            }
            InitializeComponent();
            this.CancelButton = btnCancel;
            this.AcceptButton = btnOK;
            this.btnCancel.DialogResult = DialogResult.Cancel;

        }

        public frmOptions(Enums.ExportMode mode)
        {
            InitializeComponent();
            exportMode = mode;
        }

        /// <summary>
        /// Opens the dialog modally as an export prompt and returns the filled result once it
        /// closes. isExport has to be set before ShowDialog, because Load, Shown and OK all run
        /// inside that call and read it.
        /// </summary>
        internal Utils.ExportDialogResult MyShowDialog(string expireInfo)
        {
            isExport = true;

            this.Text = this.Text + " " + expireInfo;

            // The OK button gets a different caption from the message table in export mode; the
            // text itself comes from Utils.
            btnOK.Text = Utils.GetMessage("message018");

            // ShowDialog blocks until the form is closed. FormClosed has already run by then, so
            // the result is either OK or Cancel.
            ShowDialog();

            return exportDialogResult;
        }

        /// <summary>
        /// The order matters: InitExcelType runs after InitEmailExportMethod, so its choice between
        /// rdbxlsType and rdbcsvType replaces the one made from the ExcelFormat value.
        /// </summary>
        private void InitOption()
        {
            try
            {
                InitLanguages();
                chkEnabledAddin.Checked = Utils.GetAddinStatus();
                InitExportToExcel();
                InitEmailExportMethod();

                InitDisplayOrder();

                InitExcelType();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reapplies localized text and layout after a language change, without rebuilding the
        /// form. It covers the general and export tabs, the tab control, the two buttons, the
        /// folder dialog and the form itself ($this).
        /// </summary>
        private void ReloadFormResource()
        {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOptions));
            resources.ApplyResources(this.OptionsTabControl, "OptionsTabControl");
            resources.ApplyResources(this.GeneralTab, "GeneralTab");
            resources.ApplyResources(this.ucLine2, "ucLine2");
            resources.ApplyResources(this.ucLineLanguage, "ucLineLanguage");
            resources.ApplyResources(this.LanguageComboBox, "LanguageComboBox");
            resources.ApplyResources(this.chkEnabledAddin, "chkEnabledAddin");
            resources.ApplyResources(this.tabExport, "tabExport");
            resources.ApplyResources(this.ucLineContentMode, "ucLineContentMode");
            resources.ApplyResources(this.ucLineSave, "ucLineSave");
            resources.ApplyResources(this.chkWrapText, "chkWrapText");
            resources.ApplyResources(this.lblContentDisplayMode, "lblContentDisplayMode");
            resources.ApplyResources(this.chkOpenFile, "chkOpenFile");
            resources.ApplyResources(this.btnBrowseSaveFolder, "btnBrowseSaveFolder");
            resources.ApplyResources(this.txtExcelSaveFolder, "txtExcelSaveFolder");
            resources.ApplyResources(this.lblSaveExcelFolder, "lblSaveExcelFolder");
            resources.ApplyResources(this.btnCancel, "btnCancel");
            resources.ApplyResources(this.btnOK, "btnOK");
            resources.ApplyResources(this.FolderBrowserDialog, "FolderBrowserDialog");
            resources.ApplyResources(this, "$this");
        }

        /// <summary>
        /// Save order: export method and format values first, then the export folder and flags, the
        /// language, the file type, the display order and, if changed, the enabled flag. If one
        /// step throws, the values written by earlier steps stay written and the exception reaches
        /// OKButton_Click. The result of SaveLanguage is not checked.
        /// </summary>
        private void SaveOption()
        {
            try
            {
                SaveEmailExportMethod();

                SaveExportToExcelOptions();

                SaveLanguage();

                SaveExcelType();

                SaveDisplayOrder();
                if (enabledAddinChanged)
                {
                    Utils.SetAddinStatus(chkEnabledAddin.Checked);
                    // The same checkbox value is passed to both status setters.
                    Utils.SetEEMReplyEmailAddinStatus(chkEnabledAddin.Checked);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Pairs the i-th language name with the i-th culture string by position. If the
        /// "cultureInfo" list is shorter than the language list, GetValue throws and the exception
        /// is rethrown to the caller. Example: with two names and a current culture equal to the
        /// second culture entry, SelectedIndex becomes 1. With no match, the cleared combo keeps
        /// SelectedIndex -1.
        /// </summary>
        private void InitLanguages()
        {
            try
            {
                string sLanguages = Utils.GetMessage("language");
                string sCultureInfo = Utils.GetMessage("cultureInfo");

                string[] arrayLanguages = sLanguages.Split(';');
                arrayCultureInfo = sCultureInfo.Split(';');

                string currentCultureInfo = Utils.GetCurrentCultureLanguage();

                int i = 0;

                this.LanguageComboBox.Items.Clear();

                foreach (string sLanguage in arrayLanguages)
                {
                    this.LanguageComboBox.Items.Add(sLanguage);
                    if (currentCultureInfo == arrayCultureInfo.GetValue(i).ToString())
                    {
                        this.LanguageComboBox.SelectedIndex = i;
                    }
                    i += 1;
                }

                // The reset is needed when SaveLanguage calls this after loading. At that point
                // isLoading is false, so setting SelectedIndex above fires the handler and raises
                // the flag again.
                mChangedLanguage = false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false only when a change was flagged but nothing is selected. Otherwise it
        /// stores the culture, applies it to the thread, reloads the form's resources and refills
        /// the combo box so the language names match the new culture.
        /// </summary>
        private bool SaveLanguage()
        {
            try
            {
                if (mChangedLanguage)
                {
                    if (this.LanguageComboBox.SelectedIndex == -1)
                    {
                        return false;
                    }

                    string selectedCultureInfo = arrayCultureInfo.GetValue(this.LanguageComboBox.SelectedIndex).ToString();

                    Utils.SetCurrentCultureLanguage(selectedCultureInfo);

                    Utils.SetCurrnetThreadCulture();
                    
                    ReloadFormResource();
                    InitLanguages();

                }
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// If reading the folder with false throws, the error is logged and the box shows the value
        /// from the call with true instead. Setting the text here fires TextChanged, but isLoading
        /// keeps that from counting as a change.
        /// </summary>
        private void InitExportToExcel()
        {
            try
            {
                txtExcelSaveFolder.Text = Utils.GetExcelSaveFolder(false);
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                txtExcelSaveFolder.Text = Utils.GetExcelSaveFolder(true);
            }

            chkOpenFile.Checked = Utils.GetExcelOpenFileFlag();
            chkWrapText.Checked = Utils.GetExcelCellWrapTextFlag();
        }

        private void InitEmailExportMethod()
        {
            // If the registry read or the Int16 conversion throws, iMode stays 0. In that case, if
            // no export mode equals 0, all four radios below end up unchecked.
            int iMode = 0;
            Enums.ExcelFormat excelFormat = Enums.ExcelFormat.Excel2003;
            try
            {
                // A missing registry value falls back to OneFilePerMail. Values outside the Int16
                // range make Convert throw, which is logged below.
                iMode = Convert.ToInt16(Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "EmailExportMode", (int)Enums.EmailExportMode.OneFilePerMail));
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
            }

            // Each radio is assigned, checked or unchecked, so the designer's default selection is
            // replaced by the stored mode.
            this.rbEmailExportSmart.Checked = (iMode == (int)Enums.EmailExportMode.EmailExportSmart);
            this.rbEmailExportManual.Checked = (iMode == (int)Enums.EmailExportMode.ManualExport);
            this.rbEmailExportSmartMultifile.Checked = (iMode == (int)Enums.EmailExportMode.EmailExportSmartMultiFile);
            this.rdbOneEmailPerRow.Checked = (iMode == (int)Enums.EmailExportMode.OneFilePerMail);

            try
            {
                // A missing value falls back to Excel2007. If the read fails, the Excel2003
                // default set above stays.
                excelFormat = (Enums.ExcelFormat)Convert.ToInt16(Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelFormat", (int)Enums.ExcelFormat.Excel2007));
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
            }

            this.rdbxlsType.Checked = (excelFormat == Enums.ExcelFormat.Excel2003);
            this.rdbcsvType.Checked = (excelFormat == Enums.ExcelFormat.Excel2007);

            this.chkEmailDefault.Checked = Utils.GetEmailExportDefaultFlag();

            this.chkDownloadAttachment.Checked = Utils.IsDownloadAttachment();

        }

        /// <summary>
        /// A checked box means descending order. Ascending or any other stored value leaves it
        /// unchecked.
        /// </summary>
        private void InitDisplayOrder()
        {
            try
            {
                if (Utils.GetDisplayOrder() == Enums.DisplayOrder.Descending)
                {
                    chkDisplayOrder.Checked = true;
                }
                else
                {
                    chkDisplayOrder.Checked = false;
                }
            }
            catch
            {
                throw;
            }
        }

        private void InitExcelType()
        {
            // The stored value is unboxed straight to int with no catch here. A value of another
            // type throws up through InitOption to the Load handler. A missing value defaults to
            // XLS.
            int iEcelType = (int)Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelType", (int)Enums.ExcelType.XLS);
            if (iEcelType == (int)Enums.ExcelType.XLS)
            {
                rdbxlsType.Checked = true;
            }
            else
            {
                rdbcsvType.Checked = true;
            }
        }

        /// <summary>
        /// Written on every save, whether or not the file type radio changed.
        /// </summary>
        private void SaveExcelType()
        {
            if (rdbxlsType.Checked)
            {
                Utils.SetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelType", (int)Enums.ExcelType.XLS);
            }
            else
            {
                Utils.SetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelType", (int)Enums.ExcelType.CSV);
            }
        }

        private void SaveDisplayOrder()
        {
            try
            {
                Utils.SetDisplayOrder(chkDisplayOrder.Checked ? Enums.DisplayOrder.Descending : Enums.DisplayOrder.Ascending);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes only the flagged settings. Any exception is wrapped in a new Exception that keeps
        /// the original as inner exception.
        /// </summary>
        private void SaveExportToExcelOptions()
        {
            try
            {
                if (mSaveExcelFolderChanged)
                {
                    // A trailing backslash is appended, e.g. "C:\Exports" is stored as
                    // "C:\Exports\". An empty or all-blank box makes Substring throw, so OK fails
                    // and the dialog stays open.
                    string sFolder = txtExcelSaveFolder.Text.Trim();
                    if (!sFolder.Substring(sFolder.Length - 1, 1).Equals(@"\"))
                    {
                        txtExcelSaveFolder.Text = sFolder + @"\";
                    }

                    Utils.SetExcelSaveFolder(txtExcelSaveFolder.Text);
                }

                if (excelOpenFileChanged)
                {
                    Utils.SetExcelOpenFileFlag(chkOpenFile.Checked);
                }

                if (excelCellWrapTextChanged)
                {
                    Utils.SetExcelCellWrapTextFlag(chkWrapText.Checked);
                }

                if (emailDefaultChanged)
                {
                    Utils.SetEmailExportDefaultFlag(chkEmailDefault.Checked);
                }
                
            }
            catch (Exception ex)
            {
                throw (new Exception(ex.Message, ex));
            }
        }

        /// <summary>
        /// The mode radios share panel1, so at most one is normally checked, and later checks
        /// override earlier ones. With none checked, 0 is written. The prompt and attachment values
        /// are written on every save, whether or not they changed.
        /// </summary>
        private void SaveEmailExportMethod()
        {
            int iMode = 0;
            if (rbEmailExportSmart.Checked)
            {
                iMode  = (int)Enums.EmailExportMode.EmailExportSmart;
            }
            if (rbEmailExportManual.Checked)
            {
                iMode  = (int)Enums.EmailExportMode.ManualExport;
            }
            if (rbEmailExportSmartMultifile.Checked)
            {
                iMode = (int)Enums.EmailExportMode.EmailExportSmartMultiFile;
            }
            if (rdbOneEmailPerRow.Checked)
            {
                iMode = (int)Enums.EmailExportMode.OneFilePerMail;
            }

            Utils.SetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "EmailExportMode", iMode);
            Utils.SetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "EmailExportPrompt", chkEmailDefault.Checked);
            Utils.SetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "Download Attachment", chkDownloadAttachment.Checked);
            Enums.ExcelFormat excelFormat;
            if (rdbxlsType.Checked)
            {
                excelFormat = Enums.ExcelFormat.Excel2003;
            }
            else
            {
                excelFormat = Enums.ExcelFormat.Excel2007;
            }

            // The format is stored as an Int16. ReturnResult later reads it back from the
            // registry, not from the radios.
            Utils.SetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelFormat", Convert.ToInt16(excelFormat));

        }

        /// <summary>
        /// If InitOption throws, the error is logged and shown, and the form still opens with
        /// whatever values were filled in before the failure.
        /// </summary>
        private void frmOptions_Load(object sender, EventArgs e)
        {
            try
            {
                isLoading = true;
                InitOption();
                isLoading = false;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// SaveOption must come before ReturnResult, because ReturnResult reads the ExcelFormat
        /// value that SaveOption has just written. The form is closed only after both succeed.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveOption();

                ReturnResult();

                this.Close();
            }
            catch (Exception ex)
            {
                // Mark the export result as cancelled so a failed save is never returned as OK; a
                // later successful OK overwrites it. The dialog stays open, so the user can
                // correct the value and press OK again.
                exportDialogResult.DialogResult = DialogResult.Cancel;
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Does nothing for a plain options dialog. In export mode it copies the mode radios, the
        /// display order and the stored Excel format into exportDialogResult and marks it OK. A
        /// failure marks it Cancel and rethrows to OKButton_Click.
        /// </summary>
        private void ReturnResult()
        {
            try
            {
                if (!isExport)
                {
                    return;
                }

                int iMode = 0;
                if (rbEmailExportSmart.Checked)
                {
                    iMode = (int)Enums.EmailExportMode.EmailExportSmart;
                }
                if (rbEmailExportManual.Checked)
                {
                    iMode = (int)Enums.EmailExportMode.ManualExport;
                }
                if (rbEmailExportSmartMultifile.Checked)
                {
                    iMode = (int)Enums.EmailExportMode.EmailExportSmartMultiFile;
                }
                if (rdbOneEmailPerRow.Checked)
                {
                    iMode = (int)Enums.EmailExportMode.OneFilePerMail;
                }

                exportDialogResult.ExportMode = iMode;

                exportDialogResult.Order = chkDisplayOrder.Checked ? Enums.DisplayOrder.Descending : Enums.DisplayOrder.Ascending;

                try
                {
                    // If this read fails, the error is only logged, ExcelFormat keeps its earlier
                    // value and the result is still marked OK.
                    exportDialogResult.ExcelFormat = (Enums.ExcelFormat)Convert.ToInt16(Utils.GetCurrentUserRegisterValue(@"Software\ZenmeNex\ELMExportPro", "ExcelFormat", (int)Enums.ExcelFormat.Excel2007));
                }
                catch (Exception ex)
                {
                    mlogger.Error(ex.Message, ex);
                }

                exportDialogResult.DialogResult = DialogResult.OK;

            }
            catch (Exception ex)
            {
                exportDialogResult.DialogResult = DialogResult.Cancel;
                throw ex;
            }
        }

        /// <summary>
        /// Closing here leads to FormClosed, which marks the export result Cancel unless OK had
        /// already succeeded.
        /// </summary>
        private void CancelFormButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// The combo is a drop-down list, so this fires only for picks from the list, or from code
        /// that sets SelectedIndex.
        /// </summary>
        private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                mChangedLanguage = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void chkEnabledAddin_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }
                enabledAddinChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// The text box is rewritten from SelectedPath whatever the dialog returns, with a trailing
        /// backslash added when missing. The assignment fires TextChanged, which flags the folder
        /// for saving. An empty SelectedPath makes Substring throw, which is logged and shown.
        /// </summary>
        private void btnBrowseSaveFolder_Click(object sender, EventArgs e)
        {
            try
            {
                FolderBrowserDialog.SelectedPath = txtExcelSaveFolder.Text;
                FolderBrowserDialog.ShowNewFolderButton = true;
                FolderBrowserDialog.Description = Utils.GetMessage("messageSelectFolder");
                FolderBrowserDialog.ShowDialog();

                if (!FolderBrowserDialog.SelectedPath.Substring(FolderBrowserDialog.SelectedPath.Length - 1, 1).Equals(@"\"))
                {
                    txtExcelSaveFolder.Text = FolderBrowserDialog.SelectedPath + @"\";
                }
                else
                {
                    txtExcelSaveFolder.Text = FolderBrowserDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void ddlSaveAsType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                excelSaveTypeChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void txtExcelSaveFolder_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                mSaveExcelFolderChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void chkOpenFile_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                excelOpenFileChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Probes the stored export folder. If reading it throws, the user is warned and focus
        /// moves to the folder box. In export mode the email method tab is brought to the front.
        /// </summary>
        private void frmOptions_Shown(object sender, EventArgs e)
        {
            try
            {
                string dir = "";
                try
                {
                    dir = Utils.GetExcelSaveFolder(false);

                    if (!isExport)
                    {
                        return;
                    }

                    this.OptionsTabControl.SelectTab(this.tabEmailMethod);
                }
                catch (Exception ex)
                {
                    mlogger.Error(ex.Message, ex);
                    System.Windows.Forms.MessageBox.Show(Utils.GetMessage("message001"), Utils.GetMessage("warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    txtExcelSaveFolder.Focus();
                }
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void chkWrapText_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                excelCellWrapTextChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void chkEmailDefault_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                emailDefaultChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        private void chkThreadDefault_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                threadDefaultChanged = true;
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Closing by Cancel, the title bar or a failed OK all end here with Cancel, so
        /// MyShowDialog never returns an unset result.
        /// </summary>
        private void frmOptions_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (exportDialogResult.DialogResult != DialogResult.OK)
                {
                    exportDialogResult.DialogResult = DialogResult.Cancel;
                }
            }
            catch (Exception ex)
            {
                mlogger.Error(ex.Message, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three tabs: email method, export and general. panel1 groups the four export
        /// mode radios and panel2 the two file type radios, so each group is mutually exclusive.
        /// The Checked defaults set here are replaced by InitOption during Load.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOptions));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.panel3 = new System.Windows.Forms.Panel();
            this.OptionsTabControl = new System.Windows.Forms.TabControl();
            this.tabEmailMethod = new System.Windows.Forms.TabPage();
            this.ucLine5 = new ucLine();
            this.panel4 = new System.Windows.Forms.Panel();
            this.chkDisplayOrder = new System.Windows.Forms.CheckBox();
            this.ucLine4 = new ucLine();
            this.ucLine3 = new ucLine();
            this.ucLine1 = new ucLine();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rdbxlsType = new System.Windows.Forms.RadioButton();
            this.rdbcsvType = new System.Windows.Forms.RadioButton();
            this.chkOpenFile = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rdbOneEmailPerRow = new System.Windows.Forms.RadioButton();
            this.chkDownloadAttachment = new System.Windows.Forms.CheckBox();
            this.rbEmailExportSmartMultifile = new System.Windows.Forms.RadioButton();
            this.rbEmailExportSmart = new System.Windows.Forms.RadioButton();
            this.rbEmailExportManual = new System.Windows.Forms.RadioButton();
            this.chkEmailDefault = new System.Windows.Forms.CheckBox();
            this.tabExport = new System.Windows.Forms.TabPage();
            this.chkWrapText = new System.Windows.Forms.CheckBox();
            this.lblContentDisplayMode = new System.Windows.Forms.Label();
            this.btnBrowseSaveFolder = new System.Windows.Forms.Button();
            this.txtExcelSaveFolder = new System.Windows.Forms.TextBox();
            this.lblSaveExcelFolder = new System.Windows.Forms.Label();
            this.ucLineContentMode = new ucLine();
            this.ucLineSave = new ucLine();
            this.GeneralTab = new System.Windows.Forms.TabPage();
            this.ucLine2 = new ucLine();
            this.ucLineLanguage = new ucLine();
            this.LanguageComboBox = new System.Windows.Forms.ComboBox();
            this.chkEnabledAddin = new System.Windows.Forms.CheckBox();
            this.panel3.SuspendLayout();
            this.OptionsTabControl.SuspendLayout();
            this.tabEmailMethod.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabExport.SuspendLayout();
            this.GeneralTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.CancelFormButton_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.OptionsTabControl);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // OptionsTabControl
            // 
            this.OptionsTabControl.Controls.Add(this.tabEmailMethod);
            this.OptionsTabControl.Controls.Add(this.tabExport);
            this.OptionsTabControl.Controls.Add(this.GeneralTab);
            resources.ApplyResources(this.OptionsTabControl, "OptionsTabControl");
            this.OptionsTabControl.Name = "OptionsTabControl";
            this.OptionsTabControl.SelectedIndex = 0;
            // 
            // tabEmailMethod
            // 
            this.tabEmailMethod.Controls.Add(this.ucLine5);
            this.tabEmailMethod.Controls.Add(this.panel4);
            this.tabEmailMethod.Controls.Add(this.ucLine4);
            this.tabEmailMethod.Controls.Add(this.ucLine3);
            this.tabEmailMethod.Controls.Add(this.ucLine1);
            this.tabEmailMethod.Controls.Add(this.panel2);
            this.tabEmailMethod.Controls.Add(this.chkOpenFile);
            this.tabEmailMethod.Controls.Add(this.panel1);
            this.tabEmailMethod.Controls.Add(this.chkEmailDefault);
            resources.ApplyResources(this.tabEmailMethod, "tabEmailMethod");
            this.tabEmailMethod.Name = "tabEmailMethod";
            this.tabEmailMethod.UseVisualStyleBackColor = true;
            // 
            // ucLine5
            // 
            resources.ApplyResources(this.ucLine5, "ucLine5");
            this.ucLine5.Name = "ucLine5";
            this.ucLine5.TabStop = false;
            this.ucLine5.TextBold = false;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.chkDisplayOrder);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // chkDisplayOrder
            // 
            resources.ApplyResources(this.chkDisplayOrder, "chkDisplayOrder");
            this.chkDisplayOrder.Checked = true;
            this.chkDisplayOrder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDisplayOrder.Name = "chkDisplayOrder";
            this.chkDisplayOrder.UseVisualStyleBackColor = true;
            // 
            // ucLine4
            // 
            resources.ApplyResources(this.ucLine4, "ucLine4");
            this.ucLine4.Name = "ucLine4";
            this.ucLine4.TabStop = false;
            this.ucLine4.TextBold = false;
            // 
            // ucLine3
            // 
            resources.ApplyResources(this.ucLine3, "ucLine3");
            this.ucLine3.Name = "ucLine3";
            this.ucLine3.TabStop = false;
            this.ucLine3.TextBold = false;
            // 
            // ucLine1
            // 
            resources.ApplyResources(this.ucLine1, "ucLine1");
            this.ucLine1.Name = "ucLine1";
            this.ucLine1.TabStop = false;
            this.ucLine1.TextBold = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rdbxlsType);
            this.panel2.Controls.Add(this.rdbcsvType);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // rdbxlsType
            // 
            resources.ApplyResources(this.rdbxlsType, "rdbxlsType");
            this.rdbxlsType.Name = "rdbxlsType";
            this.rdbxlsType.UseVisualStyleBackColor = true;
            // 
            // rdbcsvType
            // 
            resources.ApplyResources(this.rdbcsvType, "rdbcsvType");
            this.rdbcsvType.Checked = true;
            this.rdbcsvType.Name = "rdbcsvType";
            this.rdbcsvType.TabStop = true;
            this.rdbcsvType.UseVisualStyleBackColor = true;
            // 
            // chkOpenFile
            // 
            resources.ApplyResources(this.chkOpenFile, "chkOpenFile");
            this.chkOpenFile.Checked = true;
            this.chkOpenFile.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOpenFile.Name = "chkOpenFile";
            this.chkOpenFile.UseVisualStyleBackColor = true;
            this.chkOpenFile.CheckedChanged += new System.EventHandler(this.chkOpenFile_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rdbOneEmailPerRow);
            this.panel1.Controls.Add(this.chkDownloadAttachment);
            this.panel1.Controls.Add(this.rbEmailExportSmartMultifile);
            this.panel1.Controls.Add(this.rbEmailExportSmart);
            this.panel1.Controls.Add(this.rbEmailExportManual);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // rdbOneEmailPerRow
            // 
            resources.ApplyResources(this.rdbOneEmailPerRow, "rdbOneEmailPerRow");
            this.rdbOneEmailPerRow.Name = "rdbOneEmailPerRow";
            this.rdbOneEmailPerRow.UseVisualStyleBackColor = true;
            // 
            // chkDownloadAttachment
            // 
            resources.ApplyResources(this.chkDownloadAttachment, "chkDownloadAttachment");
            this.chkDownloadAttachment.Name = "chkDownloadAttachment";
            this.chkDownloadAttachment.UseVisualStyleBackColor = true;
            // 
            // rbEmailExportSmartMultifile
            // 
            resources.ApplyResources(this.rbEmailExportSmartMultifile, "rbEmailExportSmartMultifile");
            this.rbEmailExportSmartMultifile.Name = "rbEmailExportSmartMultifile";
            this.rbEmailExportSmartMultifile.UseVisualStyleBackColor = true;
            // 
            // rbEmailExportSmart
            // 
            resources.ApplyResources(this.rbEmailExportSmart, "rbEmailExportSmart");
            this.rbEmailExportSmart.Checked = true;
            this.rbEmailExportSmart.Name = "rbEmailExportSmart";
            this.rbEmailExportSmart.TabStop = true;
            this.rbEmailExportSmart.UseVisualStyleBackColor = true;
            // 
            // rbEmailExportManual
            // 
            resources.ApplyResources(this.rbEmailExportManual, "rbEmailExportManual");
            this.rbEmailExportManual.Name = "rbEmailExportManual";
            this.rbEmailExportManual.UseVisualStyleBackColor = true;
            // 
            // chkEmailDefault
            // 
            resources.ApplyResources(this.chkEmailDefault, "chkEmailDefault");
            this.chkEmailDefault.Name = "chkEmailDefault";
            this.chkEmailDefault.UseVisualStyleBackColor = true;
            this.chkEmailDefault.CheckedChanged += new System.EventHandler(this.chkEmailDefault_CheckedChanged);
            // 
            // tabExport
            // 
            this.tabExport.Controls.Add(this.chkWrapText);
            this.tabExport.Controls.Add(this.lblContentDisplayMode);
            this.tabExport.Controls.Add(this.btnBrowseSaveFolder);
            this.tabExport.Controls.Add(this.txtExcelSaveFolder);
            this.tabExport.Controls.Add(this.lblSaveExcelFolder);
            this.tabExport.Controls.Add(this.ucLineContentMode);
            this.tabExport.Controls.Add(this.ucLineSave);
            resources.ApplyResources(this.tabExport, "tabExport");
            this.tabExport.Name = "tabExport";
            this.tabExport.UseVisualStyleBackColor = true;
            // 
            // chkWrapText
            // 
            resources.ApplyResources(this.chkWrapText, "chkWrapText");
            this.chkWrapText.Checked = true;
            this.chkWrapText.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkWrapText.Name = "chkWrapText";
            this.chkWrapText.UseVisualStyleBackColor = true;
            this.chkWrapText.CheckedChanged += new System.EventHandler(this.chkWrapText_CheckedChanged);
            // 
            // lblContentDisplayMode
            // 
            resources.ApplyResources(this.lblContentDisplayMode, "lblContentDisplayMode");
            this.lblContentDisplayMode.Name = "lblContentDisplayMode";
            // 
            // btnBrowseSaveFolder
            // 
            resources.ApplyResources(this.btnBrowseSaveFolder, "btnBrowseSaveFolder");
            this.btnBrowseSaveFolder.Name = "btnBrowseSaveFolder";
            this.btnBrowseSaveFolder.UseVisualStyleBackColor = true;
            this.btnBrowseSaveFolder.Click += new System.EventHandler(this.btnBrowseSaveFolder_Click);
            // 
            // txtExcelSaveFolder
            // 
            resources.ApplyResources(this.txtExcelSaveFolder, "txtExcelSaveFolder");
            this.txtExcelSaveFolder.Name = "txtExcelSaveFolder";
            this.txtExcelSaveFolder.TextChanged += new System.EventHandler(this.txtExcelSaveFolder_TextChanged);
            // 
            // lblSaveExcelFolder
            // 
            resources.ApplyResources(this.lblSaveExcelFolder, "lblSaveExcelFolder");
            this.lblSaveExcelFolder.Name = "lblSaveExcelFolder";
            // 
            // ucLineContentMode
            // 
            resources.ApplyResources(this.ucLineContentMode, "ucLineContentMode");
            this.ucLineContentMode.Name = "ucLineContentMode";
            this.ucLineContentMode.TabStop = false;
            this.ucLineContentMode.TextBold = false;
            // 
            // ucLineSave
            // 
            resources.ApplyResources(this.ucLineSave, "ucLineSave");
            this.ucLineSave.Name = "ucLineSave";
            this.ucLineSave.TabStop = false;
            this.ucLineSave.TextBold = false;
            // 
            // GeneralTab
            // 
            this.GeneralTab.Controls.Add(this.ucLine2);
            this.GeneralTab.Controls.Add(this.ucLineLanguage);
            this.GeneralTab.Controls.Add(this.LanguageComboBox);
            this.GeneralTab.Controls.Add(this.chkEnabledAddin);
            resources.ApplyResources(this.GeneralTab, "GeneralTab");
            this.GeneralTab.Name = "GeneralTab";
            this.GeneralTab.UseVisualStyleBackColor = true;
            // 
            // ucLine2
            // 
            resources.ApplyResources(this.ucLine2, "ucLine2");
            this.ucLine2.Name = "ucLine2";
            this.ucLine2.TabStop = false;
            this.ucLine2.TextBold = false;
            // 
            // ucLineLanguage
            // 
            resources.ApplyResources(this.ucLineLanguage, "ucLineLanguage");
            this.ucLineLanguage.Name = "ucLineLanguage";
            this.ucLineLanguage.TabStop = false;
            this.ucLineLanguage.TextBold = false;
            // 
            // LanguageComboBox
            // 
            this.LanguageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LanguageComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.LanguageComboBox, "LanguageComboBox");
            this.LanguageComboBox.Name = "LanguageComboBox";
            this.LanguageComboBox.SelectedIndexChanged += new System.EventHandler(this.LanguageComboBox_SelectedIndexChanged);
            // 
            // chkEnabledAddin
            // 
            resources.ApplyResources(this.chkEnabledAddin, "chkEnabledAddin");
            this.chkEnabledAddin.Checked = true;
            this.chkEnabledAddin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkEnabledAddin.Name = "chkEnabledAddin";
            this.chkEnabledAddin.UseVisualStyleBackColor = true;
            this.chkEnabledAddin.CheckedChanged += new System.EventHandler(this.chkEnabledAddin_CheckedChanged);
            // 
            // frmOptions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmOptions";
            this.Load += new System.EventHandler(this.frmOptions_Load);
            this.Shown += new System.EventHandler(this.frmOptions_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmOptions_FormClosed);
            this.panel3.ResumeLayout(false);
            this.OptionsTabControl.ResumeLayout(false);
            this.tabEmailMethod.ResumeLayout(false);
            this.tabEmailMethod.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabExport.ResumeLayout(false);
            this.tabExport.PerformLayout();
            this.GeneralTab.ResumeLayout(false);
            this.GeneralTab.PerformLayout();
            this.ResumeLayout(false);
        }

    }
}
