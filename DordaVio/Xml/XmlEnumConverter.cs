using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using System.Globalization;

namespace DordaVio.Xml {
    /// <summary>
    /// Converts enum values to and from their XmlEnumAttribute names. Members without the attribute
    /// keep their C# names.
    /// </summary>
    public class XmlEnumConverter : EnumConverter {
        private readonly Dictionary<string, object> m_stringToValue = new Dictionary<string, object>();
        private readonly Dictionary<object, string> m_valueToString = new Dictionary<object, string>();

        /// <summary>
        /// Pairs names and values by index. This depends on GetNames and GetValues returning
        /// members in the same order.
        /// </summary>
        public XmlEnumConverter(System.Type enumType) : base(enumType) {
            // Get an array of enumeration strings
            string[] enumerations = Enum.GetNames(enumType);

            // Use count just once...
            int count = enumerations.Length;

            // For each enumeration string
            for (int j = 0; j < count; j++) {
                // Get the field of the enumeration
                FieldInfo fieldInfo = enumType.GetField(enumerations[j]);

                // If the field exists
                if (fieldInfo != null) {
                    // Get the custom xml enum attributes for this field
                    XmlEnumAttribute[] attributes = (XmlEnumAttribute[])(Attribute[])fieldInfo.GetCustomAttributes(typeof(XmlEnumAttribute), false);

                    // If attributes found
                    if (attributes.Length > 0 && attributes[0].Name != null) {
                        // Replace the display property string with the one in the attribute
                        enumerations[j] = attributes[0].Name;
                    }
                }
            }

            // Get an array of enumeration values
            Array values = Enum.GetValues(enumType);

            // For each enumeration value
            for (int i = 0; i < count; i++) {
                // Convert enumeration value to a generic object
                object value = values.GetValue(i);

                // Add value/string pair to dictionaries
                m_stringToValue.Add(enumerations[i], value);
                // Enum members that share one value map back to the first name only. Every name
                // still parses. Two identical names would make the Add above throw.
                if (!m_valueToString.ContainsKey(value)) {
                    m_valueToString.Add(value, enumerations[i]);
                }
            }
        }

        /// <summary>
        /// Returns a value indicating whether this converter can convert an object in the given source type to an enumeration object using the specified context.
        /// </summary>
        /// <param name="context">A System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
        /// <param name="sourceType">A System.Type that represents the type you want to convert from.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertFrom(
            ITypeDescriptorContext context,
            Type sourceType
            ) {
            // Can convert from string...
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns a value indicating whether this converter can convert an object to type string using the specified context.
        /// </summary>
        /// <param name="context">A System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
        /// <param name="destinationType">A System.Type that represents the type you want to convert to.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(
            ITypeDescriptorContext context,
            Type destinationType
            ) {
            // Can convert to string...
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts a given object, such as a display string, to an enumeration value.
        /// </summary>
        /// <param name="context">A System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A System.Globalization.CultureInfo object that specifies the culture to represent the number.</param>
        /// <param name="value">The object to convert.</param>
        /// <returns>The conversion result.</returns>
        public override object ConvertFrom(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value
            ) {
            // Initialise converted value
            object convertedValue;

            // A string that names no member, such as "1" or "A, B", is read by the base converter.
            if (value.GetType() == typeof(string) && m_stringToValue.ContainsKey((string)value)) {
                // Convert to generic object
                convertedValue = m_stringToValue[(string)value];
            }
            else {
                // Convert generic object as normal
                convertedValue = base.ConvertFrom(context, culture, value);
            }

            // Return converted object
            return convertedValue;
        }

        /// <summary>
        /// Converts the given object to another type.
        /// </summary>
        /// <param name="context">A System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A System.Globalization.CultureInfo object that specifies the culture to represent the number.</param>
        /// <param name="value">The object to convert.</param>
        /// <param name="destinationType">The type to convert the object to.</param>
        /// <returns>The converted object.</returns>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType
            ) {
            // Initialise converted value
            object convertedValue;

            // A value that is no single member, such as a combination of flags, is formatted by
            // the base converter.
            if (destinationType == typeof(string) && m_valueToString.ContainsKey(value)) {
                // Convert to string
                convertedValue = m_valueToString[value];
            }
            else {
                // Convert to generic type
                convertedValue = base.ConvertTo(context, culture, value, destinationType);
            }

            // Return converted object
            return convertedValue;
        }

        /// <summary>
        /// A direct lookup: a value that is no single member throws KeyNotFoundException.
        /// </summary>
        public string ToString(object value) {
            return m_valueToString[value];
        }

        public object Parse(string value) {
            return m_stringToValue[value];
        }
    }
}
