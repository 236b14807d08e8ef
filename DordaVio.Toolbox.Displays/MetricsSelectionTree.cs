using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// Tree of the metrics that can be picked. The root title reflects the filter, the
	/// all/available view, whether nodes exist and whether a task is assigned. The root node's menu
	/// also carries the view switches.
	/// </summary>
	internal sealed class MetricsSelectionTree : BaseConfigurationPageTree, IMessageFilter
	{
		private const int KeyDownWindowsMessageCode = 0x0100;
		private const int SystemKeyDownWindowsMessageCode = 0x0104;

		/// <summary>
		/// RefreshRootNodeTitle chooses among these six titles. The filtered titles take precedence
		/// over the view and task titles.
		/// </summary>
		private const string RootNodeAvailableText = "Available Metrics";
		private const string RootNodeAllText = "All Metrics";
		private const string RootNodeEmptyText = "No Metrics";
		private const string RootNodeEmptyNoTaskText = "No Task";
		private const string RootNodeFilteredNotEmptyText = "Matching Metrics";
		private const string RootNodeFilteredEmptyText = "No Matching Metrics";

		#region Private Fields

		/// <summary>
		/// This filter box is enabled only while the tree has focus (see OnGotFocus and
		/// OnLostFocus). It can be set only once.
		/// </summary>
		private Filter m_filterControl;
		private SelectionConfigurationPageKeyFilter m_parentMessageFilter;
		private SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar> m_dataCache;
		private readonly ContextMenu m_contextMenu;
		private readonly MenuItem m_seperatorMenuItem;
		private readonly MenuItem m_viewMenuItem, m_allItemsMenuItem, m_availableItemsMenuItem;
		private readonly MenuItem m_undefinedItemsMenuItem, m_subMenuSeperatorMenuItem;
		private IContainer components;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MetricsSelectionTree"/> class.
		/// </summary>
		public MetricsSelectionTree() : base(RootNodeEmptyText)
		{
			InitializeComponent();

			// Create Context Menu
			MenuItem selectMenuItem = new MenuItem("&Select", SelectMenuItemClicked);
			// The separator and the View submenu are shown only when the menu is opened on the
			// root node.
			m_seperatorMenuItem = new MenuItem("-");
			m_viewMenuItem = new MenuItem("&View");
			
			m_allItemsMenuItem = new MenuItem("&All Metrics", AllItemsMenuItemClicked);
			m_allItemsMenuItem.RadioCheck = true;
			m_availableItemsMenuItem = new MenuItem("Available &Metrics", AvailableItemsMenuItemClicked);
			m_availableItemsMenuItem.RadioCheck = true;
			// Initial check marks are "available" view with undefined metrics shown.
			// ShowContextMenu resets them from the cache before every display.
			m_availableItemsMenuItem.Checked = true;
			m_subMenuSeperatorMenuItem = new MenuItem("-");
			m_undefinedItemsMenuItem = new MenuItem("Show &Undefined Metrics", UndefinedItemsMenuItemClicked);
			m_undefinedItemsMenuItem.Checked = true;

			m_viewMenuItem.MenuItems.AddRange(new MenuItem[] { m_allItemsMenuItem, m_availableItemsMenuItem, m_subMenuSeperatorMenuItem, m_undefinedItemsMenuItem });
			m_contextMenu = new ContextMenu(new MenuItem[] { selectMenuItem, m_seperatorMenuItem, m_viewMenuItem });

			// Customise BaseClass
			TreeViewNodeSorter = new QuantifiedNameNodeSorter();

			// Hook Events
			TreeNodes.Inserted += TreeNodesInserted;
			TreeNodes.Removed += TreeNodesRemoved;
			TreeNodes.Cleared += TreeNodesCleared;
			// A change to the filter text can switch the root between the filtered and unfiltered
			// titles.
			FilterChanged += SelectionFilterChanged;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the filter control.
		/// </summary>
		/// <value>The filter control.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Filter FilterControl
		{
			get
			{
				return m_filterControl;
			}
			set
			{
				if (m_filterControl == null)
				{
					m_filterControl = value;
				}
				else
				{
					throw new Exception("Filter control is already set");
				}
			}
		}

		/// <summary>
		/// Gets or sets the message filter.
		/// </summary>
		/// <value>The message filter.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SelectionConfigurationPageKeyFilter MessageFilter
		{
			get
			{
				return m_parentMessageFilter;
			}
			set
			{
				if (m_parentMessageFilter == null)
				{
					m_parentMessageFilter = value;
				}
				else
				{
					throw new Exception("Parent message filter is already set");
				}
			}
		}

		/// <summary>
		/// Gets or sets the data cache.
		/// </summary>
		/// <value>The data cache.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar> DataCache
		{
			get
			{
				return m_dataCache;
			}
			set
			{
				if (m_dataCache == null)
				{
					m_dataCache = value;
					// The handler is subscribed only on the first assignment, so it is never
					// attached twice. A second assignment throws before the refresh below is
					// reached.
					m_dataCache.TaskDataChanged += DataCacheTaskDataChanged;
				}
				else
				{
					throw new Exception("Data cache is already set");
				}

				// Refresh Root Node Title
				RefreshRootNodeTitle();
			}
		}

		#endregion

		#region Protected Methods
		
		/// <summary>
		/// Draws the header node icon.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="g">The g.</param>
		/// <param name="iconRectangle">The icon rectangle.</param>
		protected override void DrawHeaderNodeIcon(TreeNode node, Graphics g, Rectangle iconRectangle)
		{
			if (node.Nodes.Count == 0)
			{
				DrawNoDataIcon(g, iconRectangle);
			}
			else
			{
				// The header icon is tinted with the colour of the cache's current task.
				DrawTaskHeaderIcon(g, iconRectangle, m_dataCache.TaskColor);
			}
		}

		/// <summary>
		/// Draws the child node icon and string.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="g">The g.</param>
		/// <param name="iconRectangle">The icon rectangle.</param>
		/// <param name="textRectangle">The text rectangle.</param>
		/// <param name="font">The font.</param>
		/// <param name="textBrush">The text brush.</param>
		protected override void DrawChildNodeIconAndString(TreeNode node, Graphics g, Rectangle iconRectangle, Rectangle textRectangle, Font font, Brush textBrush)
		{
			// Retrieve Data Info
			var info = node.Tag as SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.DataItemInfo;
			if (info != null)
			{
				// Show Overlay?
				bool showOverlay = false;
				IconOverlay iconOverlay = IconOverlay.Undefined;
				// Unlike the selected tree, the overlay depends only on the combined state. There
				// is no not-displayed case here, so the initial Undefined value is drawn only when
				// showOverlay is set.
				switch (info.CombinedState)
				{
					case SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.CombinedDataState.Cyclic:
						iconOverlay = IconOverlay.Cyclic;
						showOverlay = true;
						break;
					case SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.CombinedDataState.Undefined:
					case SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.CombinedDataState.PartUndefined:
						iconOverlay = IconOverlay.Undefined;
						showOverlay = true;
						break;
				}

				// Draw Icon
				DrawCustomIcon(g, iconRectangle, info.Icon);
				if (showOverlay)
				{
					DrawIconOverlay(g, iconRectangle, iconOverlay);
				}

				// Draw Text
				g.DrawString(info.DisplayName, font, textBrush, textRectangle);
			}
			else
			{
				base.DrawChildNodeIconAndString(node, g, iconRectangle, textRectangle, font, textBrush);
			}
		}

		/// <summary>
		/// Preprocesses the message.
		/// </summary>
		/// <param name="message">The message to be dispatched. You cannot modify this message.</param>
		/// <returns>
		/// true to filter the message and stop it from being dispatched; false to allow the message to continue to the next filter or control.
		/// </returns>
		public override bool PreProcessMessage(ref Message message)
		{
			// Filter Control Key Hand-Off
			bool handled = false;
			if (m_parentMessageFilter != null)
			{
				handled = m_parentMessageFilter.PreFilterMessage(ref message);
			}
			if (!handled)
			{
				handled = base.PreProcessMessage(ref message);
			}

			return handled;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Enable Filter
			if (m_filterControl != null && !m_filterControl.Enabled)
			{
				m_filterControl.Enabled = true;
			}

			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Disable Filter
			if (m_filterControl != null && m_filterControl.Enabled)
			{
				m_filterControl.Enabled = false;
			}

			base.OnLostFocus(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			if (e.Button == MouseButtons.Right)
			{
				// A right-click on an empty area opens no menu.
				TreeNode clickedNode = GetNodeAt(e.X, e.Y);

				// Is Node Valid ?
				if (clickedNode != null)
				{
					// Show Context Menu
					ShowContextMenu(clickedNode, new Point(e.X, e.Y));
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			TreeNode selectedNode = SelectedNode;
			
			// Context Menu Key?
			if (selectedNode != null && e.Shift && e.KeyCode == Keys.F10)
			{
				// Show Context Menu
				ShowContextMenu(selectedNode, new Point(selectedNode.Bounds.Left + 15, selectedNode.Bounds.Bottom));
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Shows the context menu.
		/// </summary>
		/// <param name="selectedNode">The selected node.</param>
		/// <param name="position">The position.</param>
		private void ShowContextMenu(TreeNode selectedNode, Point position)
		{
			// Configure 'View' Buttons
			bool rootSelected = (selectedNode == RootNode);
			// The View entries belong to the root only. On a metric node, just Select is shown.
			m_seperatorMenuItem.Visible = rootSelected;
			m_viewMenuItem.Visible = rootSelected;

			// The check marks are read from the cache at each opening, so a mode changed elsewhere
			// is shown correctly.
			if (m_dataCache.ViewAllItemsMode)
			{
				m_allItemsMenuItem.Checked = true;
				m_availableItemsMenuItem.Checked = false;
			}
			else
			{
				m_allItemsMenuItem.Checked = false;
				m_availableItemsMenuItem.Checked = true;
			}

			m_undefinedItemsMenuItem.Checked = m_dataCache.ViewUndefinedItemsMode;
			
			// Show Context Menu
			m_contextMenu.Show(this, position);
		}

		/// <summary>
		/// Handles the TaskDataChanged event of the DataCache control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void DataCacheTaskDataChanged(object sender, EventArgs e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Handles the FilterChanged event of the treeview.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void SelectionFilterChanged(object sender, EventArgs e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Handles the Inserted event of the TreeNodes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DordaVio.CollectionWithEventItemEventArgs&lt;TreeNode&gt;"/> instance containing the event data.</param>
		private void TreeNodesInserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
		{
			// Refresh Root Node Title
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Handles the Removed event of the TreeNodes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DordaVio.CollectionWithEventItemEventArgs&lt;TreeNode&gt;"/> instance containing the event data.</param>
		private void TreeNodesRemoved(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
		{
			// Refresh Root Node Title
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Handles the Cleared event of the TreeNodes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TreeNodesCleared(object sender, EventArgs e)
		{
			// Refresh Root Node Title
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Handles the Clicked event of the SelectMenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void SelectMenuItemClicked(object sender, EventArgs e)
		{
			// Picks the nodes currently selected in the tree through the base class.
			ConfirmSelectedNodes();
		}

		/// <summary>
		/// Handles the Clicked event of the AllItemsMenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void AllItemsMenuItemClicked(object sender, EventArgs e)
		{
			// Only the cache is updated here. The menu's check marks are refreshed the next time
			// it opens, or through RefreshViewAllItemsMode.
			m_dataCache.ViewAllItemsMode = true;
		}

		/// <summary>
		/// Handles the Clicked event of the AvailableItemsMenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void AvailableItemsMenuItemClicked(object sender, EventArgs e)
		{
			m_dataCache.ViewAllItemsMode = false;
		}

		/// <summary>
		/// Handles the case where the UndefinedItemsMenuItem is clicked.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void UndefinedItemsMenuItemClicked(object sender, EventArgs e)
		{
			// Toggles the undefined-items view from the cache's current value, not from the menu
			// item's check mark.
			m_dataCache.ViewUndefinedItemsMode = !m_dataCache.ViewUndefinedItemsMode;
		}

		/// <summary>
		/// Refreshes the root node title.
		/// </summary>
		private void RefreshRootNodeTitle()
		{
			// Decision order is filter, then node count, then view or task. For example, with a
			// filter and 0 nodes the title is "No Matching Metrics". With no filter, 5 nodes and
			// view-all mode on, it is "All Metrics".
			int nodes = RootNode.Nodes.Count;

			// Filtered?
			if (Filtered)
			{
				// Nodes ?
				if (nodes > 0)
				{
					RootTitle = RootNodeFilteredNotEmptyText;
				}
				else
				{
					RootTitle = RootNodeFilteredEmptyText;
				}
			}
			else
			{
				// Nodes ?
				if (nodes > 0)
				{
					// All / Available ?
					if (m_dataCache != null && m_dataCache.ViewAllItemsMode)
					{
						RootTitle = RootNodeAllText;
					}
					else
					{
						RootTitle = RootNodeAvailableText;
					}
				}
				else
				{
					// Assigned Task ?
					bool isValidTask = m_dataCache.Task != null;
					// Empty and unfiltered: "No Metrics" when the cache has a task, otherwise "No
					// Task".
					if (isValidTask)
					{
						RootTitle = RootNodeEmptyText;
					}
					else
					{
						RootTitle = RootNodeEmptyNoTaskText;
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the view all items mode.
		/// </summary>
		public void RefreshViewAllItemsMode()
		{
			// View All Objects?
			bool viewAll = m_dataCache.ViewAllItemsMode;

			m_allItemsMenuItem.Checked = viewAll;
			m_availableItemsMenuItem.Checked = !viewAll;
			RefreshRootNodeTitle();
		}

		#endregion

		/// <summary>
		/// Filters out a message before it is dispatched.
		/// </summary>
		/// <param name="message">
		/// The message to be dispatched. You cannot modify this message.
		/// </param>
		/// <returns>
		/// true to filter the message and stop it from being dispatched; false to allow the message to continue to the next filter or control.
		/// </returns>
		public bool PreFilterMessage(ref Message message)
		{
			// Fed messages aimed at other controls, such as the filter box, so that navigation
			// keys drive this tree. It always returns false, so the original message still reaches
			// its target.
			if (message.Msg == KeyDownWindowsMessageCode || message.Msg == SystemKeyDownWindowsMessageCode)
			{
				// Retrieve KeyData from Message
				Keys keyData = (Keys)((int)message.WParam & 0xFFFF);

				switch (keyData)
				{
					case Keys.PageUp:		case Keys.PageDown:
					case Keys.End:			case Keys.Home:
					case Keys.Left:			case Keys.Up:
					case Keys.Right:		case Keys.Down:
					case Keys.F10:
						KeyEventArgs keyEventArgs = new KeyEventArgs(keyData);
						OnKeyDown(keyEventArgs);
						break;
				}
			}

			// Not Intercepted
			return false;
		}

		#region Protected Methods

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.TreeView"/> and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Clean up any resources being used.
			if (disposing)
			{
				// Release Components
				if (components != null)
				{
					components.Dispose();
				}
				
				// Release Context Menu
				if (ContextMenu != null)
				{
					// This releases whatever menu is assigned to the ContextMenu property.
					ContextMenu.Dispose();
					ContextMenu = null;
				}

				// Unhook Events
				TreeNodes.Inserted -= TreeNodesInserted;
				TreeNodes.Removed -= TreeNodesRemoved;
				TreeNodes.Cleared -= TreeNodesCleared;

				// The cache may never have been assigned, so the TaskDataChanged unsubscription is
				// guarded.
				if (m_dataCache != null)
				{
					m_dataCache.TaskDataChanged -= DataCacheTaskDataChanged;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			SuspendLayout();
			Name = "MetricSelectionTree";
			Size = new Size(215, 283);
			ResumeLayout(false);
		}

		#endregion
	}
}
