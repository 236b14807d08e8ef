/*
 * Turns a collection of QuantifiedName channels into one comma-separated display string, and never
 * converts from other types. If the context instance is a TbxControlHost whose source has channel
 * properties, each channel shows the value of its standard Name property; otherwise it shows its
 * own Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.Integration
{
    internal sealed class ChannelsPropertyConverter : TypeConverter
    {
        #region TypeConverter Implementations
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var channels = value as ICollection<QuantifiedName>;
            if (destinationType == typeof(string) && channels != null)
            {
                DataAnalysis.ChannelPropertyFactory props = null;
                // A null context leaves host null, so raw channel names are used.
                TbxControlHost host = context != null ? context.Instance as TbxControlHost : null;
                if (host != null && host.Source != null && ((ISource)host.Source).Source != null)
                {
                    props = ((ISource)host.Source).Source.ChannelProperties;
                }

                // This display name is the key for the per-channel property lookup below.
                string dn = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Name);

                StringBuilder sb = new StringBuilder(channels.Count * 2);
                bool first = true;
                foreach (var c in channels)
                {
                    // The separator goes before every item but the first, so three channels give
                    // "a, b, c" and an empty collection gives "".
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(", ");
                    }

                    if (props != null)
                    {
                        sb.Append(props[c][dn].Value);
                    }
                    else
                    {
                        sb.Append(c.Name);
                    }
                }

                return sb.ToString();
            }

            // Values that are not channel collections, and target types other than string, go to
            // the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
        #endregion
    }
}
