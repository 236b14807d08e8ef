/*
 * A dialog that shows one wizard page at a time inside a tab control whose tabs are always hidden.
 * Pages come from an IWizardPages object, which returns a control for Start, Next and Previous.
 * SetWizardButtons, exposed through IWizard, enables the buttons and stores the flags that decide
 * whether Next moves on or closes the form. AddPages must run before Next or Back is clicked,
 * since both handlers use the pages object it stores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    [Flags]
    enum WizardButtons
    {
        Back = 0x1,
        Next = 0x2,
        Cancel = 0x4,
        Help = 0x8,
        Finish = 0x10,
    }

    interface IWizardPages
    {
	    Control Start();
	    Control Next();
	    Control Previous();
	    void ShowHelp();
	    bool GetSummary(out string summary);
	    void DoResult();
	    IWizard Wizard { get; set; }
    }

    interface IWizard
    {
	    void SetWizardButtons(WizardButtons wizardButtons);
    }

    interface IToolboxWizardPage
    {
	    void SetActive();
	    bool IsDisplayed();
    }

    internal partial class Wizard : Form, IWizard
    {
        private IWizardPages m_wizard;
        /// <summary>
        /// Until SetWizardButtons is called, Finish is clear, so the Next handler asks for another
        /// page instead of closing.
        /// </summary>
        private WizardButtons m_wizardButtons = WizardButtons.Help;

        public Wizard()
        {
            // The previous cursor is saved so the wait cursor lasts only while the controls are
            // built.
            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            InitializeComponent();
            m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
            m_helpProvider.SetHelpKeyword(this, @"Topics\AdvancedMaths_ImportExport.htm");

            Cursor.Current = currentCursor;
        }

        public void SetWizardButtons(WizardButtons wizardButtons)
        {
            m_wizardButtons = wizardButtons;

            // Finish also enables Next and renames it; e.g. Back|Cancel|Finish enables Back and
            // "Finish" but disables Cancel.
            m_nextButton.Enabled = ((wizardButtons & WizardButtons.Next) == WizardButtons.Next) || ((wizardButtons & WizardButtons.Finish) == WizardButtons.Finish);
            m_backButton.Enabled = ((wizardButtons & WizardButtons.Back) == WizardButtons.Back);
            m_helpButton.Enabled = ((wizardButtons & WizardButtons.Help) == WizardButtons.Help);
            m_cancelButton.Enabled = ((wizardButtons & WizardButtons.Cancel) == WizardButtons.Cancel) && !((wizardButtons & WizardButtons.Finish) == WizardButtons.Finish);
            m_nextButton.Text = ((wizardButtons & WizardButtons.Finish) == WizardButtons.Finish) ? "Finish" : "Next >";
        }

        public void AddPages(IWizardPages wizardPages)
        {
            m_wizard = wizardPages;

	        // Clearing first leaves only the page just returned hosted in the tab control.
	        m_currentPage.Controls.Clear();
	        m_currentPage.Controls.Add(m_wizard.Start());
        }

        private void m_nextButton_Click(object sender, EventArgs e)
        {
            // In Finish mode Next just closes the form and does not ask for another page.
            if ((m_wizardButtons & WizardButtons.Finish) == WizardButtons.Finish)
            {
                Close();
                return;
            }

	        Control control = m_wizard.Next();
	        m_currentPage.Controls.Clear();
	        m_currentPage.Controls.Add(control);
        }

        private void m_backButton_Click(object sender, EventArgs e)
        {
	        m_currentPage.Controls.Clear();
	        m_currentPage.Controls.Add(m_wizard.Previous());
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void m_helpButton_Click(object sender, EventArgs e)
        {
	        // Raises HelpRequested with an empty point, as if help had been asked for.
	        OnHelpRequested(new HelpEventArgs(new Point()));
        }
    }
}
