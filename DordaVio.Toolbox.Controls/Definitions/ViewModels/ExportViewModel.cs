using System;
using System.IO;
using Qualefen.UI;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// The export wizard's view model: the ticked definitions are written to the chosen file after
    /// the kind's header.
    /// </summary>
    public abstract class ExportViewModel : ImportExportViewModel
    {
        protected ExportViewModel(Definitions definitions)
            : base(definitions)
        {
            Export = new SimpleCommand(OnExport, () => AnySelected && FilePath.Length > 0);
        }

        public SimpleCommand Export { get; }

        /// <summary>
        /// A copy holding only the ticked definitions.
        /// </summary>
        protected abstract Definitions CloneSelectedDefinitions();

        /// <summary>
        /// Writes the header and the ticked definitions to the file; false, with
        /// <see cref="ImportExportViewModel.ErrorMessage"/> set, when the file cannot be written.
        /// </summary>
        public bool WriteFile(string filePath)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
                {
                    writer.Write(FileHeader);
                    CloneSelectedDefinitions().Serialize(writer);
                }
                ErrorMessage = null;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        protected override Microsoft.Win32.FileDialog CreateFileDialog()
        {
            return new Microsoft.Win32.SaveFileDialog();
        }

        protected override void OnFilePathChanged()
        {
            Export.RaiseCanExecuteChanged();
        }

        private void OnExport()
        {
            if (WriteFile(FilePath))
            {
                OnFinished();
            }
        }
    }
}
