using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Read-only pair of a double Value and a Color. Unlike IChannel, it declares no change events.
    /// </summary>
    public interface IGradientStop
    {
        #region Value

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        double Value { get; }

        #endregion

        #region Color

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        Color Color { get; }

        #endregion
    }
}
