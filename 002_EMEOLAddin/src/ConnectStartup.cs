/*
 * Builds the add-in's Outlook interface once startup completes. It hooks the active explorer's
 * Close event and the new-inspector event, and matches the thread culture to the library's
 * language. It then adds the popup menu and the toolbar, reloads their captions and enables items
 * by activation state. Menu and toolbar both create buttons through AddButton, and the two toolbar
 * buttons share click handlers with the menu's export and append items. Any exception during
 * startup is shown through Utils.ShowError instead of reaching Outlook.
 */
using System;
using System.Drawing;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

using EMEClassLibrary;

using Exception = System.Exception;

namespace EMEOLAddin
{
  /// <summary>
  /// Connection class: startup, the add-in's menu and toolbar.
  /// </summary>
  public partial class Connect
  {
    /// <summary>
    /// Name of the add-in's toolbar in the explorer's command bars.
    /// </summary>
    private const string ToolBarName = "ELMExportPro";

    public void OnStartupComplete(ref Array custom)
    {
      try
      {
        // The cast to ExplorerClass exposes the Close event; the explorer and inspectors are kept
        // in fields while their handlers are attached.
        olExplorer = (ExplorerClass)olApplication.ActiveExplorer();
        olExplorer.ExplorerEvents_Event_Close += new ExplorerEvents_CloseEventHandler(olExplorer_ExplorerEvents_Event_Close);

        inspectors = olApplication.Inspectors;
        inspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(inspectors_NewInspector);

        // Captions are read through GetMessage, which uses the thread's culture.
        string cul = Utils.GetCurrentCultureLanguage();
        // The culture is set only when its name differs, compared ignoring case.
        if (!String.Equals(System.Threading.Thread.CurrentThread.CurrentCulture.Name, cul, StringComparison.OrdinalIgnoreCase))
        {
          Utils.SetCurrnetThreadCulture();
        }

        // The buttons are created without captions; the resource reload and activation-based
        // enabling run after they exist.
        AddMenu();
        AddToolBar();
        ReloadAddinMenuResource();

        // The activation state is read once here and kept in mIsActived.
        mIsActived = Utils.CheckIsActived();
        EnableMenuByActived();
      }
      catch (Exception ex)
      {
        Utils.ShowError(ex);
      }
    }

    /// <summary>
    /// The add-in's popup on the explorer's menu bar, with its eight buttons.
    /// </summary>
    private void AddMenu()
    {
      CommandBar menuBar = olExplorer.CommandBars.ActiveMenuBar;
      // The final true makes the popup temporary, so Office does not keep it beyond the session.
      menuEME = (CommandBarPopup)menuBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);

      menuExportToExcel = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuExportToExcel_Click), Properties.Resources.Export);
      menuAppendToExcel = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuAppendToExcel_Click), Properties.Resources.Append);
      // Only export and append get icons; the other six pass null and get no picture.
      menuOption = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuOption_Click), null);
      menuTellAFriend = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuTellAFriend_Click), null);
      menuBuy = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuBuy_Click), null);
      menuActive = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuActive_Click), null);
      menuHelp = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuHelp_Click), null);
      menuAbout = AddButton(menuEME.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuAbout_Click), null);
    }

    /// <summary>
    /// The add-in's toolbar; its buttons run the matching menu handlers.
    /// </summary>
    private void AddToolBar()
    {
      // Arguments: placed at the top, not a menu bar (false), temporary (true).
      toolBar = olExplorer.CommandBars.Add(ToolBarName, MsoBarPosition.msoBarTop, false, true);
      toolBarExportToExcel = AddButton(toolBar.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuExportToExcel_Click), Properties.Resources.Export);
      toolBarAppendToExcel = AddButton(toolBar.Controls, new _CommandBarButtonEvents_ClickEventHandler(menuAppendToExcel_Click), Properties.Resources.Append);
      toolBar.Visible = true;
    }

    /// <summary>
    /// Adds a temporary button to the given collection, tries to give it a picture, wires the click
    /// and returns the button for the caller's field.
    /// </summary>
    private static CommandBarButton AddButton(CommandBarControls controls, _CommandBarButtonEvents_ClickEventHandler click, Icon icon)
    {
      CommandBarButton button = (CommandBarButton)controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
      if (icon != null)
      {
        try
        {
          button.Picture = PublicFunction.GetImage(icon);
          // The icon-and-caption style is set only after the picture is accepted.
          button.Style = MsoButtonStyle.msoButtonIconAndCaption;
        }
        catch
        {
          // Hosts that cannot convert pictures (Mono has no AxHost conversion) show the caption
          // alone.
          button.Style = MsoButtonStyle.msoButtonCaption;
        }
      }
      // The click is wired after styling, so a failed picture still leaves a working button.
      button.Click += click;
      return button;
    }
  }
}
