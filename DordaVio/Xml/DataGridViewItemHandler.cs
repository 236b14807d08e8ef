using System.Xml.Xsl;
using System.Xml.XPath;

namespace DordaVio.Xml {
    /// <summary>
    /// Base class for one grid row. It needs a parameterless constructor, because the grid handler
    /// creates instances with new T().
    /// </summary>
    public abstract class DataGridViewItemHandler {
        private XsltContext m_context;
        private XPathNavigator m_navigator;

        /// <summary>
        /// Gets the navigator for the handler.
        /// </summary>
        protected internal XPathNavigator Navigator {
            get {
                return m_navigator;
            }
        }

        /// <summary>
        /// Gets the XSLT context for the handler.
        /// </summary>
        protected internal XsltContext Context {
            get {
                return m_context;
            }
        }

        internal void Initialise(XsltContext context, XPathNavigator navigator) {
            // Stores a clone, so that moving the caller's iterator afterwards does not move this
            // item's navigator.
            this.m_navigator = navigator.Clone();
            this.m_context = context;
        }
    }
}
