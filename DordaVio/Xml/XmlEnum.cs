using System;
using System.Reflection;
using System.Xml.Serialization;

namespace DordaVio.Xml {
    /// <summary>
    /// Gets the enum member names, with each XmlEnumAttribute name used in place of the C#
    /// identifier.
    /// </summary>
    public static class XmlEnum {
        public static string[] GetNames(Type enumType) {
            // Get the names, these are the literal identifiers in c#
            string[] names = Enum.GetNames(enumType);

            // Use length to avoid calculating multiple times
            int i = names.Length;

            // For each name
            for (int j = 0; j < i; j++) {
                // Get the field of the enumeration
                FieldInfo fieldInfo = enumType.GetField(names[j]);

                // If the field exists
                if (fieldInfo != null) {
                    // Get the custom xml enum attributes for this field
                    XmlEnumAttribute[] attributes = (XmlEnumAttribute[])(Attribute[])fieldInfo.GetCustomAttributes(typeof(XmlEnumAttribute), false);

                    // If attributes found
                    if (attributes.Length > 0 && attributes[0].Name != null) {
                        // Replace the name with the xml parser friendly name
                        names[j] = attributes[0].Name;
                    }
                }
            }

            // The array keeps the order of Enum.GetNames.
            return names;
        }
    }
}
