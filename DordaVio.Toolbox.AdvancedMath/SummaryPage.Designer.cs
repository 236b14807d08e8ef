using System.ComponentModel;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    partial class SummaryPage
    {

        #region "Component Designer generated code "
        //Required by the Component Designer
        private IContainer components;

        //NOTE: The following procedure is required by the Component Designer
        //It can be modified using the Component Designer.  Do not modify it
        //using the code editor.
        private RichTextBox m_summary;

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
            this.m_summary = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_summary
            // 
            this.m_summary.Location = new System.Drawing.Point(27, 20);
            this.m_summary.Name = "m_summary";
            this.m_summary.ReadOnly = true;
            this.m_summary.Size = new System.Drawing.Size(441, 211);
            this.m_summary.TabIndex = 0;
            this.m_summary.Text = "";
            // 
            // SummaryPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.m_summary);
            this.Name = "SummaryPage";
            this.Size = new System.Drawing.Size(501, 258);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
