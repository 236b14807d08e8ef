/*
 * A wizard page with a text box for a file path and a browse button that fills it from an open or
 * save dialog. Every change to the text, and each activation by the wizard, recomputes the host's
 * buttons so Next is offered only while the path is non-empty. FileName reads and writes the text
 * box directly, so the owning wizard sees the current path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Wizard page for selecting the file to use.
    /// </summary>
    internal class FileLocationPage : System.Windows.Forms.UserControl,IToolboxWizardPage
    {
        #region Controls
        private System.Windows.Forms.Button m_fileOpen;
        private System.Windows.Forms.TextBox m_fileLocation;
        private System.Windows.Forms.Label label1;
        #endregion
        private IWizardPages m_wizard;
        /// <summary>
        /// true shows an open dialog that insists the file exists; false shows a save dialog that
        /// allows new names.
        /// </summary>
        private bool m_fileOpenDialog;
        private System.ComponentModel.IContainer components;
        
        #region Constructor
        /// <summary>
        /// Initialise a new instance of the FileLocationPage class.
        /// </summary>
        /// <param name="wizard"></param>
        public FileLocationPage(IWizardPages wizard,bool fileOpenDialog) : base()
        {
            InitializeComponent();
            m_wizard = wizard;
            m_fileOpenDialog = fileOpenDialog;
        }
        #endregion

        #region IToolboxWizardPage Members

        public void SetActive()
        {
            UpdateButtons();
        }

        /// <summary>
        /// Always true, so the wizard always includes this page.
        /// </summary>
        public bool IsDisplayed()
        {
            return true;
        }
        #endregion

        #region public methods

        private void m_fileOpen_Click(object sender, System.EventArgs e)
        {
            FileDialog dlg;
            if (m_fileOpenDialog)
            {
                dlg = new OpenFileDialog();
                dlg.CheckFileExists = true;
            }
            else
            {
                dlg = new SaveFileDialog();
                dlg.CheckFileExists = false;
            }
            // The dialog opens on the current text, and only an OK result replaces it; a cancelled
            // dialog leaves the path unchanged.
            dlg.FileName = m_fileLocation.Text;
            // With AddExtension and DefaultExt, a name chosen without an extension comes back
            // ending in .pxa.
            dlg.AddExtension = true;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = "pxa";
            dlg.Filter = "Lorlaria Advanced Math Defintions (*.pxa)|*.pxa";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                m_fileLocation.Text = dlg.FileName;
            }
        }

        public string FileName
        {
            get
            {
                return m_fileLocation.Text;
            }
            set
            {
                // Setting a different value raises TextChanged and so re-runs UpdateButtons.
                m_fileLocation.Text = value;
            }
        }

        private void m_fileLocation_TextChanged(object sender, System.EventArgs e)
        {
            UpdateButtons();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Update the button statuses for this wizard page
        /// </summary>
        private void UpdateButtons()
        {
            // Back is always offered; Next only for non-empty text, and text of only spaces counts
            // as non-empty.
            WizardButtons buttons=WizardButtons.Back|WizardButtons.Cancel|WizardButtons.Help;
            if (m_fileLocation.Text.Length > 0)
            {
                buttons |= WizardButtons.Next;
            }
            // Goes through the owner's Wizard property, so that must be set before this page is
            // activated or edited.
            m_wizard.Wizard.SetWizardButtons(buttons);
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Override for the Form Dispose method so that we can do our required cleanup operations
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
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
            this.m_fileOpen = new System.Windows.Forms.Button();
            this.m_fileLocation = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_fileOpen
            // 
            this.m_fileOpen.Location = new System.Drawing.Point(369, 78);
            this.m_fileOpen.Name = "m_fileOpen";
            this.m_fileOpen.Size = new System.Drawing.Size(27, 23);
            this.m_fileOpen.TabIndex = 1;
            this.m_fileOpen.Text = "...";
            this.m_fileOpen.UseVisualStyleBackColor = true;
            this.m_fileOpen.Click += new System.EventHandler(this.m_fileOpen_Click);
            // 
            // m_fileLocation
            // 
            this.m_fileLocation.Location = new System.Drawing.Point(49, 80);
            this.m_fileLocation.Name = "m_fileLocation";
            this.m_fileLocation.Size = new System.Drawing.Size(314, 20);
            this.m_fileLocation.TabIndex = 0;
            this.m_fileLocation.TextChanged += new System.EventHandler(this.m_fileLocation_TextChanged);
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label1.Location = new System.Drawing.Point(46, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(407, 34);
            this.label1.TabIndex = 2;
            this.label1.Text = "Select the file that you want to use.  You can either enter the path manually bel" +
                "ow, or use the browse button.";
            // 
            // FileLocationPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.label1);
            this.Controls.Add(m_fileLocation);
            this.Controls.Add(m_fileOpen);
            this.Name = "FileLocationPage";
            this.Size = new System.Drawing.Size(501, 258);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
