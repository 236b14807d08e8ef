namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An abstract page displaying properties of selected items.
    /// </summary>
    partial class PropertiesList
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
            this.components = new System.ComponentModel.Container();
            this.m_noPropertiesLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_noPropertiesLabel
            // 
            this.m_noPropertiesLabel.ForeColor = ColorScheme.GrayTextColor;
            this.m_noPropertiesLabel.Font = new System.Drawing.Font(this.Font.FontFamily, 10F, System.Drawing.FontStyle.Bold);
            this.m_noPropertiesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_noPropertiesLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.m_noPropertiesLabel_Paint);
            this.m_noPropertiesLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // PropertiesList
            // 
            this.Controls.Add(this.m_noPropertiesLabel);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Size = new System.Drawing.Size(255, 536);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_noPropertiesLabel;
    }
}
