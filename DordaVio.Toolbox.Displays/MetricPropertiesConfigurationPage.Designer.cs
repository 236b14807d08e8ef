namespace DordaVio.Toolbox.Displays
{
    partial class MetricPropertiesConfigurationPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_splitContainer = new Displays.CustomSplitContainer();
            this.m_configurationTree = new Displays.MetricsConfigurationTree(m_isGlobal);
            this.m_filter = new global::DordaVio.Toolbox.Forms.Filter();
            this.m_propertiesList = new Displays.MetricPropertiesList();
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
            this.m_splitContainer.Panel1.Controls.Add(this.m_configurationTree);
            this.m_splitContainer.Panel1.Controls.Add(this.m_filter);
            this.m_splitContainer.Panel1MinSize = 50;
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_propertiesList);
            this.m_splitContainer.Size = new System.Drawing.Size(255, 536);
            this.m_splitContainer.SplitterDistance = 320;
            this.m_splitContainer.SplitterWidth = 6;
            this.m_splitContainer.TabIndex = 4;
            this.m_splitContainer.TabStop = false;
            // 
            // m_configurationTree
            // 
            this.m_configurationTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_configurationTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_configurationTree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.m_configurationTree.Location = new System.Drawing.Point(0, 0);
            this.m_configurationTree.Name = "m_configurationTree";
            this.m_configurationTree.Size = new System.Drawing.Size(255, 316);
            this.m_configurationTree.Sorted = true;
            this.m_configurationTree.TabIndex = 4;
            // 
            // m_filter
            // 
            this.m_filter.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.m_filter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_filter.Location = new System.Drawing.Point(0, 289);
            this.m_filter.Name = "m_filter";
            this.m_filter.Size = new System.Drawing.Size(255, 19);
            this.m_filter.Enabled = false;
            this.m_filter.TabIndex = 3;
            // 
            // m_propertiesList
            // 
            this.m_propertiesList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_propertiesList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertiesList.Location = new System.Drawing.Point(0, 33);
            this.m_propertiesList.Name = "m_propertiesList";
            this.m_propertiesList.Size = new System.Drawing.Size(255, 209);
            this.m_propertiesList.TabIndex = 0;
            // 
            // MetricPropertiesConfigurationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_splitContainer);
            this.Name = "MetricPropertiesConfigurationPage";
            this.Size = new System.Drawing.Size(255, 536);
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private CustomSplitContainer m_splitContainer;
        private Forms.Filter m_filter;
        private MetricsConfigurationTree m_configurationTree;
        private MetricPropertiesList m_propertiesList;
    }
}
