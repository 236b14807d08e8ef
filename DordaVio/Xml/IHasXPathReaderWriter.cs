namespace DordaVio.Xml
{
    /// <summary>
    /// this interface is implemented by objects that expose an xml reader/writer
    /// </summary>
    public interface IHasXPathReaderWriter
    {
        /// <summary>
        /// Gets the reader/writer of this object.
        /// </summary>
        /// <returns>the reader/writer</returns>
        IXPathReaderWriter GetXPathReaderWriter();
    }

}
