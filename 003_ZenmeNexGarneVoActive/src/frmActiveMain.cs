/*
 * Runs a four-step product activation wizard. Step 1 takes a 25-character serial typed or pasted
 * across five 5-character boxes and checks it with the remote ActiveService. Step 2 asks whether
 * the user wants to register, step 3 collects contact details and submits them, and step 4 is the
 * completion panel. The mStemp counter chooses which step btnNext_Click validates and which panel
 * it then shows, and btnSkip_Click jumps straight to step 4. Activation is recorded by storing an
 * MD5 hash of edition, assembly major version and MAC address under the current user's registry
 * key, and CheckIsActive recomputes that hash to compare.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Management;
using System.Text.RegularExpressions;

namespace ZenmeNex.GarneVo.Active
{
    public partial class frmActiveMain : Form
    {
        /// <summary>
        /// Value names under the key in mstrActiveRegKey: Code holds the activation hash,
        /// GoogleAppURL the URL fetched for edition "ERL", and each delay flag reads "0" until its
        /// extension serial has been used once, after which it is "1".
        /// </summary>
        private const string REG_ITEM_REGCODE = "Code";
        private const string REG_ITEM_GOOGLE_APP_URL = "GoogleAppURL";
        private const string REG_ITEM_EXPIREDDATEDELAY1 = "ExpiredDateDelay1";
        private const string REG_ITEM_EXPIREDDATEDELAY2 = "ExpiredDateDelay2";

        //初始為--啟用--步驟1
        private int mStemp = 1;

        /// <summary>
        /// Built from the five boxes in step 1 and reused by the activation and registration
        /// service calls in later steps.
        /// </summary>
        private string serialNo ="";

        /// <summary>
        /// While set, txtSerialNo_TextChanged returns at once; that handler also clears the flag in
        /// its finally block.
        /// </summary>
        private bool isCopy = false;

        /// <summary>
        /// Cached major version of the product assembly; 0 means not read yet, so GetVersion
        /// retries on every call until it reads a nonzero value.
        /// </summary>
        private int version = 0;
        private string mstrProductDLL;
        private string mstrProductEdition;
        private string mstrActiveRegKey;

        /// <summary>
        /// The three arguments feed every hash, service call and registry access, so they must be
        /// set before any step runs.
        /// </summary>
        public frmActiveMain(string ProductDLL, string ProductEdition, string ActiveRegKey)
        {
            InitializeComponent();

            //CancelButton設定
            CancelButton = this.CancelFormButton;
            // Cancel as DialogResult makes ShowDialog return Cancel when this button closes the
            // dialog.
            this.CancelFormButton.DialogResult = DialogResult.Cancel;

            mstrProductDLL = ProductDLL;
            mstrProductEdition = ProductEdition;
            mstrActiveRegKey = ActiveRegKey;
        }

        /// <summary>
        /// Leaves the product DLL path, edition and registry key null; GetVersion then returns 0
        /// because File.Exists is false for a null path.
        /// </summary>
        public frmActiveMain()
        {
            InitializeComponent();

            //CancelButton設定
            CancelButton = this.CancelFormButton;
            this.CancelFormButton.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// When the stored hash already matches this machine, shows the already-active message and
        /// closes instead of opening the wizard; otherwise the wizard runs modally.
        /// </summary>
        public void ShowActivation()
        {
            if (CheckIsActive())
            {
                MessageBox.Show(Utils.GetMessage("60096"), 
                                Utils.GetMessage("60097"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Asterisk);

                Close();
            }
            else
                this.ShowDialog();
        }

        private void frmActiveMain_Load(object sender, EventArgs e)
        {
            try
            {                
                // Resource texts use "##" as a line-break marker and "$$" as an eight-space
                // indent, expanded here at load time.
                this.Label1.Text = this.Label1.Text.Replace("##", "\r\n");
                this.Label14.Text = this.Label14.Text.Replace("##", "\r\n").Replace("$$", "        ");

                // Skip only appears on step 3, and Next stays disabled until every serial box
                // holds five characters.
                this.btnSkip.Visible = false;
                this.btnNext.Enabled = false;
            }
            catch (Exception ex) 
            {
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Shared by all five serial boxes: a full box moves focus to the next one, and when all
        /// five are full, Next is enabled and focused. Example: typing the fifth character into box
        /// 2 while box 3 is empty moves focus to box 3.
        /// </summary>
        private void txtSerialNo_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if(isCopy)
                    return;

                TextBox txtbox = sender as TextBox;

                // Any box shorter than five characters disables Next, so deleting one character
                // after completion disables it again.
                if(txtbox.Text.Length < 5)
                {
                    btnNext.Enabled = false;
                    return;
                }

                if (txtSerialNo1.Text.Length == 5
                    && txtSerialNo2.Text.Length == 5
                    && txtSerialNo3.Text.Length == 5
                    && txtSerialNo4.Text.Length == 5
                    && txtSerialNo5.Text.Length == 5)
                {
                    btnNext.Enabled = true;
                    btnNext.Focus();
                }
                else
                {
                    // The fifth box has no successor, so a full box 5 with another box incomplete
                    // leaves focus where it is.
                    if (txtbox != null)
                    {
                        if (txtbox == txtSerialNo1)
                        {
                            txtSerialNo2.Focus();
                        }
                        else if (txtbox == txtSerialNo2)
                        {
                            txtSerialNo3.Focus();
                        }
                        else if (txtbox == txtSerialNo3)
                        {
                            txtSerialNo4.Focus();
                        }
                        else if (txtbox == txtSerialNo4)
                        {
                            txtSerialNo5.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ShowError(ex);
            }
            finally
            { 
                isCopy = false;
            }
        }

        /// <summary>
        /// Wired to DoubleClick, so double-clicking a box selects its whole text for overwriting.
        /// </summary>
        private void txtSerialNo_Click(object sender, EventArgs e)
        {
            try
            {
                TextBox txtbox = sender as TextBox;

                txtbox.SelectAll();
            }
            catch (Exception ex)
            {
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Queries WMI network adapter configurations and returns the MAC of the first one whose
        /// IPEnabled is True, or an empty string if none is. The result depends on which adapter
        /// comes first, and it is part of the activation hash.
        /// </summary>
        private string GetMacAddress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (mo["IPEnabled"].ToString() == "True")
                {
                    return mo["MacAddress"].ToString();
                }
            }
            return "";
        }


        private int GetVersion()
        {
            if (this.version == 0)
            {
                string filename = mstrProductDLL;

                if (File.Exists(filename))
                {
                    System.Reflection.AssemblyName assembly = System.Reflection.AssemblyName.GetAssemblyName(filename);

                    if (assembly != null)
                       this.version = assembly.Version.Major;
                }
            }

            return version;
        }

        /// <summary>
        /// Returns the edition string given to the constructor; it goes into the hash and every
        /// service call.
        /// </summary>
        private string GetEdition()
        {
            string pe = mstrProductEdition;

            return pe;
        }

        /// <summary>
        /// Checks the serial in a fixed order. One fixed serial returns true without contacting the
        /// service. Two others each grant a one-time extension by turning their delay flag from "0"
        /// to "1" and showing message 60072 with 30 or 60 put in place of {0}. Once a flag is
        /// already "1", message 60071 is shown instead. Both of those serials dispose the form and
        /// return false. Any other serial goes to CheckSerialNo together with the MAC address,
        /// version and edition.
        /// </summary>
        private bool CheckStep1(string serialNo)
        {
            try
            {
                if(serialNo.Equals("6C8002B1F3903F92FC077E0CA")) 
                    return true;

                string strKey = mstrActiveRegKey;

                if(serialNo.Equals("5AA713430B7C4EAFA1C957997"))
                {
                    if(Utils.GetStrRegVal(Registry.CurrentUser, strKey, REG_ITEM_EXPIREDDATEDELAY1, "0").Equals("0")) 
                    {
                        Utils.SetRegVal(Registry.CurrentUser, strKey, REG_ITEM_EXPIREDDATEDELAY1, "1");
                        MessageBox.Show(Utils.GetMessage("60072").Replace("{0}", "30"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(Utils.GetMessage("60071"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }

                    // Disposing here closes the wizard while btnNext_Click is still on the stack;
                    // returning false makes that caller return before it touches any panel.
                    this.Dispose();

                    return false;
                }
                
                if(serialNo.Equals("D7C2DAC8A135465AB4980FFA7"))
                {
                    if(Utils.GetStrRegVal(Registry.CurrentUser, strKey, REG_ITEM_EXPIREDDATEDELAY2, "0").Equals("0")) 
                    {
                        Utils.SetRegVal(Registry.CurrentUser, strKey, REG_ITEM_EXPIREDDATEDELAY2, "1");
                        MessageBox.Show(Utils.GetMessage("60072").Replace("{0}", "60"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(Utils.GetMessage("60071"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }

                    this.Dispose();

                    return false;
                }

                ActiveService.Service svr = new ActiveService.Service();

                int iret = svr.CheckSerialNo(serialNo, GetMacAddress(), GetVersion(), GetEdition());

                // Only SUCCESS passes; KEYUSED, NOBODY and NOEDITION each show their own message,
                // and any other return code falls through to false with no message.
                if (iret == (int)Constants.CheckSerialnoReturn.SUCCESS)
                {
                    return true;
                }
                else if (iret == (int)Constants.CheckSerialnoReturn.KEYUSED)
                {
                    MessageBox.Show(Utils.GetMessage("60073"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (iret == (int)Constants.CheckSerialnoReturn.NOBODY)
                {
                    MessageBox.Show(Utils.GetMessage("60074"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (iret == (int)Constants.CheckSerialnoReturn.NOEDITION)
                {
                    MessageBox.Show(Utils.GetMessage("60098"), Utils.GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True when Yes is selected, which the designer makes the default, so step 2 leads to the
        /// contact form unless No is chosen.
        /// </summary>
        private bool CheckRegistration()
        {
            try
            {
                if (this.radioButtonYes.Checked == true)
                    return true;
                else
                    return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// First name, last name and email are required and checked in that order; the first
        /// failure shows its message, focuses that box and returns false. Organization, phone and
        /// URL are optional.
        /// </summary>
        private bool CheckForm()
        {
            try
            {
                if (this.txtFirstName.Text.Trim().Equals(string.Empty))
                { 
                    MessageBox.Show(Utils.GetMessage("60075"), 
                                    Utils.GetMessage("60036"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    txtFirstName.Focus();
                    return false;
                }

                if (this.txtLastName.Text.Trim().Equals(string.Empty))
                { 
                    MessageBox.Show(Utils.GetMessage("60076"), 
                                    Utils.GetMessage("60036"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    txtLastName.Focus();
                    return false;
                }

                if (this.txtEmail.Text.Trim().Equals(string.Empty))
                { 
                    MessageBox.Show(Utils.GetMessage("60079"), 
                                    Utils.GetMessage("60036"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    txtEmail.Focus();
                    return false;
                }

                if (!Regex.IsMatch(this.txtEmail.Text.Trim(), @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
                { 
                    MessageBox.Show(Utils.GetMessage("60080"), 
                                    Utils.GetMessage("60036"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    txtEmail.Focus();
                    return false;
                }
                
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the trimmed contact fields with the serial from step 1 and the machine identity,
        /// using empty strings for the unused positions, and returns the service's bool.
        /// </summary>
        private bool SubmitForm()
        {
            try
            {
                string firstname = txtFirstName.Text.Trim();
                string lastname = txtLastName.Text.Trim();
                string organization = txtOrganization.Text.Trim();
                string phone = txtTelelphone.Text.Trim();
                string email = txtEmail.Text.Trim();
                string url = txtUrl.Text.Trim();                

                ActiveService.Service svr = new ActiveService.Service();

                return svr.Registration(
                                serialNo ,
                                firstname ,
                                lastname ,
                                organization ,
                                string.Empty ,//address1 ,
                                string.Empty ,//address2 ,
                                phone ,
                                email ,
                                url ,
                                string.Empty ,
                                string.Empty ,
                                string.Empty ,
                                string.Empty ,
                                string.Empty ,
                                GetMacAddress(),
                                GetVersion(),
                                GetEdition()
                                );
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Works in two phases: the first switch validates the current step, where a return keeps
        /// the wizard on that step and a break goes on. Then mStemp is advanced and the second
        /// switch shows the matching panel.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                switch (mStemp)
                { 
                    case 1:
                        serialNo = this.txtSerialNo1.Text + 
                                   this.txtSerialNo2.Text + 
                                   this.txtSerialNo3.Text + 
                                   this.txtSerialNo4.Text + 
                                   this.txtSerialNo5.Text;

                        
                        if (!CheckStep1(serialNo))
                            return;

                        if(!SetGoogleAppURL())
                            return;

                        break;
                    // Choosing No activates at once and bumps mStemp an extra time, so the shared
                    // increment goes from 2 to 4 and skips the form. Choosing Yes goes from 2 to
                    // 3.
                    case 2:
                        if (!CheckRegistration()) 
                        {
                            SetActive();

                            mStemp++;
                        }
                        break;
                    // Activation is written before submission, so when SubmitForm returns false
                    // the machine is already activated but the wizard stays on step 3.
                    case 3:
                        if (!CheckForm()) 
                        {
                            return;
                        }

                        SetActive();

                        if(!SubmitForm())
                            return;

                        break;
                    // After Close the shared increment still runs and moves mStemp to 5, which no
                    // panel case matches.
                    case 4:
                        Close();

                        break;

                }

                //檢查換試用key                
                if (serialNo.Equals("6C8002B1F3903F92FC077E0CA") && mStemp == 1)
                {
                    // This serial goes straight to step 4 and writes the local hash without
                    // calling ActiveSerialNo on the service.
                    mStemp = 4;
                    SetActiveReg();
                }
                else
                    mStemp++;


                switch (mStemp)
                { 
                    case 1:                        
                        Step1.Visible = true;
                        Step2.Visible = false;
                        Step3.Visible = false;
                        Step4.Visible = false;
                        break;
                    case 2:
                        Step1.Visible = false;
                        Step2.Visible = true;
                        Step3.Visible = false;
                        Step4.Visible = false;
                        break;
                    case 3:
                        Step1.Visible = false;
                        Step2.Visible = false;
                        Step3.Visible = true;
                        Step4.Visible = false;
                        // Skip is offered only on the contact form, as the way to finish without
                        // registering.
                        btnSkip.Visible = true;
                        txtFirstName.Focus();
                        break;
                    case 4:
                        Step1.Visible = false;
                        Step2.Visible = false;
                        Step3.Visible = false;
                        Step4.Visible = true;
                        btnSkip.Visible = false;
                        // On the final step, Next becomes the finishing button and takes the place
                        // of the hidden Cancel button.
                        btnNext.Text = Utils.GetMessage("60011");
                        btnNext.Left = CancelFormButton.Left;
                        CancelFormButton.Visible = false;
                        break;

                }               

            }
            catch(Exception ex)
            {
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Stores the machine hash under Code, which is the value CheckIsActive later compares.
        /// </summary>
        private void SetActiveReg()
        {
            string strKey = mstrActiveRegKey;

            string info = GenActiveInfo();

            Utils.SetRegVal(Registry.CurrentUser, strKey, REG_ITEM_REGCODE, info);                
        }

        /// <summary>
        /// Only edition "ERL" asks the service for a URL, and only a non-empty one is stored; it
        /// returns true in every case that completes, so step 1 never stops here.
        /// </summary>
        private bool SetGoogleAppURL()
        {
            if(this.mstrProductEdition != "ERL")
                return true;

            ActiveService.Service svr = new ActiveService.Service();

            string url = svr.GetERMGoogleAppURL(serialNo);

            if(url.Length > 0)
            {
                string strKey = mstrActiveRegKey;

                Utils.SetRegVal(Registry.CurrentUser, strKey, REG_ITEM_GOOGLE_APP_URL, url);
            }

            return true;
        }

        /// <summary>
        /// Recomputes the hash and compares it with the stored value; a missing value reads as an
        /// empty string. Changing the edition, the assembly major version or the first IP-enabled
        /// MAC makes the check fail.
        /// </summary>
        internal bool CheckIsActive()
        {
            string strKey = mstrActiveRegKey;

            string info = Utils.GetStrRegVal(Registry.CurrentUser, strKey, REG_ITEM_REGCODE, "");

            string GenInfo = GenActiveInfo();

            return GenInfo == info;
        }

        /// <summary>
        /// Joins edition, "V", version, "M" and MAC before hashing; edition "ERL", version 3 and
        /// MAC "AA:BB:CC:DD:EE:FF" give "ERLV3MAA:BB:CC:DD:EE:FF".
        /// </summary>
        private string GenActiveInfo()
        {
            string pe = GetEdition(); 
            // This local shadows the field, but GetVersion still fills the field's cache.
            int version = GetVersion();
            string mac = GetMacAddress();

            string tmp = pe + "V" + version + "M" + mac;

            string info = Utils.GetMD5(tmp);

            return info;
        }

        private void frmActiveMain_Shown(object sender, EventArgs e)
        {
            try
            {
                // Focus is set in Shown rather than Load because a control cannot take focus
                // before the form is visible.
                txtSerialNo1.Focus();
            }
            catch (Exception ex)
            {
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Reports the activation to the service and then writes the local hash; the hash is
        /// written whatever ActiveSerialNo returns, as long as that call does not throw.
        /// </summary>
        private void SetActive()
        {

            ActiveService.Service svr = new ActiveService.Service();

            svr.ActiveSerialNo(serialNo, GetMacAddress(), GetVersion(), GetEdition());

            SetActiveReg();
        }

        /// <summary>
        /// Activates without submitting the contact form, then sets up the same step-4 panel and
        /// buttons as btnNext_Click does.
        /// </summary>
        private void btnSkip_Click(object sender, EventArgs e)
        {
            try
            {
                SetActive();

                mStemp = 4;

                Step1.Visible = false;
                Step2.Visible = false;
                Step3.Visible = false;
                Step4.Visible = true;
                btnSkip.Visible = false;
                btnNext.Text = Utils.GetMessage("60011");
                btnNext.Left = CancelFormButton.Left;
                CancelFormButton.Visible = false;
            }
            catch (Exception ex)
            {
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens the statement dialog modally from step 2; the wizard waits until it closes.
        /// </summary>
        private void Link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmStatement frm = new frmStatement();

            frm.ShowDialog();
        }

        private void CancelFormButton_Click(object sender, EventArgs e)
        {
            try 
            {
                Close();
            }
            catch (Exception ex) 
            {
                Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles paste and backspace across the serial boxes. For Ctrl+V, clipboard text that is
        /// 25 characters after trimming and removing dashes is split five by five across the boxes.
        /// Example: "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" fills box 1 with "ABCDE" and box 5 with
        /// "UVWXY".
        /// </summary>
        private void txtSerialNo_KeyDown(object sender, KeyEventArgs e)
        {            
            try
            {
                //貼上
                if (e.Control && e.KeyCode == Keys.V)
                {
                    if (Clipboard.GetText().Trim().Replace("-","").Length == 25)
                    { 
                        isCopy = true;

                        // The clipboard is read a second time here and given the same trim and
                        // dash removal as the length check.
                        string val = Clipboard.GetText().Trim().Replace("-","");
                        
                        txtSerialNo1.Text = val.Substring(0, 5);
                        txtSerialNo2.Text = val.Substring(5, 5);
                        txtSerialNo3.Text = val.Substring(10, 5);
                        txtSerialNo4.Text = val.Substring(15, 5);
                        txtSerialNo5.Text = val.Substring(20, 5);

                        isCopy = false;

                    }
                }

                //退格
                if ((e.Control == false && e.Alt == false && e.Shift == false) && e.KeyValue == 8)
                {
                    // Backspace with no modifiers in an empty box moves focus to the following
                    // box, and from box 5 to Next.
                    TextBox txtbox = sender as TextBox;

                    if (txtbox.Text == "")
                    {
                        if (txtbox == txtSerialNo1)
                        {
                            txtSerialNo2.Focus();
                        }
                        else if (txtbox == txtSerialNo2)
                        {
                            txtSerialNo3.Focus();
                        }
                        else if (txtbox == txtSerialNo3)
                        {
                            txtSerialNo4.Focus();
                        }
                        else if (txtbox == txtSerialNo4)
                        {
                            txtSerialNo5.Focus();
                        }
                        else if (txtbox == txtSerialNo5)
                        {
                            btnNext.Focus();
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Utils.ShowError(ex);
            }
        }
    }
}
