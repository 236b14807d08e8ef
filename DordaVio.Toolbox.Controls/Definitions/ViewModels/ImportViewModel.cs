using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DordaVio.Toolbox.Controls.Utility;
using Qualefen.UI;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// The import wizard's view model: the chosen file is read (its header must be the kind's),
    /// clashes are settled row by row, and the ticked definitions are handed to the kind's
    /// <see cref="OnImport"/>.
    /// </summary>
    public abstract class ImportViewModel : ImportExportViewModel
    {
        protected ImportViewModel(Definitions importTarget)
            : base(importTarget)
        {
            Import = new SimpleCommand(OnImportCommand, () => AnySelected && AllConflictsResolved);
        }

        public SimpleCommand Import { get; }

        /// <summary>
        /// Whether no ticked row has a wrong name.
        /// </summary>
        public bool AllConflictsResolved
        {
            get { return Collections.All(c => c.Items.All(i => !i.IsSelected || !i.HasErrors)); }
        }

        /// <summary>
        /// Forgets the definitions of the previous file.
        /// </summary>
        protected abstract void OnReset();

        /// <summary>
        /// Reads the definitions after the header; false when the file holds none.
        /// </summary>
        protected abstract bool OnDeserialize(BinaryReader reader);

        /// <summary>
        /// Called once a file has been read, to find the clashes.
        /// </summary>
        protected abstract void OnParsedFile();

        /// <summary>
        /// Adds one ticked definition of the file to the target.
        /// </summary>
        protected abstract void OnImport(SelectableViewModelBase definition);

        /// <summary>
        /// Reads the file; false, with <see cref="ImportExportViewModel.ErrorMessage"/> set, when it
        /// is no file of this kind, was written by a later version or holds no definitions.
        /// </summary>
        public bool ReadFile(string filePath)
        {
            OnReset();
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    if (reader.ReadString() != FileHeader || !OnDeserialize(reader))
                    {
                        OnReset();
                        ErrorMessage = string.Format(CultureInfo.CurrentCulture, DefinitionsResources.NoDefinitionsInFile, filePath);
                        return false;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                OnReset();
                ErrorMessage = e.Message;
                return false;
            }
            ErrorMessage = null;
            OnParsedFile();
            OnPropertyChanged("AnySelected");
            return true;
        }

        /// <summary>
        /// Imports every ticked definition of the file read.
        /// </summary>
        public void ImportSelected()
        {
            foreach (ImportExportDefinitionViewModel definition in Collections.SelectMany(c => c.Items).Where(i => i.IsSelected).ToList())
            {
                OnImport(definition);
            }
        }

        protected override Microsoft.Win32.FileDialog CreateFileDialog()
        {
            return new Microsoft.Win32.OpenFileDialog();
        }

        protected override void OnFilePathChanged()
        {
            ReadFile(FilePath);
            Import.RaiseCanExecuteChanged();
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == "AnySelected" || e.PropertyName == "AllConflictsResolved")
            {
                Import?.RaiseCanExecuteChanged();
            }
        }

        private void OnImportCommand()
        {
            ImportSelected();
            OnFinished();
        }
    }
}
