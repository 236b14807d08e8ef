/*
 * Backs an export wizard in which the user picks channel, event and metric definitions and a
 * target file. On construction it fetches the exportable names from the shared AdvancedMathManager
 * and wraps each as an unselected ExportableItem on one of three selection pages. Each FilePath
 * change runs a validation that records errors in the inherited error store and sets
 * IsFilePathValid. CreateSummary then checks the path and the selections, may append the .pxa
 * extension, sets IsExportValid and builds the text shown before export. DoResult passes FilePath
 * as it stands, so the extension is appended only if CreateSummary ran first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using DordaVio.Toolbox.AdvancedMath.ViewModels;

namespace DordaVio.Toolbox.AdvancedMath
{
    
    /// <summary>
    /// Combines the inherited INotifyDataErrorInfo error store with its own PropertyChanged event.
    /// </summary>
    public class ExportWizardHelper : BaseNotifyDataErrorInfo, INotifyPropertyChanged, INotifyDataErrorInfo
    {

        #region PropertyChanged

        /// <summary>
        /// Raised when Notify is called.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region CreateSummary

        /// <summary>
        /// Starts by assuming the export is valid and clears the flag on any error found. An
        /// existing file only adds a warning and keeps the export valid; in that case the extension
        /// and directory checks are skipped.
        /// </summary>
        internal string CreateSummary()
        {
            IsExportValid = true;

            StringBuilder summary = new StringBuilder();
            if (File.Exists(FilePath))
            {
                summary.Append("\n\t\tWARNING: The selected file already exists");
            }
            else
            {
                bool invalid = false;
                try
                {
                    // A null path throws ArgumentNullException, which derives from
                    // ArgumentException and so is caught below as an invalid name.
                    FileInfo fi = new FileInfo(FilePath);
                    // Example: "C:\out\data" has an empty extension, so FilePath becomes
                    // "C:\out\data.pxa"; "C:\out\data.txt" becomes "C:\out\data.txt.pxa". Setting
                    // FilePath reruns ValidateFilePath and raises PropertyChanged.
                    if(fi.Extension != Extension)
                    {
                        FilePath = FilePath + Extension;
                    }

                    // Checked on the FileInfo built from the path before any extension was
                    // appended; appending does not change the directory.
                    if (!Directory.Exists(fi.DirectoryName))
                    {
                        summary.Append("\n\t\tERROR: The specified file directory is invalid, cannot continue");
                        IsExportValid = false;
                    }
                }
                catch (ArgumentException )
                {
                    invalid = true;
                }
                catch (PathTooLongException)
                {
                    invalid = true;
                }
                catch (NotSupportedException )
                {
                    invalid = true;
                }
                // Each of the three caught exceptions leads to the same error line.
                if (invalid)
                {
                    summary.Append("\n\t\tERROR: The specified file name is invalid, cannot continue");
                    IsExportValid = false;
                }
            }

            // display list of channels to be exported
            bool areThingsToExport = false;
            // Each of the three sections is written only when at least one item on its page is
            // selected, and it lists the selected names one per tab-indented line.
            if (ChannelSelectionPage.ExportableItems.Any(item => item.IsSelected))
            {
                areThingsToExport = true;
                summary.Append("\n\nThe following channels will be exported:");
                foreach (ExportableItem item in ChannelSelectionPage.ExportableItems)
                {
                    if (item.IsSelected)
                    {
                        summary.Append("\n\t");
                        summary.Append(item.Name);
                    }
                }
            }

            // display list of events to be exported
            if (EventSelectionPage.ExportableItems.Any(item => item.IsSelected))
            {
                areThingsToExport = true;

                summary.Append("\n\nThe following events will be exported:");
                foreach (ExportableItem item in EventSelectionPage.ExportableItems)
                {
                    if (item.IsSelected)
                    {
                        summary.Append("\n\t");
                        summary.Append(item.Name);
                    }
                }
            }

            // display list of metrics to be exported
            if (MetricSelectionPage.ExportableItems.Any(item => item.IsSelected))
            {
                areThingsToExport = true;

                summary.Append("\n\nThe following metrics will be exported:");
                foreach (ExportableItem item in MetricSelectionPage.ExportableItems)
                {
                    if (item.IsSelected)
                    {
                        summary.Append("\n\t");
                        summary.Append(item.Name);
                    }
                }
            }

            // With nothing selected on any page the export is invalid even when the path is fine.
            if (!areThingsToExport)
            {
                summary.Append("\n\nERROR: No Advanced Math selected for export");
                IsExportValid = false;
            }

            // The header uses FilePath after any extension was appended, followed by the warnings,
            // errors and lists gathered above.
            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("The wizard will create the file: \n\t");
            returnValue.Append(FilePath);
            returnValue.Append(summary);
            return returnValue.ToString();
        }

        #endregion

        #region DoResult

        /// <summary>
        /// Passes the names selected on each page, in channel, event, metric order, and FilePath as
        /// it stands to the manager, and returns the manager's result string.
        /// </summary>
        internal string DoResult()
        {
            return m_advancedMathManager.ExportMathDescriptions(GetSelectedNames(ChannelSelectionPage), GetSelectedNames(EventSelectionPage), GetSelectedNames(MetricSelectionPage), FilePath);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The selection pages already exist through their field initializers, so their item lists
        /// can be assigned here.
        /// </summary>
        public ExportWizardHelper()
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();

            ChannelSelectionPage.ExportableItems = LoadItems(m_advancedMathManager.ExportableChannels);
            EventSelectionPage.ExportableItems = LoadItems(m_advancedMathManager.ExportableEvents);
            MetricSelectionPage.ExportableItems = LoadItems(m_advancedMathManager.ExportableMetrics);

            // The fields are set directly, without PropertyChanged, because nothing can be
            // subscribed yet; a page is enabled only if the manager offered at least one name for
            // it.
            if (ChannelSelectionPage.ExportableItems.Any())
            {
                m_isChannelSelectionEnabled = true;
            }
            if (EventSelectionPage.ExportableItems.Any())
            {
                m_isEventSelectionEnabled = true;
            }
            if (MetricSelectionPage.ExportableItems.Any())
            {
                m_isMetricSelectionEnabled = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool IsChannelSelectionEnabled
        {
            get { return m_isChannelSelectionEnabled; }
            set
            {
                if (m_isChannelSelectionEnabled != value)
                {
                    m_isChannelSelectionEnabled = value;
                    OnPropertyChanged("IsChannelSelectionEnabled");
                }
            }
        }

        public bool IsEventSelectionEnabled
        {
            get { return m_isEventSelectionEnabled; }
            set
            {
                if (m_isEventSelectionEnabled != value)
                {
                    m_isEventSelectionEnabled = value;
                    OnPropertyChanged("IsEventSelectionEnabled");
                }
            }
        }

        public bool IsMetricSelectionEnabled
        {
            get { return m_isMetricSelectionEnabled; }
            set
            {
                if (m_isMetricSelectionEnabled != value)
                {
                    m_isMetricSelectionEnabled = value;
                    OnPropertyChanged("IsMetricSelectionEnabled");
                }
            }
        }

        public SelectionPageViewModel ChannelSelectionPage
        {
            get { return m_channelSelectionPage; }
            set
            {
                if(m_channelSelectionPage != value)
                {
                    m_channelSelectionPage = value;
                    OnPropertyChanged("ChannelSelectionPage");
                }
            }
        }

        public SelectionPageViewModel EventSelectionPage
        {
            get { return m_eventSelectionPage; }
            set
            {
                if (m_eventSelectionPage != value)
                {
                    m_eventSelectionPage = value;
                    OnPropertyChanged("EventSelectionPage");
                }
            }
        }

        public SelectionPageViewModel MetricSelectionPage
        {
            get { return m_metricSelectionPage; }
            set
            {
                if (m_metricSelectionPage != value)
                {
                    m_metricSelectionPage = value;
                    OnPropertyChanged("MetricSelectionPage");
                }
            }
        }

        /// <summary>
        /// Validation runs before PropertyChanged, so IsFilePathValid and the error list are
        /// already updated when listeners react to the new path.
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
            set 
            {
                if (m_filePath != value)
                {
                    m_filePath = value;
                    ValidateFilePath();
                    OnPropertyChanged("FilePath"); 
                }
            }
        }

        /// <summary>
        /// Set only by CreateSummary.
        /// </summary>
        public bool IsExportValid
        {
            get { return m_isExportValid; }
            private set
            {
                if (m_isExportValid != value)
                {
                    m_isExportValid = value;
                    OnPropertyChanged("IsExportValid");
                }
            }
        }

        public bool IsFilePathValid
        {
            get { return m_isFilePathValid; }
            set
            {
                if (m_isFilePathValid != value)
                {
                    m_isFilePathValid = value;
                    OnPropertyChanged("IsFilePathValid");
                }
            }
        }

        /// <summary>
        /// Opens the WPF save dialog with the current path and a .pxa filter. The path is updated,
        /// and so revalidated, only when the dialog returns true, so cancelling leaves it
        /// untouched.
        /// </summary>
        internal void FileBrowseCommand()
        {
            FileDialog dlg = new SaveFileDialog()
            {
                CheckFileExists = false,
                FileName = this.FilePath,
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = "pxa",
                Filter = "Pi Advanced Math Defintions (*.pxa)|*.pxa"
            };

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                this.FilePath = dlg.FileName;
            }
        }

        #endregion // Properties

        #region private helpers

        /// <summary>
        /// Returns the selected names in page order, or an empty list when nothing is selected.
        /// </summary>
        private List<string> GetSelectedNames(SelectionPageViewModel viewModel)
        {
            List<string> returnValue = new List<string>();
            foreach (ExportableItem item in viewModel.ExportableItems)
            {
                if (item.IsSelected)
                {
                    returnValue.Add(item.Name);
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Each item starts unselected, in the order the manager supplied.
        /// </summary>
        private ObservableCollection<ExportableItem> LoadItems(List<string> exportableItemsList)
        {
            ObservableCollection<ExportableItem> returnItems = new ObservableCollection<ExportableItem>();
            foreach (string item in exportableItemsList)
            {
                returnItems.Add(new ExportableItem()
                {   Name = item,
                    IsSelected = false

                });
            }
            return returnItems;
        }

        /// <summary>
        /// Clears any earlier error first so a corrected path leaves no stale message; each
        /// ClearErrors and AddError raises ErrorsChanged. Only a null or empty path is rejected
        /// here; other path problems are found by CreateSummary.
        /// </summary>
        private void ValidateFilePath()
        {
            ClearErrors("FilePath");

            bool valid = true;
            if (string.IsNullOrEmpty(FilePath))
            {
                AddError("FilePath", "File path cannot be empty.");
                valid = false;
            }

            if (valid)
            {
                IsFilePathValid = true;
                ClearErrors("FilePath");
            }
            else
            {
                IsFilePathValid = false;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region member data
        /// <summary>
        /// Compared against FileInfo.Extension, which includes the leading dot.
        /// </summary>
        private const string Extension = ".pxa";

        /// <summary>
        /// Shared manager instance obtained in the constructor.
        /// </summary>
        private AdvancedMathManager m_advancedMathManager;
        /// <summary>
        /// Each page carries its own instruction text.
        /// </summary>
        private SelectionPageViewModel m_channelSelectionPage = new SelectionPageViewModel("Use the list below to select the Pi Math channels that you would like to export");
        private SelectionPageViewModel m_eventSelectionPage = new SelectionPageViewModel("Use the list below to select the Pi Math events that you would like to export");
        private SelectionPageViewModel m_metricSelectionPage = new SelectionPageViewModel("Use the list below to select the Pi Math metrics that you would like to export");
        private string m_filePath;
        private bool m_isChannelSelectionEnabled;
        private bool m_isEventSelectionEnabled;
        private bool m_isMetricSelectionEnabled;
        private bool m_isExportValid;
        private bool m_isFilePathValid;

        #endregion
    }
}
