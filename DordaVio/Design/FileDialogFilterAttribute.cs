using System;

namespace DordaVio.Design
{
    /// <summary>
    /// Used to specify the filter used in a file SaveDialog or OpenDialog
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class FileDialogFilterAttribute : Attribute
    {
        /// <summary>
        /// Filter
        /// </summary>
        private readonly string m_filter;

        /// <summary>
        /// FilterIndex
        /// </summary>
        private readonly int m_filterIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDialogFilterAttribute"/> class.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="filterIndex">Index of the filter.</param>
        public FileDialogFilterAttribute(string filter, int filterIndex)
        {
            // The filter uses the OpenFileDialog format of description|pattern pairs, for example
            // "Text (*.txt)|*.txt|All (*.*)|*.*". FilteredFileNameEditor reads this attribute.
            m_filter = filter;
            // Passed to OpenFileDialog.FilterIndex, which counts from one. With the filter above,
            // 2 selects "All".
            m_filterIndex = filterIndex;
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public string Filter
        {
            get
            {
                return m_filter;
            }
        }

        /// <summary>
        /// Gets the index of the filter.
        /// </summary>
        /// <value>The index of the filter.</value>
        public int FilterIndex
        {
            get
            {
                return m_filterIndex;
            }
        }
    }
}
