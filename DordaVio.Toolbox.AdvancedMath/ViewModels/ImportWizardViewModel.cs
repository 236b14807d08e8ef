/*
 * Backs an import wizard view and sends its help, file-browse and page-change commands to a single
 * ImportWizardHelper or to the shared help topic. Entering the page named SummaryPage stores the
 * helper's summary text. Entering ResultSummaryPage stores the text returned by DoResult. Both
 * raise PropertyChanged only when the text differs. Pages are matched by Name, so those names must
 * agree with the view.
 */
using Qualefen.UI;
using Syncfusion.Windows.Tools.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    /// <summary>
    /// Defines the <see cref="ImportWizardViewModel" />.
    /// </summary>
    public class ImportWizardViewModel : INotifyPropertyChanged
    {
        #region Public Fields

        /// <summary>
        /// A single helper serves every command of this view model, so what BrowseFile records is
        /// what CreateSummary and DoResult later see.
        /// </summary>
        public ImportWizardHelper ImportWizardHelper { get; } = new ImportWizardHelper();

        #endregion Public Fields


        #region Private Fields

        /// <summary>
        /// Null until the wizard first reaches SummaryPage or ResultSummaryPage.
        /// </summary>
        private string m_summary;
        private string m_resultSummary;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportWizardViewModel"/> class.
        /// </summary>
        public ImportWizardViewModel()
        {
            HelpCommand = new SimpleCommand(OpenHelp);
            FileBrowseCommand = new SimpleCommand(BrowseFile);

            SelectedPageChangingCommand = new SimpleCommand<WizardPageSelectionChangeEventArgs>(SelectionChanging);
        }

        #endregion Public Constructors

        #region Public Properties

        public string Summary
        {
            get => m_summary;
            private set
            {
                // Equal text is ignored, so identical summaries do not notify the view a second
                // time.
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

        private void OpenHelp()
        {
            // The same help file and topic are opened by the export wizard.
            Help.ShowHelp(
                null,
                "AdvancedMath.chm",
                HelpNavigator.Topic,
                "/Topics/AdvancedMaths_ImportExport.htm");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BrowseFile()
        {
            // The browse dialog and where the chosen path is kept are left to the helper.
            ImportWizardHelper.BrowseFile();
        }

        /// <summary>
        /// args is used without a type or null test, so the command must be raised with a non-null
        /// argument whose NewPage is set.
        /// </summary>
        private void SelectionChanging(WizardPageSelectionChangeEventArgs args)
        {
            if (args.NewPage.Name == "SummaryPage")
            {
                Summary = ImportWizardHelper.CreateSummary();
            }
            else if (args.NewPage.Name == "ResultSummaryPage")
            {
                // The result is produced each time this page is entered, so going back and forward
                // runs DoResult again.
                ResultSummary = ImportWizardHelper.DoResult();
            }
        }

        #endregion Private Methods
    }
}
