using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DordaVio.Toolbox.Controls.Utility;
using Qualefen.UI;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// What the import and export wizards share: the sections of definitions, the file (chosen
    /// with a file dialog of the kind's filter) and its header, the text before the definitions
    /// that tells the kind of file.
    /// </summary>
    public abstract class ImportExportViewModel : DisposableNotifyPropertyChangedBase
    {
        private string m_filePath = string.Empty;
        private string m_errorMessage;

        protected ImportExportViewModel(Definitions definitions)
        {
            Definitions = definitions;
            Browse = new SimpleCommand(OnBrowse);
        }

        public Definitions Definitions { get; }

        public ObservableCollection<ImportExportCollection> Collections { get; } = new ObservableCollection<ImportExportCollection>();

        protected abstract string BrowseFilter { get; }

        protected abstract string FileExtension { get; }

        protected abstract string FileHeader { get; }

        public string FilePath
        {
            get { return m_filePath; }
            set
            {
                if (value != m_filePath)
                {
                    m_filePath = value ?? string.Empty;
                    OnPropertyChanged("FilePath");
                    OnFilePathChanged();
                }
            }
        }

        /// <summary>
        /// Why the last read or write failed; null when it did not.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorMessage; }
            protected set
            {
                if (value != m_errorMessage)
                {
                    m_errorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public bool AnySelected
        {
            get { return Collections.Any(c => c.Items.Any(i => i.IsSelected)); }
        }

        public SimpleCommand Browse { get; }

        /// <summary>
        /// Raised when the export or import is done, so the wizard can close.
        /// </summary>
        public event EventHandler Finished;

        protected void AddCollection(string name, ImportExportCollection collection)
        {
            collection.Name = name;
            Collections.Add(collection);
        }

        protected void OnFinished()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFilePathChanged()
        {
        }

        /// <summary>
        /// Asks for the file: to save to when exporting, to open when importing.
        /// </summary>
        protected abstract Microsoft.Win32.FileDialog CreateFileDialog();

        private void OnBrowse()
        {
            Microsoft.Win32.FileDialog dialog = CreateFileDialog();
            dialog.Filter = BrowseFilter;
            dialog.DefaultExt = FileExtension;
            dialog.FileName = FilePath;
            if (dialog.ShowDialog() == true)
            {
                FilePath = dialog.FileName;
            }
        }
    }
}
