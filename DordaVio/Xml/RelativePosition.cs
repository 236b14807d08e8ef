/*
 * Names four positions relative to an element, numbered zero through three.
 */
namespace DordaVio.Xml
{
    using System.Xml.Schema;
    using System.Xml.XPath;
    using System.Xml.Xsl;

    internal enum RelativePosition
    {
        OnParent = 0,
        BeforeElement = 1,
        OnElement = 2,
        AfterElement = 3,
    }

}
