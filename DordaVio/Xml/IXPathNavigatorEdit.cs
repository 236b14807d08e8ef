namespace DordaVio.Xml
{
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;

    /// <summary>
    /// this class defines the deligate for xml navigator edit
    /// events
    /// </summary>
    /// <param name="sender">event sender</param>
    /// <param name="e">event argument</param>
    public delegate void NodeChangedEventHandler(object sender, NodeChangedEventArgs e);


    /// <summary>
    /// An interface that proxies an <see cref="XPathNavigator"/>.  
    /// </summary>
    /// <remarks>
    /// Danger:  this class changes the behavior of the <see cref="XPathNavigator"/>
    /// by caching <em>all</em> changes, and isolating the underlying document. 
    /// <p/>
    /// Caching allows the app to process all changes to the document prior to
    /// granting it's save.  Also, the dirs bit is robust, in that if the object
    /// does not change the underlying document, it will not record as a change
    /// to the parent document.
    /// </remarks>
    public interface IXPathNavigatorEdit
    {
        /// <summary>
        /// An event that is raised for changes to this document
        /// </summary>
        event NodeChangedEventHandler NodeChanged;

        /// <summary>
        /// An event that is raised for inserts in this document
        /// </summary>
        event NodeChangedEventHandler NodeInserted;

        /// <summary>
        /// An event that is raised for removes in this document
        /// </summary>
        event NodeChangedEventHandler NodeRemoved;

        /// <summary>
        /// Starts editing of the wrapped document
        /// </summary>
        void BeginEdit();

        /// <summary>
        /// Ends editing the wrapped document.  If the document is dirty,
        /// this document reader will get all the changes.
        /// </summary>
        void EndEdit();

        /// <summary>
        /// Gets the schemas used to validation the xml
        /// </summary>
        /// <value>The schemas.</value>
        XmlSchemaSet Schemas { get; }
    }
}
