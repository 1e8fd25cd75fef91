/*
 * Keeps Excel's Application object from OnConnection, adds one button in OnStartupComplete and
 * removes it in OnDisconnection; OnAddInsUpdate and OnBeginShutdown do nothing. Exceptions during
 * connection, startup and clicks appear in a plain message box instead of reaching Excel. The
 * button holds the only shared state between these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Extensibility;

using Exception = System.Exception;

namespace ReplyEmailsExcelAddin
{
	/// <summary>
	/// Connection class: the add-in Excel loads. It puts "Reply Emails" on Excel's menu bar; the
	/// button opens the participants of the active workbook.
	/// </summary>
	[GuidAttribute("5C2A7D7E-3B8F-4F3D-9C51-0F2B6E8A4D17"), ProgId("ReplyEmailsExcelAddin.Connect")]
	public class Connect : Extensibility.IDTExtensibility2
	{
		private Microsoft.Office.Interop.Excel.Application excelApplication;
		private CommandBarButton replyButton;

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			try
			{
				excelApplication = application as Microsoft.Office.Interop.Excel.Application;
				// For any host other than Excel, the field stays null and nothing more is done
				// here.
				if (excelApplication == null) return;

				// Loaded after Excel has started, the host does not call OnStartupComplete.
				if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
					OnStartupComplete(ref custom);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void OnStartupComplete(ref Array custom)
		{
			try
			{
				// The final true makes the button temporary; its caption and tooltip come from the
				// same message.
				replyButton = (CommandBarButton)excelApplication.CommandBars.ActiveMenuBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
				replyButton.Caption = Utils.GetMessage("ReplyEmails");
				replyButton.TooltipText = Utils.GetMessage("ReplyEmails");
				replyButton.Click += new _CommandBarButtonEvents_ClickEventHandler(replyButton_Click);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			if (replyButton != null)
			{
				// Delete(true) removes it for this session. Clearing the field makes a second
				// disconnection a no-op.
				replyButton.Delete(true);
				replyButton = null;
			}
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		private void replyButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
				// With no workbook open, a click does nothing.
				if (excelApplication.ActiveWorkbook != null)
					frmParticipants.ShowFor(excelApplication.ActiveWorkbook);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
	}
}
