/*
 * Lays out a channel selection page as a horizontal split: the available-channels tree with its
 * filter in the upper panel, and the selected-channels tree with its ordering toolbar in the lower
 * one. The constructor first builds these controls, then gives both trees one data cache created
 * for this page, attaches the filter and toolbar, and hands every piece to Init.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// A configuration page for the channel selection
	/// </summary>
	[ConfigurationPage("Channels")]
	public sealed class ChannelSelectionConfigurationPage : SelectionConfigurationPage<QuantifiedName>
	{
		#region Member Variables
		private IContainer components;
		private CustomSplitContainer m_splitContainer;
		private Filter m_filter;
		private AvailableChannelsTree m_availableTree;
		private SelectedChannelsTree m_selectedTree;
		private OrderingToolBar m_orderingToolBar;
		#endregion

		/// <summary>
		/// Constructs a new channel selection configuration page
		/// </summary>
		public ChannelSelectionConfigurationPage()
			: base()
		{
			// Must run first: the lines below use the child controls created here, and those
			// fields would still be null before it.
			InitializeComponent();

			// Both trees get this same cache instance, so they read one shared set of selection
			// data.
			var dataCache = new ChannelSelectionDataFactoryDataCache(this);
			m_availableTree.DataCache = dataCache;
			m_selectedTree.DataCache = dataCache;
			m_availableTree.FilterControl = m_filter;
			m_selectedTree.OrderingToolBar = m_orderingToolBar;

			Init(m_availableTree, m_filter, m_selectedTree, m_splitContainer, dataCache);
		}

		/// <summary>
		/// Creates a key using the given text
		/// </summary>
		protected override QuantifiedName CreateKey(string text)
		{
			return new QuantifiedName(text);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the System.Windows.Forms.UserControl
		/// and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to releases only unmanaged resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Win. Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			m_splitContainer = new CustomSplitContainer();
			m_availableTree = new AvailableChannelsTree();
			m_filter = new Filter();
			m_selectedTree = new SelectedChannelsTree();
			m_orderingToolBar = new OrderingToolBar();
			m_splitContainer.Panel1.SuspendLayout();
			m_splitContainer.Panel2.SuspendLayout();
			m_splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_splitContainer
			// 
			m_splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			m_splitContainer.Location = new System.Drawing.Point(0, 0);
			m_splitContainer.Name = "m_splitContainer";
			m_splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// m_splitContainer.Panel1
			// 
			m_splitContainer.Panel1.Controls.Add(m_availableTree);
			m_splitContainer.Panel1.Controls.Add(m_filter);
			m_splitContainer.Panel1MinSize = 50;
			// 
			// m_splitContainer.Panel2
			// 
			m_splitContainer.Panel2.Controls.Add(m_selectedTree);
			m_splitContainer.Panel2.Controls.Add(m_orderingToolBar);
			m_splitContainer.Size = new System.Drawing.Size(255, 536);
			m_splitContainer.SplitterDistance = 320;
			m_splitContainer.SplitterWidth = 6;
			m_splitContainer.TabIndex = 4;
			m_splitContainer.TabStop = false;
			// 
			// m_availableTree
			// 
			m_availableTree.BorderStyle = BorderStyle.None;
			m_availableTree.Dock = DockStyle.Fill;
			m_availableTree.DrawMode = TreeViewDrawMode.OwnerDrawAll;
			m_availableTree.Location = new Point(0, 0);
			m_availableTree.Name = "m_selectionTree";
			m_availableTree.Size = new Size(255, 300);
			m_availableTree.Sorted = true;
			m_availableTree.TabIndex = 4;
			// 
			// m_filter
			// 
			m_filter.BackColor = SystemColors.ButtonFace;
			m_filter.Dock = System.Windows.Forms.DockStyle.Bottom;
			m_filter.Location = new System.Drawing.Point(0, 300);
			m_filter.Name = "m_filter";
			m_filter.Size = new System.Drawing.Size(255, 19);
			m_filter.Enabled = false;
			m_filter.TabIndex = 3;
			//
			// m_selectedTree
			//
			m_selectedTree.BorderStyle = BorderStyle.None;
			m_selectedTree.Dock = DockStyle.Fill;
			m_selectedTree.DrawMode = TreeViewDrawMode.OwnerDrawAll;
			m_selectedTree.Location = new Point(0, 23);
			m_selectedTree.Name = "m_selectedTree";
			m_selectedTree.Size = new Size(255, 209);
			m_selectedTree.Sorted = true;
			m_selectedTree.TabIndex = 0;
			//
			// m_orderingToolBar
			//
			m_orderingToolBar.BackColor = System.Drawing.Color.Transparent;
			m_orderingToolBar.Dock = DockStyle.Top;
			m_orderingToolBar.Location = new Point(0, 0);
			m_orderingToolBar.Name = "m_orderingToolBar";
			m_orderingToolBar.Size = new System.Drawing.Size(255, 23);
			m_orderingToolBar.TabIndex = 5;
			// 
			// ChannelSelectionConfigurationPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(m_splitContainer);
			this.Name = "ChannelSelectionConfigurationPage";
			this.Size = new System.Drawing.Size(255, 536);
			m_splitContainer.Panel1.ResumeLayout(false);
			m_splitContainer.Panel2.ResumeLayout(false);
			m_splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
