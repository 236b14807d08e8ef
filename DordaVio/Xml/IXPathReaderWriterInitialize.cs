namespace DordaVio.Xml
{
    using System.Xml.XPath;

    /// <summary>
    /// this interface defines an optional method for 
    /// reader writer component to use to initialize itself
    /// </summary>
    public interface IXPathReaderWriterInitialize
    {

        /// <summary>
        /// this method is called after the reader/writer has been initialized with a state and navigator bindings
        /// although the internal states are populated, it is recommended that the reader/writer not
        /// access these internals beause they may still be in a constructor for a base
        /// </summary>
        /// <param name="state">the current reader/writer state</param>
        ///  <param name="navigator">xml binding host</param>
        /// <param name="factory">xml embedder initalization host</param>
        void OnInitialize(XPathReaderWriterState state, XPathNavigator navigator, XPathReaderWriterFactory factory);
    }

}
