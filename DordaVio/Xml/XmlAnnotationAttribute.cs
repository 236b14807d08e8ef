/*
 * Class-level attribute that holds a documentation string, stored and returned unchanged by its
 * property.
 */
using System;

namespace DordaVio.Xml
{
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlAnnotationAttribute : Attribute
    {
        private string _documentationText;

        public string DocumentationText
        {
            get { return _documentationText; }
            set { _documentationText = value; }
        }
    }
}
