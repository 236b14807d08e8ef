/*
 * Drives a multi-step export wizard that collects channel, event and metric names plus a target
 * file, summarises them and then runs the export. CreatePages builds the ordered page list once,
 * skipping selection pages that report themselves as not displayed. Start shows an intro page that
 * is outside that list, and Next and Previous walk the list, calling SetActive on the control each
 * page holds in its Tag. Reaching the results page makes its SetActive call back into DoResult,
 * which passes the selections and file name to the shared manager and shows the returned text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

using DordaVio.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class ExportWizard : IWizardPages
    {
        /// <summary>
        /// Shared manager taken in CreatePages; it supplies the exportable name lists and performs
        /// the export.
        /// </summary>
        AdvancedMathManager m_advancedMathManager;
        List<BasePage> m_wizardPages;
        /// <summary>
        /// Position in m_wizardPages of the page on show; -1 means the intro page from Start, which
        /// is not in the list.
        /// </summary>
        int m_wizardIndex;
        IWizard m_wizard;
        AdvancedMathSelectionPage m_channelSelectionPage;
        AdvancedMathSelectionPage m_eventSelectionPage;
        AdvancedMathSelectionPage m_metricSelectionPage;
        FileLocationPage m_fileLocationPage;
        ResultsPage m_resultsPage;

         public ExportWizard() 
        {
            CreatePages();
        }

        /// <summary>
        /// Create the set of wizard pages for this wizard
        /// </summary>
        public void CreatePages()
        {
            m_wizardPages = new List<BasePage>();
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();

            //---Channel Selection Page

            BasePage channelSelectionPage = new BasePage("Channel Selection Page", "Use this page to select the Lorlaria Advanced Math channels that you would like to export");
            m_channelSelectionPage = new AdvancedMathSelectionPage("Use the list below to select the Lorlaria Math channels that you would like to export");
            m_channelSelectionPage.AdvancedMathNames = m_advancedMathManager.ExportableChannels;
            // Tag holds the inner control so Next and Previous can reach its IToolboxWizardPage
            // methods from the BasePage stored in the list.
            channelSelectionPage.Tag = m_channelSelectionPage ;
            channelSelectionPage.SetControl(m_channelSelectionPage);
            // A page left out here shifts later indices: with all three selection pages shown the
            // file page sits at index 3, with only one shown it sits at index 1.
            if (m_channelSelectionPage.IsDisplayed())
            {
                m_wizardPages.Add(channelSelectionPage);
            }

            //---Event Selection Page

            BasePage eventSelectionPage = new BasePage("Event Selection Page", "Use this page to select the Lorlaria Advanced Math events that you would like to export");
            m_eventSelectionPage = new AdvancedMathSelectionPage("Use the list below to select the Lorlaria Math events that you would like to export");
            m_eventSelectionPage.AdvancedMathNames = m_advancedMathManager.ExportableEvents;
            eventSelectionPage.Tag = m_eventSelectionPage;
            eventSelectionPage.SetControl(m_eventSelectionPage);
            if (m_eventSelectionPage.IsDisplayed())
            {
                m_wizardPages.Add(eventSelectionPage);
            }

            //---Metric Selection Page

            BasePage metricSelectionPage = new BasePage("Metric Selection Page", "Use this page to select the Lorlaria Advanced Math metrics that you would like to export");
            m_metricSelectionPage = new AdvancedMathSelectionPage("Use the list below to select the Lorlaria Math metrics that you would like to export");
            m_metricSelectionPage.AdvancedMathNames = m_advancedMathManager.ExportableMetrics;
            metricSelectionPage.Tag = m_metricSelectionPage;
            metricSelectionPage.SetControl(m_metricSelectionPage);
            if (m_metricSelectionPage.IsDisplayed())
            {
                m_wizardPages.Add(metricSelectionPage);
            }

            //---File Name and Location

            BasePage filePage = new BasePage("File Location Page", "Select the file to export...");
            // false selects a save dialog, so a file that does not exist yet can be picked.
            m_fileLocationPage = new FileLocationPage(this, false);
            filePage.Tag = m_fileLocationPage;
            filePage.SetControl(m_fileLocationPage);
            // The file, summary and results pages are added unconditionally, so the list never has
            // fewer than three pages.
            m_wizardPages.Add(filePage);

            //---Summary page

            BasePage summaryPage = new BasePage("Export Summary Page",
                "Use this page to check the details that you have entered");
            SummaryPage spage = new SummaryPage(this);
            summaryPage.Tag = spage;
            summaryPage.SetControl(spage);
            m_wizardPages.Add(summaryPage);

            //---Results Page

            BasePage resultsPage = new BasePage("Export Results Page",
                "This page displays details of the export process");
            m_resultsPage = new ResultsPage(this);
            resultsPage.Tag = m_resultsPage;
            resultsPage.SetControl(m_resultsPage);
            m_wizardPages.Add(resultsPage);

            m_wizardIndex = -1;
        }

        /// <summary>
        /// Get the first wizard page and make it available
        /// </summary>
        /// <returns>The first page in the wizard</returns>
        public Control Start()
        {
            IntroPage startPage = new IntroPage();
            startPage.WelcomeText = "Welcome to the Advanced Math Function Export Wizard";
            startPage.HelpText = "This wizard will help you export some or all of the Advanced Math definitions from your workbook.";
            // Back is not offered because the intro page is the start of the flow.
            m_wizard.SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel | WizardButtons.Help);
            
            m_wizardIndex = -1;
            return startPage;
        }

        /// <summary>
        /// Show the next wizard tab
        /// </summary>
        /// <returns>The next wizard tab</returns>
        public Control Next()
        {
            // At the last page the index stays put and the current page is returned again without
            // another SetActive, so a further Next does not rerun the export in DoResult.
            if (m_wizardIndex < m_wizardPages.Count - 1)
            {
                m_wizardIndex++;
                // Buttons are set before SetActive so the page can replace them; FileLocationPage
                // does this to withhold Next while its path is empty.
                m_wizard.SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel | WizardButtons.Help);
                IToolboxWizardPage page=m_wizardPages[m_wizardIndex].Tag as IToolboxWizardPage;
                // On the results page this call runs DoResult and so the export itself.
                page.SetActive();
            }
            return m_wizardPages[m_wizardIndex];    
        }

        public Control Previous()
        {
            Control retPage = null;
            // Going back from index 0 returns to the intro page through Start, which also resets
            // the index to -1.
            if(m_wizardIndex >0)
            {
                m_wizardIndex--;
                m_wizard.SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel | WizardButtons.Help);
                IToolboxWizardPage page = m_wizardPages[m_wizardIndex].Tag as IToolboxWizardPage;
                page.SetActive();
                retPage = m_wizardPages[m_wizardIndex];
            }
            else
            {
                retPage = Start();
            }

            return retPage;
        }

        /// <summary>
        /// Reached through ResultsPage.SetActive. Only Help is enabled while the manager writes the
        /// file, so no navigation can start mid-export; Finish is added once the result text has
        /// been appended.
        /// </summary>
        public void DoResult()
        {
            string results;
            m_wizard.SetWizardButtons(WizardButtons.Help);
            results = m_advancedMathManager.ExportMathDescriptions(m_channelSelectionPage.AdvancedMathToExport,
                m_eventSelectionPage.AdvancedMathToExport, m_metricSelectionPage.AdvancedMathToExport,
                m_fileLocationPage.FileName);
            m_resultsPage.AddResult(results);
            m_wizard.SetWizardButtons(WizardButtons.Help|WizardButtons.Finish );
        }

        public void ShowHelp()
        {
        }
  
        #region IWizardPages Members

        /// <summary>
        /// Host wizard; it must be assigned before Start, Next, Previous or DoResult, which all
        /// call SetWizardButtons on it, and before FileLocationPage is activated, since that page
        /// reads this property too.
        /// </summary>
        public IWizard Wizard
        {
            get
            {
                return m_wizard;
            }
            set
            {
                m_wizard = value;
            }
        }

        /// <summary>
        /// Builds the text for the summary page and returns false when the export cannot go ahead:
        /// an invalid file name, a missing directory, or nothing selected. An existing file only
        /// adds a warning and leaves the result true.
        /// </summary>
        public bool GetSummary(out string summary)
        {
            bool retval=true;
            StringBuilder summaryText = new StringBuilder();

            // When the file already exists, the name and directory checks below are skipped.
            if (File.Exists(m_fileLocationPage.FileName))
            {
                summaryText.Append ("\n\t\tWARNING: The selected file already exists");
            }
            else
            {
                bool invalid = false;

                try
                {
                    // FileInfo throws ArgumentException for an empty or malformed path,
                    // PathTooLongException for an over-long one and NotSupportedException for a
                    // misplaced colon; all three are reported as the same error.
                    FileInfo info = new FileInfo(m_fileLocationPage.FileName);
                    if (info.Extension != ".pxa")
                    {
                        // For example, a typed name of C:\out\defs has an empty extension and
                        // becomes C:\out\defs.pxa; info keeps the old path, and only its directory
                        // is used next.
                        m_fileLocationPage.FileName += ".pxa";
                    }

                    // Only the parent directory is checked; nothing is created here.
                    if (!System.IO.Directory.Exists(info.DirectoryName))
                    {
                        summaryText.Append("\n\t\tERROR: The specified file directory is invalid, cannot continue");
                        retval = false;
                    }
                }
                catch (ArgumentException)
                {
                    invalid = true;
                }
                catch (PathTooLongException)
                {
                    invalid = true;
                }
                catch (NotSupportedException)
                {
                    invalid = true;
                }

                if (invalid)
                {
                    summaryText.Append("\n\t\tERROR: The specified file name is invalid, cannot continue");
                    retval = false;
                }
            }

            // Each of the three lists adds its own section when non-empty; the export is refused
            // only when all three are empty.
            bool hasSelection = false;
            if (m_channelSelectionPage.AdvancedMathToExport.Count > 0)
            {
                hasSelection = true;
                summaryText.Append("\n\nThe following channels will be exported:");
                foreach (string name in m_channelSelectionPage.AdvancedMathToExport)
                {
                    summaryText.Append("\n\t");
                    summaryText.Append(name);
                }
            }

            if (m_eventSelectionPage.AdvancedMathToExport.Count > 0)
            {
                hasSelection = true;
                summaryText.Append("\n\nThe following events will be exported:");
                foreach (string name in m_eventSelectionPage.AdvancedMathToExport)
                {
                    summaryText.Append("\n\t");
                    summaryText.Append(name);
                }
            }

            if (m_metricSelectionPage.AdvancedMathToExport.Count > 0)
            {
                hasSelection = true;
                summaryText.Append("\n\nThe following metrics will be exported:");
                foreach (string name in m_metricSelectionPage.AdvancedMathToExport)
                {
                    summaryText.Append("\n\t");
                    summaryText.Append(name);
                }
            }

            if (!hasSelection)
            {
                summaryText.Append("\n\nERROR: No Advanced Math selected for export");
                retval = false;
            }

            // The file name line is built last but placed first, and it reads FileName after any
            // .pxa was appended above.
            StringBuilder sb = new StringBuilder();
            sb.Append("The wizard will create the file: \n\t");
            sb.Append(m_fileLocationPage.FileName);
            sb.Append(summaryText);

            summary = sb.ToString();

            return retval;
        }

        #endregion
    }
}
