using System.Drawing;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// An interface to describe a control's interface to tying into
    /// tool-based appearance actions.
    /// </summary>
    public interface IToolAppearance
    {
        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        Color BackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the foreground.
        /// </summary>
        /// <value>The color of the foreground.</value>
        Color ForegroundColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the grid.
        /// </summary>
        /// <value>The color of the grid.</value>
        Color GridColor { get; set; }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        Font Font { get; set; }
    }
}
