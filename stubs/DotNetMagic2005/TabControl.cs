// Stand-in for the tab control of Crownwood DotNetMagic (not served): a Panel with a strip of tab
// buttons over the control of the selected TabPage. The strip's close button raises ClosePressed;
// a change of tab raises SelectionChanged. With HideTabsMode.HideAlways the strip is hidden and the
// panel shows whatever controls are added to it.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Common
{
    public enum VisualStyle
    {
        Plain,
        IDE2005,
        Office2003
    }
}

namespace Crownwood.DotNetMagic.Controls
{
    public enum VisualAppearance
    {
        MultiDocument,
        MultiForm,
        MultiBox
    }

    public enum HideTabsModes
    {
        ShowAlways,
        HideAlways,
        HideUsingLogic,
        HideWithoutMouse
    }

    public delegate void SelectTabHandler(TabControl control, TabPage oldPage, TabPage newPage);

    /// <summary>A tab: its title and icon on the strip, and the control it shows.</summary>
    public class TabPage : Panel
    {
        private Control m_control;
        private string m_title = string.Empty;
        private Icon m_icon;

        internal event EventHandler Changed;

        public string Title
        {
            get => m_title;
            set { m_title = value ?? string.Empty; Text = m_title; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Icon Icon
        {
            get => m_icon;
            set { m_icon = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Control Control
        {
            get => m_control;
            set
            {
                if (m_control != null)
                    Controls.Remove(m_control);
                m_control = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    Controls.Add(value);
                }
            }
        }

        /// <summary>Whether the tab is selected once it is in a tab control.</summary>
        public bool Selected { get; set; }
    }

    public class TabPageCollection : Collection<TabPage>
    {
        private readonly TabControl m_owner;

        internal TabPageCollection(TabControl owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, TabPage item)
        {
            base.InsertItem(index, item);
            m_owner.OnPageAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            var page = this[index];
            base.RemoveItem(index);
            m_owner.OnPageRemoved(page);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }
    }

    public class TabControl : Panel
    {
        private readonly ToolStrip m_strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, ShowItemToolTips = true };
        private readonly ToolStripButton m_close = new ToolStripButton("x") { Alignment = ToolStripItemAlignment.Right, ToolTipText = "Close" };
        private TabPage m_selected;
        private HideTabsModes m_hideTabsMode;

        public TabControl()
        {
            TabPages = new TabPageCollection(this);
            m_close.Click += (s, e) => ClosePressed?.Invoke(this, EventArgs.Empty);
            m_strip.Items.Add(m_close);
            Controls.Add(m_strip);
        }

        public TabPageCollection TabPages { get; }

        public event SelectTabHandler SelectionChanged;

        public event EventHandler ClosePressed;

        /// <summary>
        /// These display settings are only stored in this stub and nothing reads them, so the strip
        /// looks the same whatever they hold, unlike DotNetMagic, where they choose how the tabs
        /// are drawn.
        /// </summary>
        public VisualAppearance Appearance { get; set; }
        public Common.VisualStyle Style { get; set; }
        public int IDE2005ExtraTabInset { get; set; }
        public bool OfficeDockSides { get; set; }
        public bool ShowArrows { get; set; }
        public bool ShowDropSelect { get; set; }
        public bool TextTips { get; set; }

        public HideTabsModes HideTabsMode
        {
            get => m_hideTabsMode;
            set { m_hideTabsMode = value; m_strip.Visible = value != HideTabsModes.HideAlways; }
        }

        public TabPage SelectedTab
        {
            get => m_selected;
            set
            {
                if (value == m_selected || (value != null && !TabPages.Contains(value)))
                    return;
                var old = m_selected;
                m_selected = value;
                foreach (var page in TabPages)
                {
                    page.Selected = page == value;
                    page.Visible = page == value;
                }
                foreach (ToolStripItem item in m_strip.Items)
                    if (item is ToolStripButton button && button.Tag is TabPage)
                        button.Checked = button.Tag == value;
                value?.BringToFront();
                SelectionChanged?.Invoke(this, old, value);
            }
        }

        internal void OnPageAdded(TabPage page)
        {
            page.Dock = DockStyle.Fill;
            page.Visible = false;
            Controls.Add(page);
            page.BringToFront();
            var button = new ToolStripButton { Tag = page };
            button.Click += (s, e) => SelectedTab = page;
            m_strip.Items.Insert(m_strip.Items.Count - 1, button);
            page.Changed += (s, e) => ShowTab(button, page);
            ShowTab(button, page);
            if (page.Selected || m_selected == null)
                SelectedTab = page;
        }

        internal void OnPageRemoved(TabPage page)
        {
            Controls.Remove(page);
            for (int i = m_strip.Items.Count - 1; i >= 0; i--)
                if (m_strip.Items[i].Tag == page)
                    m_strip.Items.RemoveAt(i);
            if (page == m_selected)
                SelectedTab = TabPages.Count > 0 ? TabPages[TabPages.Count - 1] : null;
        }

        private static void ShowTab(ToolStripButton button, TabPage page)
        {
            button.Text = page.Title;
            button.ToolTipText = page.Title;
            button.Image = page.Icon?.ToBitmap();
        }
    }
}
