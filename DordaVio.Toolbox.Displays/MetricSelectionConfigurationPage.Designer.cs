namespace DordaVio.Toolbox.Displays
{
	partial class MetricSelectionConfigurationPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_splitContainer = new CustomSplitContainer();
			this.m_availableTree = new AvailableMetricsTree();
			this.m_filter = new Forms.Filter();
			this.m_selectedTree = new SelectedMetricsTree();
			this.m_orderingToolBar = new OrderingToolBar();
			this.m_splitContainer.Panel1.SuspendLayout();
			this.m_splitContainer.Panel2.SuspendLayout();
			this.m_splitContainer.SuspendLayout();
			this.SuspendLayout();
			//
			// m_splitContainer
			//
			this.m_splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_splitContainer.Location = new System.Drawing.Point(0, 0);
			this.m_splitContainer.Name = "m_splitContainer";
			this.m_splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// m_splitContainer.Panel1
			//
			this.m_splitContainer.Panel1.Controls.Add(this.m_availableTree);
			this.m_splitContainer.Panel1.Controls.Add(this.m_filter);
			this.m_splitContainer.Panel1MinSize = 50;
			//
			// m_splitContainer.Panel2
			//
			this.m_splitContainer.Panel2.Controls.Add(this.m_selectedTree);
			this.m_splitContainer.Panel2.Controls.Add(this.m_orderingToolBar);
			this.m_splitContainer.Size = new System.Drawing.Size(255, 536);
			this.m_splitContainer.SplitterDistance = 320;
			this.m_splitContainer.SplitterWidth = 6;
			this.m_splitContainer.TabIndex = 4;
			this.m_splitContainer.TabStop = false;
			//
			// m_availableTree
			//
			this.m_availableTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_availableTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_availableTree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.m_availableTree.Location = new System.Drawing.Point(0, 0);
			this.m_availableTree.Name = "m_selectionTree";
			this.m_availableTree.Size = new System.Drawing.Size(255, 300);
			this.m_availableTree.Sorted = true;
			this.m_availableTree.TabIndex = 4;
			//
			// m_filter
			//
			this.m_filter.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.m_filter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_filter.Location = new System.Drawing.Point(0, 300);
			this.m_filter.Name = "m_filter";
			this.m_filter.Size = new System.Drawing.Size(255, 19);
			this.m_filter.Enabled = false;
			this.m_filter.TabIndex = 3;
			//
			// m_selectedTree
			//
			this.m_selectedTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_selectedTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_selectedTree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.m_selectedTree.Location = new System.Drawing.Point(0, 23);
			this.m_selectedTree.Name = "m_selectedTree";
			this.m_selectedTree.Size = new System.Drawing.Size(255, 209);
			this.m_selectedTree.Sorted = true;
			this.m_selectedTree.TabIndex = 0;
			//
			// m_orderingToolBar
			//
			this.m_orderingToolBar.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.m_orderingToolBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_orderingToolBar.Location = new System.Drawing.Point(0, 0);
			this.m_orderingToolBar.Name = "m_orderingToolBar";
			this.m_orderingToolBar.Size = new System.Drawing.Size(255, 23);
			this.m_orderingToolBar.TabIndex = 5;
			//
			// MetricSelectionConfigurationPage
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_splitContainer);
			this.Name = "MetricSelectionConfigurationPage";
			this.Size = new System.Drawing.Size(255, 536);
			this.m_splitContainer.Panel1.ResumeLayout(false);
			this.m_splitContainer.Panel2.ResumeLayout(false);
			this.m_splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		CustomSplitContainer m_splitContainer;
		Forms.Filter m_filter;
		AvailableMetricsTree m_availableTree;
		SelectedMetricsTree m_selectedTree;
		OrderingToolBar m_orderingToolBar;

		#endregion
	}
}
