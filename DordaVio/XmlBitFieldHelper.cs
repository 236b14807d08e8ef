/*
 * Converts named sets of bit field definitions to and from XML with a status_def root, one
 * application element, a channel element per name held in its tagname attribute, and field
 * elements with entry and default children. Writing runs from the dictionary overload of ToXml,
 * which builds that frame, to the array overload, which turns each BitField into a field element.
 * Reading runs from DictionaryFromXml, which finds each channel, to the navigator overloads of
 * FromXml. Masks, values and colours travel as 0x-prefixed hexadecimal through IntToHexString,
 * ParseInt and ParseColor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace DordaVio
{
    /// <summary>
    /// Xml helper methods for creatiing, manipulating and
    /// storing information about bit set definitions
    /// </summary>
    public static class XmlBitFieldHelper
    {
        /// <summary>
        /// Entries whose key is not a non-empty string, or whose value is not a BitField[], are
        /// dropped without any error.
        /// </summary>
        [Obsolete("The new strongly typed ToXml(IDictionary<string, BitField[]>, ...) method should now be used.")]
        public static XmlDocument ToXml(Hashtable namedBitFields, string appName, string id)
        {
            if (namedBitFields == null)
                throw new ArgumentNullException("namedBitFields", "No bit fields supplied to be converted to XML");

            // Convert Hashtable to strongly typed dictionary
            var copiedBitFields = new Dictionary<string, BitField[]>(namedBitFields.Count);

            foreach (DictionaryEntry bitFieldSet in namedBitFields)
            {
                var bitName = bitFieldSet.Key as string;
                var bitFields = bitFieldSet.Value as BitField[];

                if ((!string.IsNullOrEmpty(bitName)) && (bitFields != null))
                    copiedBitFields.Add(bitName, bitFields);
            }

            // Use the overload
            return ToXml(copiedBitFields, appName, id);
        }

        /// <summary>
        /// Only this overload creates the document. Channels with an empty name or a null array are
        /// left out, and an empty dictionary still yields the status_def and application elements.
        /// </summary>
        public static XmlDocument ToXml(IDictionary<string, BitField[]> namedBitFields, string appName, string id)
        {
            if (namedBitFields == null)
                throw new ArgumentNullException("namedBitFields", "No bit fields supplied to be converted to XML");

            // create the xml document
            XmlDocument xml = new XmlDocument();

            XmlElement xmlParameters = xml.CreateElement("status_def");
            xml.AppendChild(xmlParameters);
            xmlParameters.SetAttribute("version", "1.00");

            XmlElement xmlApp = xml.CreateElement("application");
            xmlParameters.AppendChild(xmlApp);
            xmlApp.SetAttribute("name", appName);
            xmlApp.SetAttribute("id", id);

            foreach (KeyValuePair<string, BitField[]> bitFieldSet in namedBitFields)
            {
                if (!string.IsNullOrEmpty(bitFieldSet.Key) && bitFieldSet.Value != null)
                {
                    XmlElement xmlParameter = xml.CreateElement("channel");
                    xmlApp.AppendChild(xmlParameter);

                    xmlParameter.SetAttribute("tagname", bitFieldSet.Key);
                    xmlParameter.SetAttribute("colour", "0x000000"); // info not being used currently in the parameter monitor

                    // The array overload creates the field elements in this document without
                    // attaching them, so they are appended to the channel here.
                    var bitFields = ToXml(xml, bitFieldSet.Value);

                    foreach (XmlElement bitField in bitFields)
                        xmlParameter.AppendChild(bitField);
                }
            }

            return xml;
        }

        /// <summary>
        /// Elements are created by, but not added to, the given document, so the caller decides
        /// where they go. Null array slots are skipped, so the result can be shorter than the
        /// input.
        /// </summary>
        public static XmlElement[] ToXml(XmlDocument xml, BitField[] bitFields)
        {
            if (xml == null)
                throw new ArgumentNullException("xml");

            if (bitFields == null)
                throw new ArgumentNullException("bitFields");

            List<XmlElement> output = new List<XmlElement>(bitFields.Length);

            foreach (BitField bitField in bitFields)
            {
                if (bitField != null)
                {
                    XmlElement field = xml.CreateElement("field");

                    field.SetAttribute("name", bitField.Name);
                    field.SetAttribute("abbr", bitField.Abbr);
                    // The mask is written in hex without padding; a negative mask such as -1 comes
                    // out in two's complement as 0xFFFFFFFF, which ParseInt reads back as -1.
                    field.SetAttribute("bitmask", XmlBitFieldHelper.IntToHexString(bitField.Mask));

                    if (bitField.Values != null)
                    {
                        foreach (int values in bitField.Values)
                        {
                            XmlElement entry = xml.CreateElement("entry");

                            field.AppendChild(entry);
                            entry.SetAttribute("value", XmlBitFieldHelper.IntToHexString(values));
                            entry.SetAttribute("text", bitField[values].Text);
                            // Alpha is forced to zero so that ToArgb holds only the RGB bits,
                            // which are then padded to six digits: R 0, G 0x12, B 0x34 gives
                            // 0x1234 and the text "0x001234".
                            Color color = Color.FromArgb(0, bitField[values].Color.R, bitField[values].Color.G, bitField[values].Color.B);
                            entry.SetAttribute("colour", XmlBitFieldHelper.IntToHexString(color.ToArgb(), 6));
                        }
                    }

                    // The default element is optional and carries text and colour but no value.
                    if (bitField.Default != null)
                    {
                        XmlElement entry = xml.CreateElement("default");

                        field.AppendChild(entry);
                        entry.SetAttribute("text", bitField.Default.Text);
                        Color color = Color.FromArgb(0, bitField.Default.Color.R, bitField.Default.Color.G, bitField.Default.Color.B);
                        entry.SetAttribute("colour", XmlBitFieldHelper.IntToHexString(color.ToArgb(), 6));
                    }

                    output.Add(field);
                }
            }

            return output.ToArray();
        }

        [Obsolete("The new strongly typed DictionaryFromXml which returns IDictionary<string, BitField[]> method should now be used.")]
        public static Hashtable FromXml(XmlDocument xml)
        {
            // Stays null when DictionaryFromXml finds no channel, so callers get null rather than
            // an empty table in that case.
            Hashtable results = null;
            var stronglyTypedResults = DictionaryFromXml(xml);

            if (stronglyTypedResults != null)
            {
                results = new Hashtable(stronglyTypedResults.Count);

                foreach (var entry in stronglyTypedResults)
                    results.Add(entry.Key, entry.Value);
            }

            return results;
        }

        /// <summary>
        /// Returns null when the document has no /status_def/application/channel node, but returns
        /// an empty dictionary when channels exist and all are skipped for lacking a tagname or
        /// fields. A repeated tagname makes Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static IDictionary<string, BitField[]> DictionaryFromXml(XmlDocument xml)
        {
            Dictionary<string, BitField[]> results = null;

            // process all the "channel" nodes.  for each one of these, 
            // generate bit fields and store them
            XPathNodeIterator parametersNavigator = xml.CreateNavigator().Select("/status_def/application/channel");

            if (parametersNavigator.Count > 0)
            {
                results = new Dictionary<string, BitField[]>();

                foreach (XPathNavigator navigator in parametersNavigator)
                {
                    string name = navigator.GetAttribute("tagname", "");
                    // Field lookup is relative to this channel node, so each channel reads only
                    // its own field children.
                    BitField[] bitField = XmlBitFieldHelper.FromXml(navigator);
                    
                    if ((!string.IsNullOrEmpty(name)) && (bitField != null) && (bitField.Length > 0))
                        results.Add(name, bitField);
                }
            }

            return results;
        }

        /// <summary>
        /// With a resolver, the child names are qualified with prefix so that namespaced documents
        /// match; without one, prefix is ignored and plain names are used. Returns null when the
        /// node has no field children; otherwise the array has one slot per field, in document
        /// order.
        /// </summary>
        public static BitField[] FromXml(XPathNavigator xml, IXmlNamespaceResolver resolver, string prefix)
        {
            BitField[] results = null;

            // obtain a list of all the bit field definitions
            XPathNodeIterator bitFieldsNavigator = (resolver != null) ? xml.Select(prefix + ":field", resolver) : xml.Select("field");

            if (bitFieldsNavigator.Count > 0)
            {
                results = new BitField[bitFieldsNavigator.Count];

                int iLoop = 0;

                foreach (XPathNavigator field in bitFieldsNavigator)
                {
                    // GetAttribute returns an empty string for a missing attribute, so a field
                    // without a bitmask gets a mask of 0 through ParseInt.
                    string name = field.GetAttribute("name", "");
                    string abbr = field.GetAttribute("abbr", "");

                    // shows the bit-set value that is packed into a byte array
                    string bitmask = field.GetAttribute("bitmask", "");

                    // get a 32-bit value from the string (which is encoded in hex)
                    int mask = XmlBitFieldHelper.ParseInt(bitmask, true);

                    // Entries are keyed by their parsed value, so they come out ordered by value,
                    // and two entries with the same value make Add throw an ArgumentException.
                    SortedList values = new SortedList();

                    // iterate through definitions and obtain values
                    XPathNodeIterator valueEntryNavigator = (resolver != null) ? field.Select(prefix + ":entry", resolver) : field.Select("entry");

                    foreach (XPathNavigator valueEntryField in valueEntryNavigator)
                    {
                        if (valueEntryField != null)
                        {
                            // get some information for the entry
                            int value = XmlBitFieldHelper.ParseInt(valueEntryField.GetAttribute("value", ""), true);
                            string valueText = valueEntryField.GetAttribute("text", "");
                            // A missing or empty colour makes ParseColor throw an
                            // ArgumentNullException, which propagates out of this method and ends
                            // the read.
                            Color valueColour = XmlBitFieldHelper.ParseColor(valueEntryField.GetAttribute("colour", ""));

                            values.Add(value, new BitFieldEntry(valueText, valueColour));
                        }
                    }

                    BitFieldEntry bitFieldDefault = null;

                    // check if there is an entry setup for the default
                    XPathNavigator defaultEntryNavigator = (resolver != null) ? field.SelectSingleNode(prefix + ":default", resolver) : field.SelectSingleNode("default");

                    // SelectSingleNode takes only the first default child; any further ones are
                    // ignored.
                    if (defaultEntryNavigator != null)
                    {
                        string valueText = defaultEntryNavigator.GetAttribute("text", "");
                        Color valueColour = XmlBitFieldHelper.ParseColor(defaultEntryNavigator.GetAttribute("colour", ""));
                        bitFieldDefault = new BitFieldEntry(valueText, valueColour);
                    }

                    // add the new field to the list
                    results[iLoop++] = new BitField(name, abbr, mask, values, bitFieldDefault);
                }
            }

            return results;
        }

        /// <summary>
        /// Uses unqualified names, for documents without a namespace.
        /// </summary>
        public static BitField[] FromXml(XPathNavigator xml)
        {
            return XmlBitFieldHelper.FromXml(xml, null, string.Empty);
        }

        private static string IntToHexString(int value)
        {
            return "0x" + value.ToString("X");
        }

        public static string IntToHexString(int value, int length)
        {
            // PadLeft only widens: a value with more hex digits than length keeps them all, and a
            // negative value always shows eight digits.
            return "0x" + value.ToString("X").PadLeft(length, '0');
        }

        private static int ParseInt(string value)
        {
            return XmlBitFieldHelper.ParseInt(value, false);
        }

        /// <summary>
        /// A 0x prefix always means hex; without it, forceHex chooses hex over decimal, so "10" is
        /// 16 when forced and 10 otherwise. Null or empty text gives 0, and text that fits neither
        /// form lets int.Parse throw FormatException or OverflowException.
        /// </summary>
        private static int ParseInt(string value, bool forceHex)
        {
            int iResult = 0;

            if (!string.IsNullOrEmpty(value))
            {
                if ((value.Length > 2) && (value.Substring(0, 2) == "0x"))
                {
                    iResult = int.Parse(value.Substring(2), global::System.Globalization.NumberStyles.HexNumber);
                }
                else if (forceHex)
                {
                    iResult = int.Parse(value, global::System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    iResult = int.Parse(value);
                }
            }

            return iResult;
        }

        private static string ColorToString(Color color)
        {
            string sValue;

            if (color.IsNamedColor)
            {
                sValue = color.Name;
            }
            else
            {
                sValue = XmlBitFieldHelper.IntToHexString(color.ToArgb(), 6);
            }

            return sValue;
        }

        /// <summary>
        /// Text without the 0x prefix is first tried as a decimal ARGB value whose top byte is the
        /// alpha, so "255" is blue with alpha 0. Text that is not a number goes to the Color type
        /// converter, which accepts names such as "Red". Any failure inside the try is rethrown as
        /// an ArgumentException with the cause as its inner exception.
        /// </summary>
        private static Color ParseColor(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new System.ArgumentNullException("value", "Value cannot be null or empty.");
            }

            Color cResults = Color.Black;

            try
            {
                if (!value.StartsWith("0x"))
                {
                    try
                    {
                        cResults = Color.FromArgb(XmlBitFieldHelper.ParseInt(value));
                    }
                    catch (FormatException)
                    {
                        TypeConverter colorConverter = TypeDescriptor.GetConverter(typeof(System.Drawing.Color));
                        cResults = (Color)colorConverter.ConvertFromString(value);
                    }
                }
                else
                {
                    // A prefixed colour parses to an ARGB value; a value of six digits or fewer
                    // carries no alpha, so it is read back as fully opaque.
                    cResults = Color.FromArgb(XmlBitFieldHelper.ParseInt(value));
                    // The limit of 8 counts the 0x prefix; "0x80FF0000", with ten characters,
                    // keeps its alpha of 0x80.
                    if (value.Length <= 8)
                        cResults = Color.FromArgb(255, cResults);
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException("Unrecognized color.", "value", e);
            }

            return cResults;
        }
    }
}

namespace DordaVio.Xml
{
    /// <summary>
    /// Sort an XmlElementList for use in sorting a systems channel list that has been previously parsed.
    /// </summary>
    public class XmlElementListComparer : IComparer
    {
        private readonly ListSortDirection m_sortDirection;

        public XmlElementListComparer(ListSortDirection direction)
        {
            m_sortDirection = direction;
        }

        #region IComparer Members

        /// <summary>
        /// Comparer.Default relies on IComparable in the arguments; when it throws
        /// ArgumentException, as when neither argument implements it, the pair counts as equal.
        /// Descending order is made by negating the ascending result.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            int iOutput = 0;

            try
            {
                iOutput = Comparer.Default.Compare(x, y);

                if (m_sortDirection == System.ComponentModel.ListSortDirection.Descending)
                {
                    iOutput *= -1;
                }
            }
            catch (ArgumentException)
            {
                // continue with new iOutput = 0
            }

            return iOutput;
        }

        #endregion
    }
}
