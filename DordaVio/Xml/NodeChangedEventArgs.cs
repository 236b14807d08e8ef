namespace DordaVio.Xml
{
    using System.Xml.XPath;

    /// <summary>
    /// Defines the information passed to the NodeChanged events.
    /// </summary>
    public class NodeChangedEventArgs
    {
        /// <summary>
        /// A parent is supplied only for removals, because a removed node can no longer reach its
        /// former parent.
        /// </summary>
        private readonly XPathNavigator m_node;
        private readonly XPathNavigator m_parent;

        /// <summary>
        /// Initialises an instance of the <see cref="NodeChangedEventArgs"/> class.
        /// </summary>
        public NodeChangedEventArgs(XPathNavigator node)
        {
            this.m_node = node;
        }

        /// <summary>
        /// Initialises an instance of the <see cref="NodeChangedEventArgs"/> class.
        /// </summary>
        public NodeChangedEventArgs(XPathNavigator node, XPathNavigator parent)
        {
            this.m_node = node;
            this.m_parent = parent;
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        public XPathNavigator Node
        {
            // Every read returns a new clone, so handlers can move it without affecting other
            // listeners.
            get { return m_node.Clone(); }
        }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        public XPathNavigator Parent
        {
            // Returns null when the event was raised without a parent.
            get
            {
                if (m_parent == null)
                {
                    return null;
                }

                return m_parent.Clone();
            }
        }
    }
}
