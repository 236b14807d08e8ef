/*
 * Builds the dash selection page: a tree of available dashes with a filter docked beneath it,
 * split horizontally from a tree of the selected dash. The constructor lays out the controls and
 * gives both trees one data cache. It links the filter to the available tree and then hands every
 * part to the base class's Init.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays.Dash.ConfigurationPages
{
	/// <summary>
	/// A configuration page for the dash selection: the dashes configured in the data selections
	/// of the display's task, and the one the Dash display shows.
	/// </summary>
	[ConfigurationPage("Dashes")]
	public sealed class DashSelectionConfigurationPage : SelectionConfigurationPage<String>
	{
		#region Member Variables
		private CustomSplitContainer m_splitContainer;
		private Filter m_filter;
		private AvailableDashesTree m_availableTree;
		private SelectedDashesTree m_selectedTree;
		#endregion

		/// <summary>
		/// Constructs a new dash selection configuration page
		/// </summary>
		public DashSelectionConfigurationPage()
			: base()
		{
			InitializeComponent();

			// One cache serves both trees, so they see the same dash names and states.
			var dataCache = new DashSelectionDataCache(this);
			m_availableTree.DataCache = dataCache;
			m_selectedTree.DataCache = dataCache;
			m_availableTree.FilterControl = m_filter;

			// Init comes last, after the trees have their cache and filter.
			Init(m_availableTree, m_filter, m_selectedTree, m_splitContainer, dataCache);
		}

		/// <summary>
		/// A dash is known by its name.
		/// </summary>
		protected override String CreateKey(String text)
		{
			return text;
		}

		#region Win. Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			m_splitContainer = new CustomSplitContainer();
			m_availableTree = new AvailableDashesTree();
			m_filter = new Filter();
			m_selectedTree = new SelectedDashesTree();
			m_splitContainer.Panel1.SuspendLayout();
			m_splitContainer.Panel2.SuspendLayout();
			m_splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_splitContainer
			// 
			m_splitContainer.Dock = DockStyle.Fill;
			m_splitContainer.Location = new Point(0, 0);
			m_splitContainer.Name = "m_splitContainer";
			m_splitContainer.Orientation = Orientation.Horizontal;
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
			m_splitContainer.Size = new Size(255, 536);
			m_splitContainer.SplitterDistance = 420;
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
			m_availableTree.Name = "m_availableTree";
			m_availableTree.Size = new Size(255, 400);
			m_availableTree.Sorted = true;
			m_availableTree.TabIndex = 4;
			// 
			// m_filter
			// 
			m_filter.BackColor = SystemColors.ButtonFace;
			m_filter.Dock = DockStyle.Bottom;
			m_filter.Location = new Point(0, 400);
			m_filter.Name = "m_filter";
			m_filter.Size = new Size(255, 19);
			m_filter.Enabled = false;
			m_filter.TabIndex = 3;
			//
			// m_selectedTree
			//
			m_selectedTree.BorderStyle = BorderStyle.None;
			m_selectedTree.Dock = DockStyle.Fill;
			m_selectedTree.DrawMode = TreeViewDrawMode.OwnerDrawAll;
			m_selectedTree.Location = new Point(0, 0);
			m_selectedTree.Name = "m_selectedTree";
			m_selectedTree.Size = new Size(255, 110);
			m_selectedTree.Sorted = true;
			m_selectedTree.TabIndex = 0;
			// 
			// DashSelectionConfigurationPage
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(m_splitContainer);
			this.Name = "DashSelectionConfigurationPage";
			this.Size = new Size(255, 536);
			m_splitContainer.Panel1.ResumeLayout(false);
			m_splitContainer.Panel2.ResumeLayout(false);
			m_splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
