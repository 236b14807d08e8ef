namespace DordaVio.Xml
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;

    /// <summary>
    /// Defines the form-designer type converter for the XmlNamespace class.
    /// </summary>
    internal class XmlNamespaceConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Determines if the converter can convert the type specified.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            // Lets the form designer generate code for this object by calling the two-string
            // constructor.
            return destType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destType);
        }

        /// <summary>
        /// Converts the XmlNamespace class to the instance descriptor for use by the form-designer serializer.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo info, object value, Type destType)
        {
            // Initialise converted value
            object convertedValue = null;

            // If destination is instance type
            if (destType == typeof(InstanceDescriptor))
            {
                // Cast value to XmlNamespace instance
                XmlNamespace namespaceObject = value as XmlNamespace;

                // Convert to instance descriptor instance
                convertedValue = new InstanceDescriptor(
                    typeof(XmlNamespace).GetConstructor(new Type[] { typeof(string), typeof(string) }),
                    new object[] { namespaceObject.Prefix, namespaceObject.NamespaceUri },
                    true);
            }
            else
            {
                // Convert object as normal
                convertedValue = base.ConvertTo(context, info, value, destType);
            }

            // Return converted object
            return convertedValue;
        }
    }
}
