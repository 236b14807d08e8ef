using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace Qualefen.UI.Controls.FontPicker
{
    /// <summary>
    /// The named colours of <see cref="Colors"/>, in the order the type declares them.
    /// </summary>
    public class AvailableColors : List<FontColor>
    {
        private static readonly AvailableColors s_colors = new AvailableColors();

        public AvailableColors()
            : base(typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => new FontColor(p.Name, new SolidColorBrush((Color)p.GetValue(null, null)))))
        {
        }

        public FontColor GetFontColorByName(string name) => Find(c => c.Name == name);

        /// <summary>
        /// The first named colour equal to a colour, or null when none is.
        /// </summary>
        public static FontColor GetFontColor(Color color) => s_colors.Find(c => c.Brush.Color == color);

        /// <summary>
        /// The position of a colour in the list, or -1 for null or a colour that is not in it.
        /// </summary>
        public static int GetFontColorIndex(FontColor fontColor) => s_colors.FindIndex(c => c.Name == fontColor?.Name);
    }
}
