namespace DordaVio.Xml
{
    using System.ComponentModel;
    using System.Xml.XPath;

    /// <summary>
    /// Defines the state the reader/writer is in, so the managed
    /// properties can do different things.  Methods and events would
    /// normally be filtered using the <see cref="BrowsableAttribute"/>.
    /// </summary>
    /// <remarks>
    /// These states are primarily used by composite controls to allow the
    /// object to participate in the XML Binding behavior provided by this
    /// library.  This allows an object oriented view of studio specific
    /// XML.
    /// </remarks>
    public enum XPathReaderWriterState
    {
        /// <summary>
        /// indicates the object has been created new, but has not been
        /// initialized.  The component should not be marked dirty, and
        /// calling Save has no effect until the state is changed to
        /// initializing new.
        /// </summary>
        CreatedNew = 0,

        /// <summary>
        /// this state indicates that <see cref="IXPathReaderWriter.InitializeNew"/> has
        /// been called, and the class should proceed to set default settings.
        /// </summary>
        InitializingNew = CreatedNew + 1,

        /// <summary>
        /// The new component is copying it's properties, and should not
        /// mark dirty on any changes.
        /// </summary>
        CopyingProperties = InitializingNew + 1,

        /// <summary>
        /// the reader/writer is initializing from an existing web document
        /// using the Xml methods defined within this class.
        /// </summary>
        ReadingXml = CopyingProperties + 1,

        /// <summary>
        /// indicates the reader/writer has already been initialized
        /// from an existing web document, and is the normally state
        /// of a control on a form.  Saving will only occur if the
        /// flag has been set within the control, usually from a
        /// composite control it's parent.
        /// </summary>
        Initialized = ReadingXml + 1,
    }

}
