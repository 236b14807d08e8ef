/*
 * Turns a DisplayedEvents list into one read-only line for the property grid. Each entry is
 * replaced by its event's display name when the host's source chain provides event properties;
 * otherwise the entry is shown as it is. For example, entries "a" and "b" with no factory become
 * "a, b".
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Text;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays.Integration
{
    internal sealed class EventsPropertyConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // No conversion from text is offered, so the grid field cannot be typed into and edits
            // go through the editor.
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var events = value as System.Collections.Generic.ICollection<string>;
            if (destinationType == typeof(string) && events != null)
            {
                DataAnalysis.EventPropertyFactory factory = null;

                TbxControlHost control = context.Instance as TbxControlHost;
                // Every link from the instance to the nested source must be non-null. Otherwise
                // factory stays null and the raw entries are shown.
                if (control != null && control.Source != null && control.Source.Source != null)
                {
                    factory = control.Source.Source.EventProperties;
                }

                string name = EventPropertyFactory.GetStandardPropertyDisplayName(StandardEventProperty.Name);
                StringBuilder builder = new StringBuilder(events.Count * 2);

                bool first = true;
                foreach (string guid in events)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        builder.Append(", ");
                    }

                    if (factory != null)
                    {
                        // Looks up the property set for this entry, then the value of its standard
                        // Name property.
                        builder.Append(((PropertyFactory<string>)factory)[guid][name].Value);
                    }
                    else
                    {
                        builder.Append(guid);
                    }
                }

                return builder.ToString();
            }
            // Any other target type, or a value that is not a string collection, is handled by the
            // base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
