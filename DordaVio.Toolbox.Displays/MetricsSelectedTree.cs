using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// Tree of the metrics already picked. The root title switches between "Selected Metrics" and
	/// "No Selection" as child nodes come and go, and every node offers a Remove context menu.
	/// </summary>
	internal sealed class MetricsSelectedTree : BaseConfigurationPageTree, IMessageFilter
	{
		/// <summary>
		/// These are the Win32 key-down and system key-down message codes, the only messages
		/// PreFilterMessage inspects.
		/// </summary>
		private const int KeyDownWindowsMessageCode = 0x0100;
		private const int SystemKeyDownWindowsMessageCode = 0x0104;

		private const string RootNodeNotEmptyText = "Selected Metrics";
		private const string RootNodeEmptyText = "No Selection";

	#region Private Fields

		/// <summary>
		/// The page sets this filter once. The setter throws on a second assignment, so it cannot
		/// be swapped while the tree is live.
		/// </summary>
		private SelectionConfigurationPageKeyFilter m_parentMessageFilter;
		/// <summary>
		/// This cache supplies the partial-display flag for the header and the state of each item.
		/// It can be set only once.
		/// </summary>
		private SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar> m_dataCache;
		private readonly ContextMenu m_contextMenu;
		private IContainer components;

	#endregion

	#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MetricsSelectedTree"/> class.
		/// </summary>
		public MetricsSelectedTree() : base(RootNodeEmptyText)
		{
			InitializeComponent();

			// Create Context Menu
			MenuItem removeMenuItem = new MenuItem("&Remove", RemoveMenuItemClicked);
			// This is a separate menu shown by hand from the mouse and Shift+F10 handlers. It is
			// not assigned to the control's ContextMenu property.
			m_contextMenu = new ContextMenu(new MenuItem[] { removeMenuItem });

			// Customise BaseClass
			TreeViewNodeSorter = new QuantifiedNameNodeSorter();

			// Hook Events
			TreeNodes.Inserted += TreeNodesInserted;
			TreeNodes.Removed += TreeNodesRemoved;
			TreeNodes.Cleared += TreeNodesCleared;
		}

	#endregion

	#region Public Properties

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
				// Set-once rule: the first value is kept and any later assignment throws, even one
				// that passes null.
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
				}
				else
				{
					throw new Exception("Data cache is already set");
				}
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
			// When the root has no children, the no-data icon is drawn and the cache is not
			// touched. Once children exist, the cache must already be set or the read below fails.
			if (node.Nodes.Count == 0)
			{
				DrawNoDataIcon(g, iconRectangle);
			}
			else
			{
				DrawSelectedItemsHeaderIcon(g, iconRectangle);

				// The Partial overlay appears when the cache reports that not every selected item
				// is shown in the list.
				if (!m_dataCache.FullyDisplayedSelectedList)
				{
					DrawIconOverlay(g, iconRectangle, IconOverlay.Partial);
				}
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
			// Children without a DataItemInfo tag fall back to the base drawing.
			var info = node.Tag as SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.DataItemInfo;
			if (info != null)
			{
				// Obtain Icon Overlay
				IconOverlay iconOverlay = IconOverlay.None;
				// A hidden item always gets the NotDisplayed overlay, whatever its state. A
				// displayed item gets an overlay only when it is cyclic, undefined or
				// part-undefined.
				if (info.Displayed)
				{
					switch (info.CombinedState)
					{
						case SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.CombinedDataState.Cyclic:
							iconOverlay = IconOverlay.Cyclic;
							break;
						case SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.CombinedDataState.Undefined:
						case SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>.CombinedDataState.PartUndefined:
							iconOverlay = IconOverlay.Undefined;
							break;
					}
				}
				else
				{
					iconOverlay = IconOverlay.NotDisplayed;
				}

				// Draw Icon
				DrawCustomIcon(g, iconRectangle, info.Icon);
				if (iconOverlay != IconOverlay.None)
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
			// The page-level filter sees each key message first. The base TreeView handling runs
			// only when that filter does not claim the message.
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

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			// A right-click on an empty area shows no menu. Only a click that lands on a node
			// does.
			if (e.Button == MouseButtons.Right)
			{
				TreeNode clickedNode = GetNodeAt(e.X, e.Y);

				// Is Node Valid ?
				if (clickedNode != null)
				{
					// Show Context Menu
					m_contextMenu.Show(this, new Point(e.X, e.Y));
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
				m_contextMenu.Show(this, new Point(selectedNode.Bounds.Left + 15, selectedNode.Bounds.Bottom));
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

	#endregion

	#region Private Methods

		/// <summary>
		/// Handles the Inserted event of the TreeNodes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DordaVio.CollectionWithEventItemEventArgs&lt;TreeNode&gt;"/> instance containing the event data.</param>
		private void TreeNodesInserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
		{
			// Node Count > 0 ?
			if (TreeNodes.Count > 0)
			{
				// Set Root Title
				RootTitle = RootNodeNotEmptyText;
			}
		}

		/// <summary>
		/// Handles the Removed event of the TreeNodes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DordaVio.CollectionWithEventItemEventArgs&lt;TreeNode&gt;"/> instance containing the event data.</param>
		private void TreeNodesRemoved(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
		{
			// Node Count = 0 ?
			if (TreeNodes.Count == 0)
			{
				// Set Root Title
				RootTitle = RootNodeEmptyText;
			}
		}

		/// <summary>
		/// Handles the Cleared event of the TreeNodes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TreeNodesCleared(object sender, EventArgs e)
		{
			// Node Count = 0 ?
			if (TreeNodes.Count == 0)
			{
				// Set Root Title
				RootTitle = RootNodeEmptyText;
			}
		}

		/// <summary>
		/// Handles the Clicked event of the RemoveMenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void RemoveMenuItemClicked(object sender, EventArgs e)
		{
			// Removes the nodes currently selected in the tree, using the base class's own
			// removal.
			ClearSelectedNodes();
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
			// Fed messages aimed at other controls, so that navigation keys still move this tree.
			// It always returns false, so the original message is still delivered.
			if (message.Msg == KeyDownWindowsMessageCode || message.Msg == SystemKeyDownWindowsMessageCode)
			{
				// Retrieve KeyData from Message
				Keys keyData = (Keys)((int)message.WParam & 0xFFFF);

				// Only the low 16 bits, the virtual key code, are kept. The forwarded KeyEventArgs
				// therefore never carries Shift, Ctrl or Alt.
				switch (keyData)
				{
					case Keys.PageUp:		case Keys.PageDown:
					case Keys.End:			case Keys.Home:
					case Keys.Left:			case Keys.Up:
					case Keys.Right:		case Keys.Down:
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
					// Releases anything the designer placed in the components container.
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
			Name = "MetricSelectedTree";
			ResumeLayout(false);
		}

	#endregion
	}
}
