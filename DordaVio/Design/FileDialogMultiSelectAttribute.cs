using System;

namespace DordaVio.Design
{
    /// <summary>
    /// Used to specify whether a file OpenDialog allows selecting multiple files
    /// </summary>
    public sealed class FileDialogMultiSelectAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiSelect
        /// </summary>
        private readonly bool m_allowMultiSelect;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDialogMultiSelectAttribute"/> class.
        /// </summary>
        /// <param name="allowMultiSelect">if set to <c>true</c> [allow multi select].</param>
        public FileDialogMultiSelectAttribute(bool allowMultiSelect)
        {
            // When true, FilteredFileNameEditor allows several files and stores them as one
            // ';'-separated string. With no AttributeUsage, the default usage applies: any target,
            // one per member.
            m_allowMultiSelect = allowMultiSelect;
        }

        /// <summary>
        /// Gets a value indicating whether [allow multi select].
        /// </summary>
        /// <value><c>true</c> if [allow multi select]; otherwise, <c>false</c>.</value>
        public bool AllowMultiSelect
        {
            get
            {
                return m_allowMultiSelect;
            }
        }
    }
}
