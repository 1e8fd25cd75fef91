/*
 * Connects the add-in to Outlook and adds export commands for the current mail folder.
 * OnConnection keeps the Outlook application and the add-in object. Menu and toolbar click
 * handlers set the thread culture, recheck activation and pass the current folder's store ID to
 * Export.DoExport. Each mail inspector gets a NewInspector wrapper, stored by ID and removed when
 * its close event fires. UnInitHandler deletes the command bar controls and releases the
 * inspectors; the explorer's close handler calls it before releasing the COM objects through
 * DisposeObject.
 */
using System;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Extensibility;

using EMEClassLibrary;
using static EMEClassLibrary.Enums;

using ZenmeNex.GarneVo.Active;

using Exception = System.Exception;

namespace EMEOLAddin
{
	/// <summary>
	/// Connection class
  /// </summary>
	[GuidAttribute("DAC48876-0194-4957-9647-D03FE2F18025"), ProgId("EMEOLAddin.Connect")]
	public partial class Connect : Extensibility.IDTExtensibility2
	{
		/// <summary>
		/// The add-in's COMAddIn object; menuOption_Click sets its Connect property to false when
		/// the options turn the add-in off.
		/// </summary>
		private COMAddIn olAddInInstance;
		private Microsoft.Office.Interop.Outlook.Application olApplication;
		/// <summary>
		/// Its current folder's store ID is copied into each NewInspector when that inspector is
		/// created.
		/// </summary>
		private ExplorerClass olExplorer;


		/// <summary>
		/// The menu and toolbar controls are kept as fields so that UnInitHandler can delete them
		/// and ReloadAddinMenuResource can change their captions.
		/// </summary>
		private CommandBarPopup menuEME;
		private CommandBarButton menuExportToExcel;
    private CommandBarButton menuAppendToExcel;
		private CommandBarButton menuOption;
		private CommandBarButton menuTellAFriend;
		private CommandBarButton menuBuy;
    private CommandBarButton menuActive;
		private CommandBarButton menuHelp;
		private CommandBarButton menuAbout;

		private CommandBar toolBar;
		private CommandBarButton toolBarExportToExcel;
    private CommandBarButton toolBarAppendToExcel;

		private Inspectors inspectors;

    /// <summary>
    /// Created on the first new inspector and set to null by UnInitHandler. Keyed by
    /// NewInspector.ID, which is the mail's entry ID or a new GUID.
    /// </summary>
    private System.Collections.Generic.Dictionary<String, NewInspector> newInspectors;

    /// <summary>
    /// Set before UnInitHandler does any work, so a later call returns at once instead of deleting
    /// controls twice.
    /// </summary>
    private bool runningUnInitHandler = false;
    private int remainDays = 0;
    private bool mIsTrailExpire = false;
    /// <summary>
    /// While true, the Buy and Activate menu items are hidden.
    /// </summary>
    private bool mIsActived = false;

		#region IDTExtensibility2 Members

    public Connect()
		{
		}

		/// <summary>
		/// Returns without doing anything if either argument is not the expected COM type. An
		/// add-in loaded after Outlook has started does not get the startup-complete callback from
		/// the host, so it is called here.
		/// </summary>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			try
			{
        // Set before any form is shown so the dialogs use visual styles.
        System.Windows.Forms.Application.EnableVisualStyles();

				olAddInInstance = addInInst as COMAddIn;
				if (olAddInInstance == null) return;
				olApplication = application as Microsoft.Office.Interop.Outlook.Application;
				if (olApplication == null) return;

        if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
          OnStartupComplete(ref custom);
      }
      catch (Exception ex)
      {
        Utils.ShowError(ex);
      }
		}
		
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
      try
      {
        // Cleanup runs here only when the user unloads the add-in; when Outlook closes, the
        // explorer close handler does the cleanup.
        if (disconnectMode == ext_DisconnectMode.ext_dm_UserClosed)
        {
          UnInitHandler();
        }
      }
      catch (Exception ex)
      {
        Utils.ShowError(ex);
      }
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		#endregion

		#region Outlook object events
    #region inspectors

		private void inspectors_NewInspector(Inspector Inspector)
		{
      // The dictionary is created lazily because this handler can run before anything else has
      // used it.
      if (newInspectors == null)
      { newInspectors = new System.Collections.Generic.Dictionary<String, NewInspector>(); }
			NewInspector newinspector = new NewInspector(Inspector);
			// The inspector's exports use the store of the folder open in the explorer, not the
			// store of the mail itself.
			newinspector.StoreID = olExplorer.CurrentFolder.StoreID;
      // Inspectors that show no mail, or whose toolbar fails, are not tracked and get no close
      // handler.
      if (!newinspector.AddToolbar()) return;

			//add CloseInspectorEventHandler
      newinspector.CloseInspectorEventHandler += new EventHandler<CloseInspectorEventArg>(newInspector_CloseInspectorEventHandler);

      // If a window for the same mail ID is already tracked, the earlier wrapper stays in the
      // dictionary and the new one is not stored.
      if (!newInspectors.ContainsKey(newinspector.ID))
      {
        newInspectors.Add(newinspector.ID, newinspector);
      }

		}

    private void newInspector_CloseInspectorEventHandler(object sender, CloseInspectorEventArg e)
    {
      try
      {
        if (newInspectors != null)
        {
          // The indexer throws when the ID is unknown. This inner try lets Remove still run, and
          // Remove does nothing for a missing key.
          try
          {
            NewInspector newInspector = newInspectors[e.ID];
            newInspector.RemoveToolbar();
          }
          catch
          {
          }
          newInspectors.Remove(e.ID);
        }
      }
      catch
      {
      }
    }

    #endregion

    #region explorers
    private void olExplorer_ExplorerEvents_Event_Close()
    {
      try
      {
        // The flag is set before cleanup so other code can tell that Outlook is exiting.
        Utils.outlookExit = true;

        UnInitHandler();


        // The explorer, application and add-in objects are released only after UnInitHandler,
        // because deleting the controls needs live COM objects.
        DisposeObject(olExplorer);
        DisposeObject(olApplication);

        DisposeObject(olAddInInstance);

      }
      catch (Exception ex)
      {
        Utils.ShowError(ex);
      }
    }

    #endregion
		#endregion

		#region OLE  shutdown events

		public void OnBeginShutdown(ref Array custom)
		{
		}
		#endregion

		#region Methods (private)

    /// <summary>
    /// Close events of outlook
    /// </summary>
    private void UnInitHandler()
    {
      try
      {
        if (this.runningUnInitHandler)
        {
          return;
        }

        runningUnInitHandler = true;

        #region Outlook events

        #region CommandBar events

        #region Delete buttons
        // Each control is deleted in its own try, so one failure does not stop the rest. A field
        // is set to null only after its control is deleted.
        if (this.toolBarExportToExcel != null)
        {
          try
          {
            this.toolBarExportToExcel.Delete(true);
            this.toolBarExportToExcel = null;
          }
          catch
          {
          }
        }
        if (this.toolBarAppendToExcel != null)
        {
          try
          {
            this.toolBarAppendToExcel.Delete(true);
            this.toolBarAppendToExcel = null;
          }
          catch
          {
          }
        }
        // The toolbar is deleted after its two buttons.
        if (this.toolBar != null)
        {
          try
          {
            this.toolBar.Delete();
            this.toolBar = null;
          }
          catch
          {
          }
        }

        if (this.menuExportToExcel != null)
        {
          try
          {
            this.menuExportToExcel.Delete(true);
            this.menuExportToExcel = null;
          }
          catch
          {
          }
        }
        if (this.menuAppendToExcel != null)
        {
          try
          {
            this.menuAppendToExcel.Delete(true);
            this.menuAppendToExcel = null;
          }
          catch
          {
          }
        }

        if (this.menuOption != null)
        {
          try
          {
            this.menuOption.Delete(true);
            this.menuOption = null;
          }
          catch
          {
          }
        }
        if (this.menuTellAFriend != null)
        {
          try
          {
            this.menuTellAFriend.Delete(true);
            this.menuTellAFriend = null;
          }
          catch
          {
          }
        }
        if (this.menuBuy != null)
        {
          try
          {
            this.menuBuy.Delete(true);
            this.menuBuy = null;
          }
          catch
          {
          }
        }
        if (this.menuActive != null)
        {
          try
          {
            this.menuActive.Delete(true);
            this.menuActive = null;
          }
          catch
          {
          }
        }
        if (this.menuHelp != null)
        {
          try
          {
            this.menuHelp.Delete(true);
            this.menuHelp = null;
          }
          catch
          {
          }
        }

        if (this.menuAbout != null)
        {
          try
          {
            this.menuAbout.Delete(true);
            this.menuAbout = null;
          }
          catch
          {
          }
        }
        // The popup menu is deleted last, after all of its child buttons.
        if (this.menuEME != null)
        {
          try
          {
            this.menuEME.Delete(true);
            this.menuEME = null;
          }
          catch
          {
          }
        }
        #endregion

        #endregion

        #region inspectors
        try
        {
          DisposeObject(inspectors);
          try
          {
            // Throws when no inspector was ever opened, because the dictionary is still null. The
            // inner catch absorbs this, and the field is set to null either way.
            newInspectors.Clear();
          }
          catch
          {

          }
          newInspectors = null;
        }
        catch
        {
        }
        #endregion


        #endregion
      }
      catch(SystemException e)
      {
        throw e; 
      }
      finally
      {
        // Forces a collection and waits for finalizers, so runtime wrappers released above are
        // finalized before the method returns.
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }

    /// <summary>
    /// Giai phong doi tuong
    /// </summary>
    public static void DisposeObject(object obj)
    {
      try
      {
        // Only COM wrappers hold references to release.
        if (obj == null || !System.Runtime.InteropServices.Marshal.IsComObject(obj)) return;
        // ReleaseComObject returns the wrapper's remaining reference count, and the loop repeats
        // until it reaches zero. For example, a wrapper with three references returns 2, 1, then
        // 0.
        int refcount = System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        while (refcount > 0)
          refcount = System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
      }
      catch
      {
        throw;
      }
      finally
      {
        obj = null;
      }
    }
    #endregion

		#region events

    #region Click events

		private void menuAppendToExcel_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
        // Rechecks activation before every export, so the menu state can change on a click.
        CheckActived();
        #region set thread use culture
        string cul = Utils.GetCurrentCultureLanguage();
        // The culture is reset only when the thread's culture name differs from the configured
        // language. The comparison ignores case.
        if (!String.Equals(System.Threading.Thread.CurrentThread.CurrentCulture.Name, cul, StringComparison.OrdinalIgnoreCase))
        {
          Utils.SetCurrnetThreadCulture();
        }
        #endregion

				// Returns without doing anything while Utils.ExortStarting is true.
				if (Utils.ExortStarting) return;
				Explorer folder = olApplication.ActiveExplorer();
				if (folder == null) return;
				// The export works only in folders whose default item type is mail; other folders
				// show a message and stop.
				if (olApplication.ActiveExplorer().CurrentFolder.DefaultItemType != OlItemType.olMailItem)
				{
					MessageBox.Show(PublicFunction.GetMessage("message003"), PublicFunction.GetMessage("prompt"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
        string StoreID = olApplication.ActiveExplorer().CurrentFolder.StoreID;
        // Combined-conversation folders pass the temp path and the EasyCombineMailThread type;
        // other folders pass an empty path and EmailType.Normal.
        if (Utils.CurrentFolderIsCombinedConversationsFolder(folder.CurrentFolder.FullFolderPath, folder.CurrentFolder.StoreID))
        {
          Export.DoExport(ExportMode.MailAppend, Path.GetTempPath(), StoreID, EmailType.EasyCombineMailThread);
        }
        else
        {
          Export.DoExport(ExportMode.ThreadAppend, "", StoreID, EmailType.Normal);
        }
			}
			catch(Exception ex)
			{
				Utils.ShowError(ex);
			}
		}

    /// <summary>
    /// Works the same way as menuAppendToExcel_Click, but always uses ExportMode.EmailOneRow.
    /// </summary>
    private void menuExportToExcel_Click(CommandBarButton Ctrl, ref bool CancelDefault)
    {
      try
      {
        CheckActived();
        #region set thread use culture
        string cul = Utils.GetCurrentCultureLanguage();
        if (!String.Equals(System.Threading.Thread.CurrentThread.CurrentCulture.Name, cul, StringComparison.OrdinalIgnoreCase))
        {
          Utils.SetCurrnetThreadCulture();
        }
        #endregion

        if (Utils.ExortStarting) return;
        Explorer folder = olApplication.ActiveExplorer();
        if (folder == null) return;
        if (olApplication.ActiveExplorer().CurrentFolder.DefaultItemType != OlItemType.olMailItem)
        {
          MessageBox.Show(PublicFunction.GetMessage("message003"), PublicFunction.GetMessage("prompt"), MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }
        string StoreID = olApplication.ActiveExplorer().CurrentFolder.StoreID;
        if (Utils.CurrentFolderIsCombinedConversationsFolder(folder.CurrentFolder.FullFolderPath, folder.CurrentFolder.StoreID))
        {
          Export.DoExport(ExportMode.EmailOneRow, Path.GetTempPath(), StoreID, EmailType.EasyCombineMailThread);
        }
        else
        {
          Export.DoExport(ExportMode.EmailOneRow, "", StoreID, EmailType.Normal);
        }
      }
      catch (Exception ex)
      {
        Utils.ShowError(ex);
      }
    }
		private void menuAbout_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
				frmAbout frm = new frmAbout ();
				frm.ShowDialog();				
			}
			catch(Exception ex)
			{
				Utils.ShowError(ex);
			}
		}

		private void menuHelp_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
				Utils.OpenHelp();
			}
			catch(Exception ex)
			{
				Utils.ShowError(ex);
			}
		}

    private void menuActive_Click(CommandBarButton Ctrl, ref bool CancelDefault)
    {
      // Passes the add-in DLL path, the edition and the product's registry key to the activation
      // routine, then reads the activation state again.
      string dllFile = Utils.GetApplicationPath() + "EMEOLAddin.DLL";
      string edition = Utils.GetEdition();
      string configRegPath = @"Software\ZenmeNex\ELMExportPro";
      ActiveClass.ActiveProduct(dllFile, edition, configRegPath);
      mIsActived = Utils.CheckIsActived();
      // The menus change only when activation succeeded; otherwise they stay visible.
      if (mIsActived)
      {
        EnableMenuByActived();
        System.Windows.Forms.Application.DoEvents();
      }
    }

    /// <summary>
    /// Hides Buy and Activate when the product is activated and shows them when it is not.
    /// </summary>
    private void EnableMenuByActived()
    {
      menuBuy.Visible = !mIsActived;
      menuActive.Visible = !mIsActived;
    }

		private void menuBuy_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
        Utils.Buy();
			}
			catch(Exception ex)
			{
				Utils.ShowError(ex);
			}
		}
		/// <summary>
		/// Recommended EME addin to your friend
		/// </summary>
		private void menuTellAFriend_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
        string url = Utils.GetTellaFriendURL();
        // The localized body text holds a "##" marker, which is replaced with the URL.
        string body = PublicFunction.GetMessage("tellAFriend").Replace("##", url);
				string subject = PublicFunction.GetMessage("tellFriendSubject");
				MailItem mailItem = olApplication.CreateItem (OlItemType.olMailItem) as MailItem;
				
				mailItem.Subject = subject;
				mailItem.HTMLBody = body;
				// false opens the new mail without a modal window, so the handler returns at once.
				mailItem.Display(false);
		  }
			catch(Exception ex)
			{
				Utils.ShowError(ex);
			}
		}

    private void menuOption_Click(CommandBarButton Ctrl, ref bool CancelDefault)
    {
      try
      {
        // The language is recorded before the options dialog opens so it can be compared with the
        // language afterwards.
        string currLang = Utils.GetCurrentCultureLanguage();
        if (!String.Equals(System.Threading.Thread.CurrentThread.CurrentCulture.Name, currLang, StringComparison.OrdinalIgnoreCase))
        {
          Utils.SetCurrnetThreadCulture();
        }

        frmOptions frm = new frmOptions();
        frm.ShowDialog();
        if (!Utils.GetAddinStatus())
        {
          // Disconnects the add-in when the options turn it off. The return also skips the caption
          // reload.
          olAddInInstance.Connect = false;
          return;
        }

        // Captions are reloaded only when the options dialog changed the language.
        if (currLang != Utils.GetCurrentCultureLanguage())
        {
          ReloadAddinMenuResource();
        }
      }
      catch (Exception ex)
      {
        Utils.ShowError(ex);
      }
    }

    private void ReloadAddinMenuResource()
    {
      //menu
      menuEME.Caption = PublicFunction.GetMessage("menuEME");
      // GetMessage reads each string for the thread's current culture, so the captions follow
      // whatever culture the thread has when this runs.
      menuExportToExcel.Caption = PublicFunction.GetMessage("menuExportToExcel");
      menuExportToExcel.TooltipText = PublicFunction.GetMessage("menuExportToExcel");
      
      menuAppendToExcel.Caption = PublicFunction.GetMessage("menuAppendToExcel");
      menuAppendToExcel.TooltipText = PublicFunction.GetMessage("menuAppendToExcel");

      menuOption.Caption = PublicFunction.GetMessage("menuOption");
      menuOption.TooltipText = PublicFunction.GetMessage("menuOption");

      menuTellAFriend.Caption = PublicFunction.GetMessage("menuTellAFriend");
      menuTellAFriend.TooltipText = PublicFunction.GetMessage("menuTellAFriend");

      menuBuy.Caption = PublicFunction.GetMessage("menuBuy");
      menuBuy.TooltipText = PublicFunction.GetMessage("menuBuy");

      menuActive.Caption = PublicFunction.GetMessage("menuActive");
      menuActive.TooltipText = PublicFunction.GetMessage("menuActive");

      menuHelp.Caption = PublicFunction.GetMessage("menuHelp");
      menuHelp.TooltipText = PublicFunction.GetMessage("menuHelp");

      menuAbout.Caption = PublicFunction.GetMessage("menuAbout");
      menuAbout.TooltipText = PublicFunction.GetMessage("menuAbout");

      //toolbar
      toolBar.NameLocal = PublicFunction.GetMessage("toolBar");
      toolBarExportToExcel.Caption = PublicFunction.GetMessage("menuExportToExcel");
      toolBarExportToExcel.TooltipText = PublicFunction.GetMessage("menuExportToExcel");

      toolBarAppendToExcel.Caption = PublicFunction.GetMessage("menuAppendToExcel");
      toolBarAppendToExcel.TooltipText = PublicFunction.GetMessage("menuAppendToExcel");


    }
    #endregion

    private void CheckActived()
    {
      // Queries activation again only while mIsActived is true. A false result clears the flag,
      // and EnableMenuByActived is not called.
      if (mIsActived)
      {
        mIsActived = Utils.CheckIsActived();
        if (mIsActived)
        {
          EnableMenuByActived();
        }
      }
    }

		#endregion
	}
}
