using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Forms;
using DordaVio.Toolbox.Displays.Properties;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// A tree for displaying available items and their icons
	/// </summary>
	public class AvailableItemsTree<TKey> : BaseConfigurationPageTree
		where TKey : IComparable<TKey>, IEquatable<TKey>
	{
		/// <summary>
		/// Set at most once through FilterControl; it may stay null, so every use checks for null
		/// first.
		/// </summary>
		private Filter m_filterControl;
		/// <summary>
		/// Set at most once through DataCache; members that read ShowAllItems or TaskColor assume
		/// it has been set.
		/// </summary>
		private SelectionDataCache<TKey> m_dataCache;

		private readonly ColorSchemeContextMenuStrip m_contextMenu;
		private readonly ToolStripItem m_seperatorToolStripItem;
		private readonly ToolStripMenuItem m_viewToolStripMenuItem;
		private readonly ToolStripMenuItem m_allItemsToolStripMenuItem;
		private readonly ToolStripMenuItem m_availableItemsToolStripMenuItem;
		private readonly ToolStripMenuItem m_undefinedItemsToolStripMenuItem;
		private readonly ToolStripItem m_subMenuSeperatorToolStripItem;

		private readonly string RootNodeAvailableText;
		private readonly string RootNodeAllText;
		private readonly string RootNodeEmptyText;
		private readonly string RootNodeFilteredNotEmptyText;
		private readonly string RootNodeFilteredEmptyText;

		/// <summary>
		/// Constructs a new selection tree
		/// </summary>
		public AvailableItemsTree(string itemTypePlural, StandardSharedState selectionSharedState) :
			base(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NoX, itemTypePlural), selectionSharedState)
		{
			// All root titles are formatted once here with the plural item name, so changing the
			// culture later does not change them.
			RootNodeAvailableText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.AvailableX, itemTypePlural);
			RootNodeAllText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.AllX, itemTypePlural);
			RootNodeEmptyText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NoX, itemTypePlural);
			RootNodeFilteredNotEmptyText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.MatchingX, itemTypePlural);
			RootNodeFilteredEmptyText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NoMatchingX, itemTypePlural);

			//the context menu
			ToolStripMenuItem selectToolStripMenuItem = new ToolStripMenuItem("&Select", null, selectToolStripMenuItem_Clicked);

			m_seperatorToolStripItem = new ToolStripSeparator();

			m_viewToolStripMenuItem = new ToolStripMenuItem("&View");

			//allItemsToolStripMenuItem
			m_allItemsToolStripMenuItem = new ToolStripRadioCheckMenuItem("&All " + itemTypePlural, null, m_allItemsToolStripMenuItem_Clicked);

			//availableItemsToolStripMenuItem
			m_availableItemsToolStripMenuItem = new ToolStripRadioCheckMenuItem("Available &" + itemTypePlural, null, m_availableItemsToolStripMenuItem_Clicked);
			// Starts in available mode; ShowContextMenu and RefreshViewAllItemsMode later sync
			// this check with the data cache.
			m_availableItemsToolStripMenuItem.Checked = true;

			//subMenu seperator
			m_subMenuSeperatorToolStripItem = new ToolStripSeparator();

			// Unlike the two view items, this is a plain toggle and not part of the radio pair.
			m_undefinedItemsToolStripMenuItem = new ToolStripMenuItem("Show &Undefined " + itemTypePlural, null, m_undefinedItemsToolStripMenuItem_Clicked);
			m_undefinedItemsToolStripMenuItem.Checked = true;

			//add all the items to the view menu
			m_viewToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]{
				m_allItemsToolStripMenuItem,
				m_availableItemsToolStripMenuItem,
				m_subMenuSeperatorToolStripItem,
				m_undefinedItemsToolStripMenuItem
			});


			m_contextMenu = new ColorSchemeContextMenuStrip(new ToolStripItem[]{
				selectToolStripMenuItem,
				m_seperatorToolStripItem,
				m_viewToolStripMenuItem
			});

			// Any change to the node list can switch the root title between its empty and
			// non-empty forms.
			TreeNodes.Inserted += TreeNodes_Inserted;
			TreeNodes.Removed += TreeNodes_Removed;
			TreeNodes.Cleared += TreeNodes_Cleared;
			FilterChanged += AvailableItemsTree_FilterChanged;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the System.Windows.Forms.TreeView and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to releases only unmanaged resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.ContextMenuStrip != null)
				{
					// The context menu built in the constructor is never assigned to
					// ContextMenuStrip, so it is not disposed here.
					this.ContextMenuStrip.Dispose();
					this.ContextMenuStrip = null;
				}
				TreeNodes.Inserted -= TreeNodes_Inserted;
				TreeNodes.Removed -= TreeNodes_Removed;
				TreeNodes.Cleared -= TreeNodes_Cleared;
				if (m_dataCache != null)
				{
					// Unhooks from the cache because the cache can outlive this tree and would
					// otherwise keep it referenced.
					m_dataCache.TaskDataChanged -= m_dataCache_TaskDataChanged;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or sets the filter control used to filter the displayed channels
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Filter FilterControl
		{
			get { return m_filterControl; }
			set
			{
				// Set once only; a second assignment, even of the same filter, throws.
				if (m_filterControl != null) throw new InvalidOperationException("Filter control is already set");

				m_filterControl = value;
			}
		}

		/// <summary>
		/// Gets or sets the data cache
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SelectionDataCache<TKey> DataCache
		{
			get { return m_dataCache; }
			set
			{
				// Set once only, since the handler attached below is removed only in Dispose;
				// assigning null throws a NullReferenceException after the field is set.
				if (m_dataCache != null) throw new InvalidOperationException("Data cache is already set");

				m_dataCache = value;
				m_dataCache.TaskDataChanged += m_dataCache_TaskDataChanged;
				// The title depends on ShowAllItems and Task, which were not readable before the
				// cache existed.
				RefreshRootNodeTitle();
			}
		}

		/// <summary>
		/// Draws the icon for headers
		/// </summary>
		/// <param name="node">The node for which the icon is drawn</param>
		/// <param name="g">The graphics context in which to draw</param>
		/// <param name="iconRectangle">The rectangle that should be drawn</param>
		protected override void DrawHeaderNodeIcon(TreeNode node, Graphics g, Rectangle iconRectangle)
		{
			//if no nodes in header, draw no data
			if (node.Nodes.Count == 0)
			{
				DrawNoDataIcon(g, iconRectangle);
				return;
			}

			//otherwise, draw a combined icon
			DrawAvailableHeaderIcon(g, iconRectangle, m_dataCache.TaskColor);
		}

		/// <summary>
		/// Draws the icon and text of a child node
		/// </summary>
		/// <param name="node">The node for which the icon is drawn</param>
		/// <param name="g">The graphics context in which to draw</param>
		/// <param name="iconRectangle">The rectangle defining the icon that should be drawn</param>
		/// <param name="textRectangle">The rectangle that should be drawn</param>
		/// <param name="font">The font in which to draw the text</param>
		/// <param name="textColor">The color of the text</param>
		protected override void DrawChildNodeIconAndString(TreeNode node, Graphics g, Rectangle iconRectangle, Rectangle textRectangle, System.Drawing.Font font, Color textColor)
		{
			// Nodes whose Tag is not a DataItemInfo fall through to the base drawing.
			DataItemInfo channelInfo = node.Tag as DataItemInfo;
			if (channelInfo != null)
			{
				bool drawWithOverlay = false;
				IconOverlay iconOverlay = IconOverlay.Undefined;

				//draw icon overlays if cyclic, part or complete undefined
				switch (channelInfo.CombinedState)
				{
					case CombinedDataState.Cyclic:
						iconOverlay = IconOverlay.Cyclic;
						drawWithOverlay = true;
						break;
					// Part-undefined items get the same overlay as fully undefined ones.
					case CombinedDataState.Undefined:
					case CombinedDataState.PartUndefined:
						iconOverlay = IconOverlay.Undefined;
						drawWithOverlay = true;
						break;
					case CombinedDataState.Defined:
					case CombinedDataState.Full:
					default:
						break;
				}

				//draw icon
				if (channelInfo.Icon != null)
				{
					// Only Icon is null-checked; in dark mode DarkIcon is drawn even though it is
					// not checked.
					DrawCustomIcon(g, iconRectangle, ColorScheme.IsDarkMode ? channelInfo.DarkIcon : channelInfo.Icon);
				}

				//draw overlay
				if (drawWithOverlay)
				{
					DrawIconOverlay(g, iconRectangle, iconOverlay);
				}

				//draw text
				System.Windows.Forms.TextRenderer.DrawText(g, channelInfo.DisplayName, font, textRectangle, textColor, NodeTextFormatFlags);

				return;
			}

			base.DrawChildNodeIconAndString(node, g, iconRectangle, textRectangle, font, textColor);
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.GotFocus event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected override void OnGotFocus(EventArgs e)
		{
			//enable filter
			if (m_filterControl != null && !m_filterControl.Enabled)
			{
				// The filter is only enabled while the tree has focus, so its keystrokes come only
				// from this tree.
				m_filterControl.Enabled = true;
			}

			base.OnGotFocus(e);
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.LostFocus event
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected override void OnLostFocus(EventArgs e)
		{
			//disable filter
			if (m_filterControl != null && m_filterControl.Enabled)
			{
				m_filterControl.Enabled = false;
			}

			base.OnLostFocus(e);
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.MouseClick event.
		/// </summary>
		/// <param name="e">A System.Windows.Forms.MouseEventArgs that contains the event data.</param>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			// show context menu if right-button click
			if (e.Button == MouseButtons.Right)
			{
				TreeNode clickedNode = GetNodeAt(e.X, e.Y);
				if (clickedNode != null)
				{
					ShowContextMenu(clickedNode, new Point(e.X, e.Y));
				}
			}
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.PreviewKeyDown event.
		/// </summary>
		/// <param name="e">A System.Windows.Forms.PreviewKeyDownEventArgs that contains the event data.</param>
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			// add F10 to input keys
			if (e.KeyCode == Keys.F10)
			{
				// Marking F10 as an input key makes sure OnKeyDown sees Shift+F10 for the context
				// menu.
				e.IsInputKey = true;
			}

			// The base handler is skipped once the key is claimed as input.
			if (!e.IsInputKey)
			{
				base.OnPreviewKeyDown(e);
			}
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.KeyDown event.
		/// </summary>
		/// <param name="e">A System.Windows.Forms.KeyEventArgs that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			TreeNode selectedNode = SelectedNode;
			if (selectedNode != null && e.Shift && e.KeyCode == Keys.F10)
			{
				e.Handled = true;
				ShowContextMenu(selectedNode, new Point(selectedNode.Bounds.Left + 15, selectedNode.Bounds.Bottom));
			}
			else
			{
				// The assignment sets e.Handled to the filter's result; a key the filter consumes
				// never reaches the base handler.
				if (m_filterControl == null || !(e.Handled = m_filterControl.ProcessKey(e.KeyCode)))
				{
					base.OnKeyDown(e);
				}
			}
		}

		/// <summary>
		/// Shows a context menu at the given position
		/// </summary>
		private void ShowContextMenu(TreeNode selectedNode, Point position)
		{
			bool isSelectedNodeRootNode = selectedNode == RootNode;
			// The separator and View submenu appear only for the root node; child nodes show
			// Select alone.
			m_seperatorToolStripItem.Visible = isSelectedNodeRootNode;
			m_viewToolStripMenuItem.Visible = isSelectedNodeRootNode;

			// Re-syncs the checks from the cache each time because the mode can change elsewhere.
			if (m_dataCache.ShowAllItems)
			{
				m_allItemsToolStripMenuItem.Checked = true;
				m_availableItemsToolStripMenuItem.Checked = false;
			}
			else
			{
				m_allItemsToolStripMenuItem.Checked = false;
				m_availableItemsToolStripMenuItem.Checked = true;
			}

			m_undefinedItemsToolStripMenuItem.Checked = m_dataCache.ShowUndefinedItems;

			m_contextMenu.Show(this, position);
		}

		/// <summary>
		/// Called if the data is changed
		/// </summary>
		private void m_dataCache_TaskDataChanged(object sender, EventArgs e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Called if the filter has been changed
		/// </summary>
		private void AvailableItemsTree_FilterChanged(object sender, EventArgs e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Called if a node is added
		/// </summary>
		private void TreeNodes_Inserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Called if a node is removed
		/// </summary>
		private void TreeNodes_Removed(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Called if all nodes are cleared
		/// </summary>
		private void TreeNodes_Cleared(object sender, EventArgs e)
		{
			RefreshRootNodeTitle();
		}

		/// <summary>
		/// Called if the select menu item is clicked
		/// </summary>
		private void selectToolStripMenuItem_Clicked(object sender, EventArgs e)
		{
			ConfirmSelectedNodes();
		}

		/// <summary>
		/// Called if the all items menu item is clicked
		/// </summary>
		private void m_allItemsToolStripMenuItem_Clicked(object sender, EventArgs e)
		{
			m_dataCache.ShowAllItems = true;
		}

		/// <summary>
		/// Called if the available items menu item is clicked
		/// </summary>
		private void m_availableItemsToolStripMenuItem_Clicked(object sender, EventArgs e)
		{
			m_dataCache.ShowAllItems = false;
		}

		/// <summary>
		/// Called if the show undefined items menu item is clicked
		/// </summary>
		private void m_undefinedItemsToolStripMenuItem_Clicked(object sender, EventArgs e)
		{
			// Toggles the value in the cache; the check mark is refreshed the next time the menu
			// opens.
			m_dataCache.ShowUndefinedItems = !m_dataCache.ShowUndefinedItems;
		}

		/// <summary>
		/// Refreshes the root node title
		/// </summary>
		private void RefreshRootNodeTitle()
		{
			// Expects RootNode to exist; the count covers only the direct children.
			int nrOfNodes = RootNode.Nodes.Count;

			// A filtered tree titles itself by match or no match, whatever the all or available
			// mode.
			if (Filtered)
			{
				if (nrOfNodes > 0)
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
				if (nrOfNodes > 0)
				{
					if (m_dataCache != null && m_dataCache.ShowAllItems)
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
					// With no nodes, it tells apart an empty task from no task or no cache at all.
					if (m_dataCache != null && m_dataCache.Task != null)
					{
						RootTitle = RootNodeEmptyText;
					}
					else
					{
						RootTitle = Resources.NoTask;
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the view all items mode
		/// </summary>
		public void RefreshViewAllItemsMode()
		{
			// For mode changes made outside the context menu; keeps both radio checks opposite
			// each other.
			bool showAll = m_dataCache.ShowAllItems;
			m_allItemsToolStripMenuItem.Checked = showAll;
			m_availableItemsToolStripMenuItem.Checked = !showAll;
			RefreshRootNodeTitle();
		}
	}
}
