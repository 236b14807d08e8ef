/*
 * PassThroughTypeConverter is an expandable converter that makes a settings object's collapsed row
 * show no text while its child properties stay editable. ConvertTo always returns an empty string,
 * whatever the destination type. The remaining overrides only call the ExpandableObjectConverter
 * base.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DordaVio.Toolbox.AdvancedMath
{
    class PassThroughTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return base.CanConvertTo(context, destType);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            return string.Empty;
        }

        /// <summary>
        /// The base asks TypeDescriptor for the value's properties, which reaches the object's own
        /// ICustomTypeDescriptor.GetProperties, so the wrapped descriptors built there are what the
        /// grid shows.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
            object value, Attribute[] attributes)
        {
            return base.GetProperties(context, value, attributes);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return base.GetPropertiesSupported(context);
        }
    }
}
