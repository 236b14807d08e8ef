namespace DordaVio.Xml
{
    using System.Xml.XPath;

    /// <summary>
    /// This interface is used to do control xml reader/writing.  The component container passes
    /// event handlers to this control which allow the Initialization and Saving to take place.
    /// </summary>
    public interface IXPathReaderWriter
    {
        /// <summary>
        /// Initialize this reader/writer for new component creation.  This method is only called once.
        /// </summary>
        void InitializeNew();

        /// <summary>
        /// Initialize this reader/writer from xml.  This method can be called multiple times to rebind
        /// the control to new xml.  Warning:  the bound xml is the property owned by the user.  Do not
        /// dirty the host document when the component cannot edit it.
        /// </summary>
        void InitializeFromXml();

        /// <summary>
        /// this method can be called to initialize from non xml source. only some
        /// controls will implement this.
        /// </summary>
        /// <param name="source">a non xml source</param>
        void InitializeFromSource(object source);

        /// <summary>
        /// Gets the navigator.
        /// </summary>
        /// <value>The navigator.</value>
        XPathNavigator Navigator { get; }

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <value>The factory.</value>
        XPathReaderWriterFactory Factory { get; }

        /// <summary>
        /// Gets the object the reader/writer was created for.
        /// </summary>
        /// <value>The parent.</value>
        object Parent { get; }

        /// <summary>
        /// Called when XML changes, so this object can pull its own value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        void OnXmlChanged(string name, string namespaceUri);

        /// <summary>
        /// Called when this XML objet needs to perform saving
        /// </summary>
        void OnXmlChanged();

        /// <summary>
        /// Called when this XML object needs to perform setup for a new object in a container.
        /// </summary>
        /// <param name="navigator">The new element's position in the document.</param>
        void OnElementInserted(XPathNavigator navigator);

        /// <summary>
        /// Called when this XML object needs to perform tear down for an object that has been deleted from a container.
        /// </summary>
        /// <param name="navigator">The old element's position in the document.</param>
        void OnElementRemoving(XPathNavigator navigator);
    }

}
