/*
 * Shows a read-only wizard page that, each time it becomes active, asks the wizard for summary
 * text and displays it. It then sets the buttons: Back, Next and Cancel when GetSummary returns
 * true, or Finish otherwise, with Help present in both cases.
 */
using System;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal partial class SummaryPage : UserControl, IToolboxWizardPage
    {
        /// <summary>
        /// Owning wizard, supplied at construction and used on every SetActive for the summary text
        /// and the button bar.
        /// </summary>
        private IWizardPages m_wizard = null;

        public SummaryPage(IWizardPages wizard)
            : base()
        {
            InitializeComponent();

            m_wizard = wizard;
        }

        public void SetSummary(String summary)
        {
            m_summary.Text = summary;
        }


        #region IToolboxWizardPage Members

        public void SetActive()
        {
            string summary = "";
            bool hasNextButton = m_wizard.GetSummary(out summary);
            SetSummary(summary);
            WizardButtons buttons = WizardButtons.Help;
            if (hasNextButton)
            {
                buttons |= WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel;
            }
            else
            {
                buttons |= WizardButtons.Finish; ;
            }
            m_wizard.Wizard.SetWizardButtons(buttons);
        }

        public bool IsDisplayed()
        {
            return true;
        }

        #endregion
    }
}
