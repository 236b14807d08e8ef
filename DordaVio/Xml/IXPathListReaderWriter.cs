namespace DordaVio.Xml
{
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using System.Xml.Xsl;

    /// <summary>
    /// this interface is used to intercept changes to lists within an xml
    /// reader/writer.
    /// </summary>
    internal interface IXPathListReaderWriter
    {

        /// <summary>
        ///  event handler for binding element insertation into the
        ///  underlying xml - derived classes can use this to initialize
        ///  any bindings they store internally.
        /// </summary>
        /// <param name="navigator">the navigator the is positioned at the new element</param>
        void ElementInserted(XPathNavigator navigator);

        /// <summary>
        /// event handler for binding element removal from the
        /// underlying xml - derived classes can use this to remove any
        /// internal bindings.
        /// </summary>
        /// <param name="navigator">the navigator that is positions at the element sheduled for removal</param>
        void ElementRemoving(XPathNavigator navigator);

    }

}
