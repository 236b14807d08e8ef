/*
 * Lets DataItemName lists be written as text or as string sequences. DataItemNameCollection is an
 * observable list of names. Its TypeConverter builds one from a string or from any
 * IEnumerable<string>, and turns one back into an ObservableStringCollection of the plain names.
 * DataItemNameTypeConverter does the same for a single name.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using Qualefen.UI;

namespace Qualefen.Toolbox
{
    [TypeConverter(typeof(DataItemNameCollectionTypeConverter))]
    public class DataItemNameCollection : ObservableCollection<DataItemName>
    {
        public DataItemNameCollection() : base()
        {
        }

        public DataItemNameCollection(IEnumerable<DataItemName> collection) : base(collection)
        {
        }

        /// <summary>
        /// Each string is wrapped exactly as given, with no trimming or filtering.
        /// </summary>
        public DataItemNameCollection(IEnumerable<string> collection) : base(collection.Select(name => new DataItemName(name)))
        {
        }
    }

    public class DataItemNameCollectionTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // A string is not an IEnumerable<string>, so both tests are needed for both input
            // forms to be accepted.
            if (sourceType == typeof(string) || typeof(IEnumerable<string>).IsAssignableFrom(sourceType))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Carriage returns, line feeds and commas all separate names, so a value may be written
        /// one name per line, comma-separated, or a mix of both.
        /// </summary>
        static char[] s_splitCharacters = { '\r', '\n', ',' };

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            DataItemNameCollection result = null;
            var input = value as IEnumerable<string>;
            // Sequences are tested first and used as given. Only the plain-string path trims
            // entries and drops blank ones.
            if (input != null)
            {
                result = new DataItemNameCollection(input.Select(val => new DataItemName(val)));
            }
            else
            {
                var str = value as string;
                if (str != null)
                {
                    // For example, "Speed, Rpm\r\n\r\n , Gear" splits into "Speed", " Rpm", " "
                    // and " Gear". The whitespace-only entry is dropped and the rest are trimmed
                    // to Speed, Rpm and Gear. Inner spaces and duplicates are kept.
                    var results = str.Split(s_splitCharacters, StringSplitOptions.RemoveEmptyEntries).Where(val => !string.IsNullOrEmpty(val.Trim())).Select(val => new DataItemName(val.Trim()));
                    result = new DataItemNameCollection(results);
                }
            }

            // Anything else, including null, goes to the base converter, which reports the
            // conversion as unsupported.
            if (result == null)
            {
                result = base.ConvertFrom(context, culture, value) as DataItemNameCollection;
            }

            return result;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            bool result = false;
            if (destinationType == typeof(ObservableStringCollection))
            {
                result = true;
            }
            else
            {
                result = base.CanConvertTo(context, destinationType);
            }

            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(ObservableStringCollection))
            {
                var dataItemNameCollection = value as DataItemNameCollection;
                // A value of any other type yields null instead of an exception.
                if (dataItemNameCollection == null)
                    return null;

                return new ObservableStringCollection(dataItemNameCollection.Select(name => name.Name));
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Lets a plain string stand where a DataItemName is expected.
    /// </summary>
    public class DataItemNameTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as string;
            // The string is used untouched. Unlike the collection converter, it is not trimmed,
            // and an empty string still makes a name.
            return str != null ? new DataItemName(str) : base.ConvertFrom(context, culture, value);
        }
    }
}
