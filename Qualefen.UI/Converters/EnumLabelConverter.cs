using System;
using System.Globalization;
using System.Windows.Data;

namespace Qualefen.UI.Converters
{
    /// <summary>
    /// Converts an enum value to its label, read from the resources that the enum names with
    /// <see cref="EnumResourceManagerForLabelsAttribute"/> under the key "EnumName_MemberName".
    /// A value without a label converts to its member name.
    /// </summary>
    public class EnumLabelConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the enum type whose values are converted.
        /// </summary>
        public Type EnumType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            string name = Enum.GetName(EnumType, value) ?? value.ToString();
            var attribute = (EnumResourceManagerForLabelsAttribute)Attribute.GetCustomAttribute(EnumType, typeof(EnumResourceManagerForLabelsAttribute));
            return attribute?.ResourceManager.GetString(EnumType.Name + "_" + name, culture) ?? name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
