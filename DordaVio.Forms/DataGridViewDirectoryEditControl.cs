/*
 * Provides the folder-picking step for the ellipsis cell editor by showing a folder dialog that
 * starts at the cell's current text.
 */
using System.Windows.Forms;

namespace DordaVio.Forms
{
    class DataGridViewDirectoryEditControl : DataGridViewEllipsisEditControl
    {
        private FolderBrowserDialog m_dialog = new FolderBrowserDialog();

        public DataGridViewDirectoryEditControl()
            : base()
        {
            m_dialog.ShowNewFolderButton = true;
        }

        protected override string Browse(string currentValue)
        {
            // Null is returned when the dialog is not confirmed, so the base class leaves the text
            // unchanged.
            string selectedFolder = null;

            m_dialog.SelectedPath = currentValue;
            if (m_dialog.ShowDialog() == DialogResult.OK)
            {
                selectedFolder = m_dialog.SelectedPath;
            }

            return selectedFolder;
        }
    }
}
