/*
 * Implements an XPath extension function that reports whether the context node's element is
 * declared in the schema set with a type equal to, or derived from, the type of a named element.
 * Both elements are looked up as global elements in the set. The named element is given either as
 * a local name and a namespace, or as one prefixed name whose prefix is resolved through the XSLT
 * context. The schema set comes from an ExtensibleXsltContext; with any other context, or when
 * that context has no schemas, the result is false. Derivation is tested by walking the context
 * element's type up through its base types.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace DordaVio.Xml
{
    public class DerivedElementFunction: IXsltContextFunction
    {
        /// <summary>
        /// The two string argument types make Maxargs 2, while Minargs is fixed at 1 so that the
        /// single prefixed-name form is accepted.
        /// </summary>
        private readonly XPathResultType[] m_argTypes = new [] { XPathResultType.String, XPathResultType.String };

        public DerivedElementFunction()
        {}

        XPathResultType[] IXsltContextFunction.ArgTypes { get { return m_argTypes; } }
        
        object IXsltContextFunction.Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            bool result = false;
            XmlSchemaSet set = (xsltContext is ExtensibleXsltContext) ? (xsltContext as ExtensibleXsltContext).Schemas : null;
            
            if (set != null)
            {
                string localName;
                string ns;
                
                if (args.Length == 2)
                {
                    localName = (string)args[0];
                    ns = (string)args[1];
                }
                else if (args.Length == 1)
                {
                    string qName = args[0] as string;
                    // For 'p:Shape', split is ["p", "Shape"], so localName becomes "Shape" and ns
                    // becomes the URI bound to p in the context.
                    string[] split = qName.Split(new [] { ':' });

                    localName = split[1];
                    ns = xsltContext.LookupNamespace(split[0]);
                }
                else
                {
                    throw new ArgumentException("Usage is either derivedElement('localname', 'namespace') or derivedElement('prefix:localname')", "args");
                }

                // If either name is not a global element in the set, its type stays null and
                // IsDerivedType returns false.
                XmlSchemaElement baseElement = (XmlSchemaElement)set.GlobalElements[new XmlQualifiedName(localName, ns)];
                XmlSchemaType baseType = null;
                if (baseElement != null)
                {
                    baseType = baseElement.ElementSchemaType;
                }

                XmlSchemaElement derivedElement = (XmlSchemaElement)set.GlobalElements[new XmlQualifiedName(docContext.LocalName, docContext.NamespaceURI)];
                XmlSchemaType derivedType = null;
                if (derivedElement != null)
                {
                    derivedType = derivedElement.ElementSchemaType;
                }

                result = this.IsDerivedType(baseType, derivedType);
            }
            
            return result;
        }

        int IXsltContextFunction.Maxargs { get { return m_argTypes.Length; } }
        int IXsltContextFunction.Minargs { get { return 1; } }
        XPathResultType IXsltContextFunction.ReturnType { get { return XPathResultType.Boolean; } }

        /// <summary>
        /// Types match by reference or, for named types, by qualified name; otherwise the method
        /// recurses on the base type until that is null. For example, a context type CircleType
        /// with base ShapeType, tested against ShapeType, fails the first test and matches on the
        /// recursive call.
        /// </summary>
        private bool IsDerivedType(XmlSchemaType baseType, XmlSchemaType type)
        {
            bool result = false;
            if ((baseType != null) && (type != null))
            {
                if (baseType == type || (!baseType.QualifiedName.IsEmpty && baseType.QualifiedName == type.QualifiedName))
                {
                    result = true;
                }

                if (!result)
                {
                    type = type.BaseXmlSchemaType;
                    if (type != null)
                    {
                        result = this.IsDerivedType(baseType, type);
                    }
                }
            }

            return result;
        }
    }
}
