/*
 * Provides an XsltContext for compiled XPath expressions that carries an XmlSchemaSet and leaves
 * function lookup to subscribers of ResolveExternalFunction. When the engine resolves a function,
 * ResolveFunction packs the prefix, name and argument types into event args, raises the event, and
 * returns whatever Function a handler left there, or null if none did. DerivedElementFunction
 * reads the Schemas property from this context. Variables are not supported, and whitespace is
 * preserved for every node.
 */
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace DordaVio.Xml
{
    /// <summary>
    /// The inputs are fixed at construction and Function is the only writable member, so when
    /// several handlers run, the value assigned last is the one returned.
    /// </summary>
    public class ResolveXsltFunctionEventArgs: EventArgs
    {
        private readonly string m_prefix;
        private readonly string m_name;
        private readonly XPathResultType[] m_argTypes;
        private IXsltContextFunction m_function;

        public ResolveXsltFunctionEventArgs(string prefix, string name, XPathResultType[] argTypes)
        {
            m_name = name;
            m_prefix = prefix;
            m_argTypes = argTypes;
        }

        public string Prefix { get { return m_prefix; } }
        public string Name { get { return m_name; } }
        public XPathResultType[] ArgTypes { get { return m_argTypes; } }

        public IXsltContextFunction Function
        {
            get { return m_function; }
            set { m_function = value; }
        }
    }

    public class ExtensibleXsltContext: XsltContext
    {
        private XmlSchemaSet m_schemaSet;

        public ExtensibleXsltContext()
        {
        }

        public ExtensibleXsltContext(XmlSchemaSet schemaSet)
        {
            this.Schemas = schemaSet;
        }

        public virtual XmlSchemaSet Schemas
        { 
            get { return m_schemaSet; }
            set { m_schemaSet = value; }
        }
        
        public event EventHandler<ResolveXsltFunctionEventArgs> ResolveExternalFunction;

        protected virtual void OnResolveExternalFunction(ResolveXsltFunctionEventArgs e)
        {
            // Subscribers are invoked in subscription order and all share the same args instance.
            if (ResolveExternalFunction != null)
            {
                ResolveExternalFunction(this, e);
            }
        }
        
        /// <summary>
        /// Ordinal comparison orders documents by the exact character codes of their base URIs,
        /// independent of culture.
        /// </summary>
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return string.CompareOrdinal(baseUri, nextbaseUri);
        }
        
        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }
        
        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] argTypes)
        {
            IXsltContextFunction function = null;
            
            if (function == null)
            {
                ResolveXsltFunctionEventArgs e = new ResolveXsltFunctionEventArgs(prefix, name, argTypes);
                this.OnResolveExternalFunction(e);
                function = e.Function;
            }
            
            return function;
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            // Any variable reference in an expression evaluated with this context ends in this
            // XPathException.
            throw new XPathException("Undefined XLST Context");
        }
        
        public override bool Whitespace
        {
            get { return true; }
        }
    }
}
