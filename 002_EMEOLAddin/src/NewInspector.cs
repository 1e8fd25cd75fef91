using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Resources;

using Microsoft.Office.Core;
using Microsoft.Office .Interop.Outlook;

using EMEClassLibrary;
using static EMEClassLibrary.Enums;

using ZenmeNex.GarneVo.Active;

using Microsoft.Win32;

namespace EMEOLAddin
{
	#region Inspector

	/// <summary>
	/// Thao tác đồng thời diễn ra ở các mail inspector
	/// </summary>
	internal class NewInspector
	{
		private InspectorClass olInspector;
		private CommandBar mailToolbar;
		private CommandBarButton mailToolbarExportToExcel;
    private CommandBarButton mailToolbarAppendToExcel;
		private string id;
    private string mStoreID;

    public event EventHandler<CloseInspectorEventArg> CloseInspectorEventHandler;

		/// <summary>
		/// Follows one mail window. Its ID is the mail's entry ID.
		/// </summary>
		public NewInspector(Inspector inspector)
		{
			olInspector = (InspectorClass)inspector;
			MailItem mail = olInspector.CurrentItem as MailItem;
			id = (mail != null && mail.EntryID != null) ? mail.EntryID : Guid.NewGuid().ToString();
			olInspector.InspectorEvents_Event_Close += new InspectorEvents_CloseEventHandler(olInspector_InspectorEvents_Event_Close);
		}

		#region Property

    public string StoreID
    {
      set { mStoreID = value; }
    }
		
    /// <summary>
		/// Trả về số ID
		/// </summary>
		public string ID
		{
			get { return id; }
		}

		#endregion

		#region Methods (private)

		/// <summary>
		/// Outlook's Close is forwarded to subscribers with this inspector's ID so the owner can
		/// find and drop its entry.
		/// </summary>
		private void olInspector_InspectorEvents_Event_Close()
		{
			CloseInspectorEventArg args = new CloseInspectorEventArg(id);
			OnCloseInspectorRaised(args);
		}
    /// <summary>
    /// Close inspector event
    /// </summary>
    protected void OnCloseInspectorRaised(CloseInspectorEventArg e)
    {
      try
      {
        // The delegate is copied to a local so a handler removed between the null check and the
        // call cannot cause a null invocation.
        var handler = this.CloseInspectorEventHandler;
        if (handler != null)
          handler(this, e);
      }
      catch
      {
        throw;
      }
    }

		/// <summary>
		/// Adds the "ExportToExcel" toolbar with Export and Append to the mail window; false when
		/// the window shows no mail or the toolbar cannot be added.
		/// </summary>
		public bool AddToolbar()
		{
			try
			{
				if (!(olInspector.CurrentItem is MailItem))
					return false;
				mailToolbar = olInspector.CommandBars.Add("ExportToExcel", MsoBarPosition.msoBarTop, false, true);
				mailToolbarExportToExcel = (CommandBarButton)mailToolbar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
				mailToolbarExportToExcel.Caption = PublicFunction.GetMessage("menuExportToExcel");
				mailToolbarExportToExcel.TooltipText = PublicFunction.GetMessage("menuExportToExcel");
				mailToolbarExportToExcel.Click += new _CommandBarButtonEvents_ClickEventHandler(mailToolbarExportToExcel_Click);
				mailToolbarAppendToExcel = (CommandBarButton)mailToolbar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
				mailToolbarAppendToExcel.Caption = PublicFunction.GetMessage("menuAppendToExcel");
				mailToolbarAppendToExcel.TooltipText = PublicFunction.GetMessage("menuAppendToExcel");
				mailToolbarAppendToExcel.Click += new _CommandBarButtonEvents_ClickEventHandler(mailToolbarAppendToExcel_Click);
				mailToolbar.Visible = true;
				return true;
			}
			catch (System.Exception ex)
			{
				Utils.ShowError(ex);
				return false;
			}
		}

		/// <summary>
		/// Hàm xoá thanh toolbar
		/// </summary>
		public void RemoveToolbar()
		{
			try
			{
        //Remove EME toolbar
        CommandBars commandBars;
        CommandBar menuBar;

        commandBars = this.olInspector.CommandBars;
        // The bar is looked up by the name "ExportToExcel". Any failure, including no such bar, is
        // swallowed so closing an inspector never raises.
        menuBar = commandBars["ExportToExcel"];
        menuBar.Delete();
			}
			catch
			{
			}
		}
	
		/// <summary>
		/// Hàm bắt sự kiện Ctrl của CommandBarButton control
		/// </summary>
		private void mailToolbarAppendToExcel_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{ 
				ArrayList ItemsList = new ArrayList();
				// Only the item open in this inspector is exported, wrapped as a one-element list.
				ItemsList.Add(olInspector.CurrentItem);
        // Unlike the export handler, errors here are rethrown rather than shown.
        Export.DoExport(ItemsList, ExportMode.MailAppend, Path.GetTempPath(), mStoreID);
      }
			catch
			{
				throw;
			}
		}		

		/// <summary>
		/// Hàm bắt sự kiện Ctrl của CommandBarButton control
		/// </summary>
		private void mailToolbarExportToExcel_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{ 
				ArrayList ItemsList = new ArrayList();
				ItemsList.Add(olInspector.CurrentItem);
        // mStoreID is the store of the explorer's folder at the moment the inspector opened, as
        // set by the owner.
        Export.DoExport(ItemsList, ExportMode.EmailOneRow, Path.GetTempPath(), mStoreID);
			}
      catch (System.Exception ex)
      {
        Utils.ShowError(ex);
      }
		}		

		#endregion	
	}

	#endregion
}
