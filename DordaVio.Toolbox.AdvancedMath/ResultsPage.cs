using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Final wizard page. It shows the text returned by the export.
    /// </summary>
    internal class ResultsPage : System.Windows.Forms.UserControl, IToolboxWizardPage
    {
        #region Controls
        private System.Windows.Forms.RichTextBox m_result;
        #endregion
        private IWizardPages m_wizard;
        private System.ComponentModel.IContainer components;
        
        #region Constructor
        /// <summary>
        /// Initialise a new instance of the ResultsPage class.
        /// </summary>
        /// <param name="wizard"></param>
        public ResultsPage(IWizardPages wizard) : base()
        {
            InitializeComponent();
            m_wizard = wizard;
        }
        #endregion

        #region IToolboxWizardPage Members

        public void AddResult(string result)
        {
            // Appends rather than replaces, so each visit that reruns the export adds another
            // block of text below the earlier ones.
            m_result.Text += result;
        }

        public void SetActive()
        {
            // Activating this page is what runs the export. Reaching the page through Next
            // therefore triggers the work.
            m_wizard.DoResult();
        }

        public bool IsDisplayed()
        {
            // Always part of the page list.
            return true;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Override for the Form Dispose method so that we can do our required cleanup operations
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components before the base control is disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region "Windows Form Designer generated code"

        /// <summary>
        /// Required method for Designer support - do not use the code editor to modify
        /// the contents of this method.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_result = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_result
            // 
            this.m_result.Location = new System.Drawing.Point(27, 20);
            this.m_result.Name = "m_result";
            this.m_result.ReadOnly = true;
            this.m_result.Size = new System.Drawing.Size(441, 211);
            this.m_result.TabIndex = 0;
            this.m_result.Text = "";
            // 
            // ResultsPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(m_result);
            this.Name = "ResultsPage";
            this.Size = new System.Drawing.Size(501, 258);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
