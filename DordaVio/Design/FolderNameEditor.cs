using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;

namespace DordaVio.Design
{
    /// <summary>
    /// Designer used to select a folder
    /// </summary>
    public class FolderNameEditor : UITypeEditor, IDisposable
    {
        /// <summary>
        /// Dialog used to store last contents of Dialog
        /// </summary>
        private readonly FolderBrowserDialog m_dialog = new FolderBrowserDialog();

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNameEditor"/> class.
        /// </summary>
        public FolderNameEditor()
        {
            // The one dialog is reused across edits, so it reopens at the last folder picked.
            m_dialog.ShowNewFolderButton = true;
        }

        /// <summary>
        /// Gets the editor style supported
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>edit style</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            object result = value;

            string textValue = value as string;
            // Only an existing folder seeds the dialog. Otherwise it opens at its previous
            // SelectedPath.
            if (!string.IsNullOrEmpty(textValue) && Directory.Exists(textValue))
            {
                m_dialog.SelectedPath = textValue;
            }

            DialogResult dialogResult = m_dialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                result = m_dialog.SelectedPath;
            }

            // On Cancel the original value is returned unchanged.
            return result;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // The editor owns the dialog and releases it here.
            m_dialog.Dispose();
        }

        #endregion
    }
}
