using System;

namespace DordaVio {
    /// <summary>
    /// Provides information about the name and extension of the file type for a
    /// given enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class FileExtensionAttribute : Attribute {
        private readonly string m_name;
        private readonly string m_extension;
        private readonly string m_description;

        /// <summary>
        /// Initializes a new instance of the <see
        /// cref="FileExtensionAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="description">The description.</param>
        public FileExtensionAttribute(string name, string extension, string description) {
            m_name = name;
            m_extension = extension;
            m_description = description;
        }

        /// <summary>
        /// Gets the name of the file type.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>The extension.</value>
        public string Extension {
            get { return m_extension; }
        }

        /// <summary>
        /// Gets the file the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description {
            get { return m_description; }
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public string Filter {
            get {
                // Builds a file-dialog filter. Example: name "Data", extension ".csv" gives "Data
                // Files (*.csv)|*.csv".
                return string.Format("{0} Files ({1})|{1}", m_name, Wildcard);
            }
        }

        /// <summary>
        /// Gets the wildcard string for all file types with this extension.
        /// </summary>
        /// <value>The wild card.</value>
        public string Wildcard {
            get {
                // Extension is expected to include its leading dot.
                return "*" + Extension;
            }
        }
    }
}
