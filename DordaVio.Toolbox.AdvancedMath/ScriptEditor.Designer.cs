using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using TabControl = Crownwood.DotNetMagic.Controls.TabControl;

namespace DordaVio.Toolbox.AdvancedMath
{
    partial class ScriptEditor
    {

        #region "Component Designer generated code "
        //Required by the Component Designer
        private IContainer components;

        //NOTE: The following procedure is required by the Component Designer
        //It can be modified using the Component Designer.  Do not modify it
        //using the code editor.
        private SplitContainer m_splitContainer1;
        private SplitContainer m_splitContainer2;
        private TabControl m_csControlTabs;
        private DataGridView m_buildErrorsGrid;
        private FolderView m_folderView;
        private DataGridViewImageColumn m_severityColumn;
        private DataGridViewTextBoxColumn m_defaultOrderColumn;
        private DataGridViewTextBoxColumn m_messageColumn;
        private DataGridViewTextBoxColumn m_sourceColumn;
        private DataGridViewTextBoxColumn m_lineColumn;
        private DataGridViewTextBoxColumn m_columnColumn;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptEditor));
            this.m_splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.m_splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.m_folderView = new FolderView();
            this.m_csControlTabs = new Crownwood.DotNetMagic.Controls.TabControl();
            this.m_buildErrorsGrid = new System.Windows.Forms.DataGridView();
            this.m_severityColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.m_defaultOrderColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_messageColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_sourceColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_lineColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_columnColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_splitContainer1.Panel1.SuspendLayout();
            this.m_splitContainer1.Panel2.SuspendLayout();
            this.m_splitContainer1.SuspendLayout();
            this.m_splitContainer2.Panel1.SuspendLayout();
            this.m_splitContainer2.Panel2.SuspendLayout();
            this.m_splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_buildErrorsGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // m_splitContainer1
            // 
            this.m_splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.m_splitContainer1.Name = "m_splitContainer1";
            this.m_splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_splitContainer1.Panel1
            // 
            this.m_splitContainer1.Panel1.Controls.Add(this.m_splitContainer2);
            // 
            // m_splitContainer1.Panel2
            // 
            this.m_splitContainer1.Panel2.Controls.Add(this.m_buildErrorsGrid);
            this.m_splitContainer1.Size = new System.Drawing.Size(670, 405);
            this.m_splitContainer1.SplitterDistance = 270;
            this.m_splitContainer1.TabIndex = 0;
            // 
            // m_splitContainer2
            // 
            this.m_splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.m_splitContainer2.Name = "m_splitContainer2";
            // 
            // m_splitContainer2.Panel1
            // 
            this.m_splitContainer2.Panel1.Controls.Add(this.m_folderView);
            // 
            // m_splitContainer2.Panel2
            // 
            this.m_splitContainer2.Panel2.Controls.Add(this.m_csControlTabs);
            this.m_splitContainer2.Size = new System.Drawing.Size(670, 270);
            this.m_splitContainer2.SplitterDistance = 218;
            this.m_splitContainer2.TabIndex = 0;
            // 
            // m_folderView
            // 
            this.m_folderView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_folderView.Location = new System.Drawing.Point(0, 0);
            this.m_folderView.Name = "m_folderView";
            this.m_folderView.Size = new System.Drawing.Size(216, 270);
            this.m_folderView.TabIndex = 0;
            this.m_folderView.NewFile += new System.EventHandler(this.m_folderView_NewFile);
            this.m_folderView.RemoveFile += new System.EventHandler(this.m_folderView_RemoveFile);
            this.m_folderView.FileNodeSelected += new System.EventHandler(this.m_folderView_FileNodeSelected);
            this.m_folderView.MoveFile += new System.EventHandler(this.m_folderView_MoveFile);
            // 
            // m_csControlTabs
            // 
            this.m_csControlTabs.Appearance = Crownwood.DotNetMagic.Controls.VisualAppearance.MultiDocument;
            this.m_csControlTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_csControlTabs.IDE2005ExtraTabInset = 10;
            this.m_csControlTabs.Location = new System.Drawing.Point(0, 0);
            this.m_csControlTabs.Name = "m_csControlTabs";
            this.m_csControlTabs.OfficeDockSides = false;
            this.m_csControlTabs.ShowArrows = false;
            this.m_csControlTabs.ShowDropSelect = false;
            this.m_csControlTabs.Size = new System.Drawing.Size(448, 270);
            this.m_csControlTabs.Style = Crownwood.DotNetMagic.Common.VisualStyle.IDE2005;
            this.m_csControlTabs.TabIndex = 1;
            this.m_csControlTabs.TextTips = true;
            this.m_csControlTabs.ClosePressed += new System.EventHandler(this.m_csControlTabs_ClosePressed);
            // 
            // m_buildErrorsGrid
            // 
            this.m_buildErrorsGrid.AllowUserToAddRows = false;
            this.m_buildErrorsGrid.AllowUserToDeleteRows = false;
            this.m_buildErrorsGrid.AllowUserToResizeRows = false;
            this.m_buildErrorsGrid.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_buildErrorsGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_buildErrorsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_buildErrorsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_severityColumn,
            this.m_defaultOrderColumn,
            this.m_messageColumn,
            this.m_sourceColumn,
            this.m_lineColumn,
            this.m_columnColumn});
            this.m_buildErrorsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_buildErrorsGrid.GridColor = System.Drawing.SystemColors.ControlLight;
            this.m_buildErrorsGrid.Location = new System.Drawing.Point(0, 0);
            this.m_buildErrorsGrid.Name = "m_buildErrorsGrid";
            this.m_buildErrorsGrid.ReadOnly = true;
            this.m_buildErrorsGrid.RowHeadersVisible = false;
            this.m_buildErrorsGrid.RowTemplate.Height = 18;
            this.m_buildErrorsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_buildErrorsGrid.Size = new System.Drawing.Size(670, 131);
            this.m_buildErrorsGrid.TabIndex = 6;
            this.m_buildErrorsGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_resultsGrid_DoubleClick);
            // 
            // m_severityColumn
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.NullValue = resources.GetObject("dataGridViewCellStyle2.NullValue");
            dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.m_severityColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.m_severityColumn.HeaderText = "";
            this.m_severityColumn.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.m_severityColumn.Name = "m_severityColumn";
            this.m_severityColumn.ReadOnly = true;
            this.m_severityColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.m_severityColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.m_severityColumn.ToolTipText = "Severity";
            this.m_severityColumn.Width = 20;
            // 
            // m_defaultOrderColumn
            // 
            this.m_defaultOrderColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.m_defaultOrderColumn.HeaderText = "";
            this.m_defaultOrderColumn.Name = "m_defaultOrderColumn";
            this.m_defaultOrderColumn.ReadOnly = true;
            this.m_defaultOrderColumn.ToolTipText = "Default Order";
            this.m_defaultOrderColumn.Width = 17;
            // 
            // m_messageColumn
            // 
            this.m_messageColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.m_messageColumn.FillWeight = 300F;
            this.m_messageColumn.HeaderText = "Description";
            this.m_messageColumn.Name = "m_messageColumn";
            this.m_messageColumn.ReadOnly = true;
            // 
            // m_sourceColumn
            // 
            this.m_sourceColumn.FillWeight = 150F;
            this.m_sourceColumn.HeaderText = "File";
            this.m_sourceColumn.Name = "m_sourceColumn";
            this.m_sourceColumn.ReadOnly = true;
            this.m_sourceColumn.Width = 200;
            // 
            // m_lineColumn
            // 
            this.m_lineColumn.HeaderText = "Line";
            this.m_lineColumn.Name = "m_lineColumn";
            this.m_lineColumn.ReadOnly = true;
            this.m_lineColumn.Width = 30;
            // 
            // m_columnColumn
            // 
            this.m_columnColumn.HeaderText = "Column";
            this.m_columnColumn.Name = "m_columnColumn";
            this.m_columnColumn.ReadOnly = true;
            this.m_columnColumn.Width = 50;
            // 
            // ScriptEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_splitContainer1);
            this.Name = "ScriptEditor";
            this.Size = new System.Drawing.Size(670, 405);
            this.m_splitContainer1.Panel1.ResumeLayout(false);
            this.m_splitContainer1.Panel2.ResumeLayout(false);
            this.m_splitContainer1.ResumeLayout(false);
            this.m_splitContainer2.Panel1.ResumeLayout(false);
            this.m_splitContainer2.Panel2.ResumeLayout(false);
            this.m_splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_buildErrorsGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
