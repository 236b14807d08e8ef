namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    ///  A toolbar for specifying the sorting order of a list of items.
    /// </summary>
    partial class OrderingToolBar
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonMoveDown = new DordaVio.Toolbox.Displays.CustomToolStripButton();
            this.toolStripButtonMoveUp = new DordaVio.Toolbox.Displays.CustomToolStripButton();
            this.toolStripButtonSortDescending = new DordaVio.Toolbox.Displays.CustomToolStripButton();
            this.toolStripButtonSortAscending = new DordaVio.Toolbox.Displays.CustomToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonMoveDown,
            this.toolStripButtonMoveUp,
            this.toolStripButtonSortDescending,
            this.toolStripButtonSortAscending});
            this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Padding = new System.Windows.Forms.Padding(0);
            this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip.Size = new System.Drawing.Size(323, 25);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripButtonMoveDown
            // 
            this.toolStripButtonMoveDown.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonMoveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonMoveDown.Enabled = false;
            this.toolStripButtonMoveDown.Image = global::DordaVio.Toolbox.Displays.Properties.Resources.MoveDown;
            this.toolStripButtonMoveDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMoveDown.Margin = new System.Windows.Forms.Padding(1, 0, 0, 2);
            this.toolStripButtonMoveDown.Name = "toolStripButtonMoveDown";
            this.toolStripButtonMoveDown.Size = new System.Drawing.Size(23, 23);
            this.toolStripButtonMoveDown.ToolTipText = "Move selected item(s) down";
            this.toolStripButtonMoveDown.Click += new System.EventHandler(this.toolStripButtonMoveDown_Click);
            // 
            // toolStripButtonMoveUp
            // 
            this.toolStripButtonMoveUp.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonMoveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonMoveUp.Enabled = false;
            this.toolStripButtonMoveUp.Image = global::DordaVio.Toolbox.Displays.Properties.Resources.MoveUp;
            this.toolStripButtonMoveUp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMoveUp.Margin = new System.Windows.Forms.Padding(1, 0, 0, 2);
            this.toolStripButtonMoveUp.Name = "toolStripButtonMoveUp";
            this.toolStripButtonMoveUp.Size = new System.Drawing.Size(23, 23);
            this.toolStripButtonMoveUp.ToolTipText = "Move selected item(s) up";
            this.toolStripButtonMoveUp.Click += new System.EventHandler(this.toolStripButtonMoveUp_Click);
            // 
            // toolStripButtonSortDescending
            // 
            this.toolStripButtonSortDescending.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonSortDescending.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSortDescending.Enabled = false;
            this.toolStripButtonSortDescending.Image = global::DordaVio.Toolbox.Displays.Properties.Resources.SortDescending;
            this.toolStripButtonSortDescending.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSortDescending.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSortDescending.Margin = new System.Windows.Forms.Padding(1, 0, 0, 2);
            this.toolStripButtonSortDescending.Name = "toolStripButtonSortDescending";
            this.toolStripButtonSortDescending.Size = new System.Drawing.Size(23, 23);
            this.toolStripButtonSortDescending.ToolTipText = "Sort in descending order";
            this.toolStripButtonSortDescending.Click += new System.EventHandler(this.toolStripButtonSortDescending_Click);
            // 
            // toolStripButtonSortAscending
            // 
            this.toolStripButtonSortAscending.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonSortAscending.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSortAscending.Enabled = false;
            this.toolStripButtonSortAscending.Image = global::DordaVio.Toolbox.Displays.Properties.Resources.SortAscending;
            this.toolStripButtonSortAscending.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSortAscending.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSortAscending.Margin = new System.Windows.Forms.Padding(1, 0, 0, 2);
            this.toolStripButtonSortAscending.Name = "toolStripButtonSortAscending";
            this.toolStripButtonSortAscending.Size = new System.Drawing.Size(23, 23);
            this.toolStripButtonSortAscending.ToolTipText = "Sort in ascending order";
            this.toolStripButtonSortAscending.Click += new System.EventHandler(this.toolStripButtonSortAscending_Click);
            // 
            // OrderingToolBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.toolStrip);
            this.Margin = new System.Windows.Forms.Padding(3, 0, 0, 4);
            this.MaximumSize = new System.Drawing.Size(0, 25);
            this.Name = "OrderingToolBar";
            this.Size = new System.Drawing.Size(323, 25);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private CustomToolStripButton toolStripButtonMoveDown;
        private CustomToolStripButton toolStripButtonMoveUp;
        private CustomToolStripButton toolStripButtonSortDescending;
        private CustomToolStripButton toolStripButtonSortAscending;
    }
}
