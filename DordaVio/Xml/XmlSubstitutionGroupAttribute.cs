/*
 * Marks a class as a member of the substitution group headed by ElementName in Namespace;
 * XmlSchemaGenerator reads it, base classes included, and applies it to the class's root element.
 */
using System;
using System.Windows.Forms;

namespace DordaVio.Xml
{
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlSubstitutionGroupAttribute : Attribute
    {
        private string m_elementName;
        public string ElementName
        {
            get { return m_elementName; }
            set { m_elementName = value; }
        }

        private string m_namespace;
        public string Namespace
        {
            get { return m_namespace; }
            set { m_namespace = value; }
        }
    }
}
