// Stand-in for Office's command bars (Microsoft.Office.Core): the menu bar and toolbars of an Office
// window, with only the members the add-ins call. Each bar is drawn as a WinForms strip (the menu
// bar as a MenuStrip, other bars as ToolStrips) on the window the host attaches it to; clicking a
// control raises its Click event. COMAddIn is the add-in's handle that the host passes in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4
    }

    public enum MsoButtonStyle
    {
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>The add-in as the host knows it; setting Connect to false unloads it.</summary>
    public interface COMAddIn
    {
        bool Connect { get; set; }
    }

    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();
        private Control window;

        public CommandBars()
        {
            MenuStrip menu = new MenuStrip { Name = "Menu Bar" };
            ActiveMenuBar = new CommandBar(this, "Menu Bar", menu, true) { Visible = true };
            bars.Add(ActiveMenuBar);
        }

        public CommandBar ActiveMenuBar { get; private set; }

        public int Count
        {
            get { return bars.Count; }
        }

        /// <summary>A bar by its name or 1-based position; an unknown bar throws.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                CommandBar bar = Index is string
                    ? bars.FirstOrDefault(b => b.Name == (string)Index)
                    : bars.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (bar == null)
                    throw new ArgumentException("No command bar " + Index);
                return bar;
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, Name as string ?? "", new ToolStrip(), false);
            bars.Add(bar);
            Ui(() =>
            {
                if (window != null)
                    AddStrip(bar.Strip);
            });
            return bar;
        }

        public IEnumerator GetEnumerator()
        {
            return bars.GetEnumerator();
        }

        /// <summary>
        /// Host side: draws the bars on the window, the menu bar first, and every bar added later.
        /// </summary>
        public void Attach(Control window)
        {
            this.window = window;
            Ui(() =>
            {
                for (int i = bars.Count - 1; i >= 0; i--)
                    AddStrip(bars[i].Strip);
            });
        }

        private void AddStrip(ToolStrip strip)
        {
            strip.Dock = DockStyle.Top;
            window.Controls.Add(strip);
            // Top-docked controls stack by their order in Controls, the last one highest: keep the
            // menu bar above the toolbars, in the order they were added.
            for (int i = bars.Count - 1; i >= 0; i--)
            {
                if (bars[i].Strip.Parent == window)
                    window.Controls.SetChildIndex(bars[i].Strip, window.Controls.Count - 1);
            }
            if (strip is MenuStrip && window is Form)
                ((Form)window).MainMenuStrip = (MenuStrip)strip;
        }

        internal void Remove(CommandBar bar)
        {
            bars.Remove(bar);
            Ui(() =>
            {
                if (bar.Strip.Parent != null)
                    bar.Strip.Parent.Controls.Remove(bar.Strip);
            });
        }

        /// <summary>Runs a change of the drawn strips on the window's own thread.</summary>
        internal void Ui(Action action)
        {
            if (window != null && window.IsHandleCreated && window.InvokeRequired)
                window.Invoke(action);
            else
                action();
        }
    }

    public class CommandBar
    {
        private readonly CommandBars owner;

        internal CommandBar(CommandBars owner, string name, ToolStrip strip, bool isMenu)
        {
            this.owner = owner;
            Name = name;
            NameLocal = name;
            Strip = strip;
            Strip.Visible = false;
            Controls = new CommandBarControls(owner, strip.Items, isMenu);
        }

        internal ToolStrip Strip { get; private set; }

        public string Name { get; set; }

        public string NameLocal { get; set; }

        public CommandBarControls Controls { get; private set; }

        public bool Visible
        {
            get { return Strip.Visible; }
            set { owner.Ui(() => Strip.Visible = value); }
        }

        public void Delete()
        {
            owner.Remove(this);
        }
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly CommandBars owner;
        private readonly ToolStripItemCollection items;
        private readonly bool isMenu;
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        internal CommandBarControls(CommandBars owner, ToolStripItemCollection items, bool isMenu)
        {
            this.owner = owner;
            this.items = items;
            this.isMenu = isMenu;
        }

        public int Count
        {
            get { return controls.Count; }
        }

        /// <summary>A control by its caption or 1-based position; an unknown control throws.</summary>
        public CommandBarControl this[object Index]
        {
            get
            {
                CommandBarControl control = Index is string
                    ? controls.FirstOrDefault(c => c.Caption == (string)Index)
                    : controls.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (control == null)
                    throw new ArgumentException("No control " + Index);
                return control;
            }
        }

        /// <summary>Adds a button or a popup menu, at the end or before the 1-based position Before.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            bool popup = Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup;
            CommandBarControl control;
            if (popup)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                control = new CommandBarPopup(owner, this, item, new CommandBarControls(owner, item.DropDownItems, true));
            }
            else
            {
                ToolStripItem item = isMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton { DisplayStyle = ToolStripItemDisplayStyle.Text };
                control = new CommandBarButton(owner, this, item);
            }
            int index = Before is int || Before is short ? Math.Max(0, Math.Min(controls.Count, Convert.ToInt32(Before) - 1)) : controls.Count;
            controls.Insert(index, control);
            owner.Ui(() => items.Insert(Math.Min(index, items.Count), control.Item));
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return controls.GetEnumerator();
        }

        internal void Remove(CommandBarControl control)
        {
            controls.Remove(control);
            owner.Ui(() => items.Remove(control.Item));
        }
    }

    public class CommandBarControl
    {
        private readonly CommandBars owner;
        private readonly CommandBarControls parent;
        private string caption = "";

        internal CommandBarControl(CommandBars owner, CommandBarControls parent, ToolStripItem item)
        {
            this.owner = owner;
            this.parent = parent;
            Item = item;
        }

        internal ToolStripItem Item { get; private set; }

        internal CommandBars Owner
        {
            get { return owner; }
        }

        /// <summary>The caption; an ampersand marks the access key as in Office.</summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value ?? "";
                owner.Ui(() => Item.Text = caption);
            }
        }

        public string TooltipText
        {
            get { return Item.ToolTipText; }
            set { owner.Ui(() => Item.ToolTipText = value); }
        }

        public bool Visible
        {
            get { return Item.Available; }
            set { owner.Ui(() => Item.Available = value); }
        }

        public void Delete(object Temporary = null)
        {
            parent.Remove(this);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton(CommandBars owner, CommandBarControls parent, ToolStripItem item)
            : base(owner, parent, item)
        {
            item.Click += (sender, e) => Execute();
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style { get; set; }

        /// <summary>Kept as given; the stand-in draws captions only.</summary>
        public stdole.IPictureDisp Picture { get; set; }

        /// <summary>Clicks the button, as the user does through its menu item or toolbar button.</summary>
        public void Execute()
        {
            _CommandBarButtonEvents_ClickEventHandler handler = Click;
            bool cancel = false;
            if (handler != null)
                handler(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup(CommandBars owner, CommandBarControls parent, ToolStripItem item, CommandBarControls controls)
            : base(owner, parent, item)
        {
            Controls = controls;
        }

        public CommandBarControls Controls { get; private set; }
    }
}
