using System.Windows.Media;

namespace Qualefen.UI.Controls.FontPicker
{
    /// <summary>
    /// A named colour offered by the font picker.
    /// </summary>
    public class FontColor
    {
        public FontColor(string name, SolidColorBrush brush)
        {
            Name = name;
            Brush = brush;
        }

        public string Name { get; }

        public SolidColorBrush Brush { get; }

        public override string ToString() => Name;
    }
}
