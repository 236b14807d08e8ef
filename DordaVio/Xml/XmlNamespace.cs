namespace DordaVio.Xml {
    using System.ComponentModel;

    /// <summary>
    /// Represents a namespace definition used during serialization.
    /// </summary>
    [TypeConverter(typeof(XmlNamespaceConverter))]
    public class XmlNamespace {
        /// <summary>
        /// The parameterless constructor sets both fields to empty strings, so that the designer
        /// and ToString get strings instead of nulls.
        /// </summary>
        private string m_prefix;
        private string m_namespaceUri;

        /// <summary>
        /// Initialises an instance of the <see cref="XmlNamespace"/> class.
        /// </summary>
        public XmlNamespace() {
            this.m_prefix = "";
            this.m_namespaceUri = "";
        }

        /// <summary>
        /// Initialises an instance of the <see cref="XmlNamespace"/> class.
        /// </summary>
        /// <param name="prefix">Prefix of the namespace.</param>
        /// <param name="namespaceUri">URI of the namespace.</param>
        public XmlNamespace(string prefix, string namespaceUri) {
            this.m_prefix = prefix;
            this.m_namespaceUri = namespaceUri;
        }

        /// <summary>
        /// Returns the text to display for this namespace.
        /// </summary>
        /// <returns>The prefix text to display for this namespace.</returns>
        public override string ToString() {
            // Shows only the prefix, which is also the text property grids display for the
            // collapsed object.
            return this.m_prefix;
        }

        /// <summary>
        /// Gets or sets the prefix of the namespace.
        /// </summary>
        [Browsable(true)]
        public string Prefix {
            get {
                return this.m_prefix;
            }
            set {
                this.m_prefix = value;
            }
        }

        /// <summary>
        /// Gets or sets the URI of the namespace.
        /// </summary>
        [Browsable(true)]
        public string NamespaceUri {
            get {
                return this.m_namespaceUri;
            }
            set {
                this.m_namespaceUri = value;
            }
        }
    }
}
