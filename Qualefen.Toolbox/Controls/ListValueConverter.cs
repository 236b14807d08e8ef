using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// Picks one value of a list by the index given as the converter parameter; the cell templates
    /// of the metrics grids show the value of their region this way. Null when the list has no
    /// value at that index.
    /// </summary>
    public class ListValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList list = value as IList;
            int index = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
            return list != null && index >= 0 && index < list.Count ? list[index] : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
