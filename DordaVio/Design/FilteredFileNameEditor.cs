/*
 * Lets a property be edited in a property grid by choosing one or more existing files in an
 * open-file dialog. EditValue reads the property's FileDialogFilterAttribute and
 * FileDialogMultiSelectAttribute to set up the dialog, seeds the dialog from the current value,
 * and returns the chosen path or paths. A single dialog instance is kept per editor, so settings
 * from the previous use stay unless this call replaces them. Several files are stored as one
 * string joined with ';'.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace DordaVio.Design
{
    /// <summary>
    /// Designer used to select a filename with a filter
    /// </summary>
    public class FilteredFileNameEditor : UITypeEditor
    {
        /// <summary>
        /// Dialog used to store last contents of Dialog
        /// </summary>
        private readonly OpenFileDialog m_dialog = new OpenFileDialog();

        /// <summary>
        /// Initializes a new instance of the <see cref="FilteredFileNameEditor"/> class.
        /// </summary>
        public FilteredFileNameEditor()
        {
            // The dialog accepts only files and folders that already exist, so every returned path
            // named an existing file when it was chosen.
            m_dialog.CheckFileExists = true;
            m_dialog.CheckPathExists = true;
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
            // Cancelling or closing the dialog returns this unchanged original value.
            object result = value;

            PropertyDescriptor descriptor = context.PropertyDescriptor;
            AttributeCollection attributes = descriptor.Attributes;
            // Used when the property has no FileDialogFilterAttribute, so every file is offered
            // and single selection applies.
            string filterText = "All files (*.*)|*.*";
            int filterIndex = 0;
            bool allowMultiSelect = false;
            bool filterFound = false;
            bool multiSelectFound = false;
            // If an attribute type appears more than once, the last one seen before both kinds are
            // found wins.
            foreach (Attribute attribute in attributes)
            {
                FileDialogFilterAttribute filter = attribute as FileDialogFilterAttribute;
                if (filter != null)
                {
                    filterText = filter.Filter;
                    filterIndex = filter.FilterIndex;
                    filterFound = true;
                }
                else
                {
                    FileDialogMultiSelectAttribute multiSelect = attribute as FileDialogMultiSelectAttribute;
                    if (multiSelect != null)
                    {
                        allowMultiSelect = multiSelect.AllowMultiSelect;
                        multiSelectFound = true;
                    }
                }

                // Stops scanning once both attribute kinds are found, e.g. with a filter and a
                // multi-select attribute as the first two attributes, the loop ends after the
                // second.
                if (filterFound && multiSelectFound)
                {
                    break;
                }
            }

            // A non-string or empty value leaves the dialog's FileName as it was after the
            // previous use of this editor.
            string fileValue = value as string;
            if (!string.IsNullOrEmpty(fileValue))
            {
                if (allowMultiSelect)
                {
                    // In multi-select mode the value is a ';' list; empty pieces are dropped, so
                    // "a.txt;;b.txt" gives two entries and only "a.txt" is used to preselect.
                    string[] files = fileValue.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                    if (files.Length > 0)
                    {
                        // A path that no longer exists is not preselected, so the dialog keeps its
                        // earlier FileName.
                        if (File.Exists(files[0]))
                        {
                            m_dialog.FileName = files[0];
                        }
                    }
                }
                else
                {
                    if (File.Exists(fileValue))
                    {
                        m_dialog.FileName = fileValue;
                    }
                }
            }

            // These three settings are applied on every call because the shared dialog may still
            // hold another property's settings.
            m_dialog.Multiselect = allowMultiSelect;
            m_dialog.Filter = filterText;
            m_dialog.FilterIndex = filterIndex;

            // Shown without an owner window; the call blocks until the user closes the dialog.
            DialogResult dialogResult = m_dialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                // Reads back the flag set above, so the result's shape matches the property's
                // attribute.
                if (m_dialog.Multiselect)
                {
                    // Reserves roughly 256 characters per selected path; this only sizes the
                    // buffer and does not limit path length.
                    StringBuilder builder = new StringBuilder(m_dialog.FileNames.Length * 256);
                    for (int i = 0; i < m_dialog.FileNames.Length; ++i)
                    {
                        // The separator is written only before the second and later paths, e.g.
                        // two files give "C:\a.txt;C:\b.txt" with no trailing ';'.
                        builder.AppendFormat("{0}{1}", i == 0 ? "" : ";", m_dialog.FileNames[i]);
                    }
                    result = builder.ToString();
                }
                else
                {
                    result = m_dialog.FileName;
                }
            }
            // A path string on OK, otherwise whatever object was passed in.
            return result;
        }
    }
}
