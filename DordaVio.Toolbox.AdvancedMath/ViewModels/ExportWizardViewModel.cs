/*
 * Backs an export wizard view and sends its three commands to one ExportWizardHelper instance or
 * to the help file. When the wizard moves to the page named SummaryPage, the helper builds the
 * summary text. On ResultSummaryPage the helper's DoResult is called and the text it returns is
 * kept. Both strings raise PropertyChanged so bound text refreshes. Pages are recognised only by
 * their Name values, so renaming a page in the view silently stops the matching summary from
 * updating.
 */
using Qualefen.UI;
using Syncfusion.Windows.Tools.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    /// <summary>
    /// Defines the <see cref="ExportWizardViewModel" />.
    /// </summary>
    public class ExportWizardViewModel : INotifyPropertyChanged
    {
        #region Public Fields

        /// <summary>
        /// One helper lives as long as the view model, so browse, summary and result calls all act
        /// on the same instance and see the same state.
        /// </summary>
        public ExportWizardHelper ExportWizardHelper { get; } = new ExportWizardHelper();

        #endregion Public Fields


        #region Private Fields

        /// <summary>
        /// Backing fields for the two summaries; each stays null until the wizard first enters its
        /// matching page.
        /// </summary>
        private string m_summary;
        private string m_resultSummary;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportWizardViewModel"/> class.
        /// </summary>
        public ExportWizardViewModel()
        {
            HelpCommand = new SimpleCommand(OpenHelp);
            FileBrowseCommand = new SimpleCommand(FileBrowse);

            SelectedPageChangingCommand = new SimpleCommand<WizardPageSelectionChangeEventArgs>(SelectionChanging);
        }

        #endregion Public Constructors

        #region Public Properties

        public string Summary
        {
            get => m_summary;
            private set
            {
                // A rebuilt summary equal to the old text raises no PropertyChanged, so returning
                // to the page with the same input leaves bindings untouched.
                if (m_summary != value)
                {
                    m_summary = value;

                    OnPropertyChanged("Summary");
                }
            }
        }

        public string ResultSummary
        {
            get => m_resultSummary;
            private set
            {
                if (m_resultSummary != value)
                {
                    m_resultSummary = value;

                    OnPropertyChanged("ResultSummary");
                }
            }
        }

        public SimpleCommand HelpCommand { get; }

        public SimpleCommand FileBrowseCommand { get; }

        public SimpleCommand<WizardPageSelectionChangeEventArgs> SelectedPageChangingCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Properties

        #region Private Methods

        private void SelectionChanging(object parameter)
        {
            // Any parameter that is not a WizardPageSelectionChangeEventArgs, null included, makes
            // the command do nothing.
            if (parameter is WizardPageSelectionChangeEventArgs args)
            {
                // Pages other than these two leave both summaries as they were.
                if (args.NewPage.Name == "SummaryPage")
                {
                    Summary = ExportWizardHelper.CreateSummary();
                }
                else if (args.NewPage.Name == "ResultSummaryPage")
                {
                    // DoResult is called again every time the command fires with this page as
                    // NewPage, not once per wizard run.
                    ResultSummary = ExportWizardHelper.DoResult();
                }
            }
        }

        private void FileBrowse()
        {
            ExportWizardHelper.FileBrowseCommand();
        }

        private void OpenHelp()
        {
            // Opens the compiled help file at a fixed topic with no parent control; the import
            // wizard opens this same topic.
            Help.ShowHelp(
                null,
                "AdvancedMath.chm",
                HelpNavigator.Topic,
                "/Topics/AdvancedMaths_ImportExport.htm");
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call avoids an exception when no view has subscribed yet.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Private Methods
    }
}
