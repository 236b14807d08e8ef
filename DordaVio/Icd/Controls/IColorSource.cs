using System;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Colour producer driven by a fixed value, a channel, or a gradient, as ColorSourceType
    /// selects.
    /// </summary>
    public interface IColorSource : IChannelConsumer
    {
        /// <summary>
        /// This property gets the <b>Color</b>.
        /// The color of the color source.
        /// </summary>
        Color Color { get; }
        /// <summary>
        /// This event is triggered whenever
        /// the Color property has changed.
        /// </summary>
        event EventHandler ColorChanged;

        /// <summary>
        /// This property gets the <b>Brush</b>.
        /// The brush that represents the colour.
        /// </summary>
        SolidColorBrush Brush { get; }

        /// <summary>
        /// This property gets and sets the <b>ColorSourceType</b>.
        /// Specifies type of color source.
        /// </summary>
        ColorSourceType ColorSourceType { get; set; }
        /// <summary>
        /// This event is triggered whenever
        /// the ColorSourceType property has changed.
        /// </summary>
        event EventHandler ColorSourceTypeChanged;

        /// <summary>
        /// This property gets and sets the <b>FixedColor</b>.
        /// The fixed color value used by the source.
        /// </summary>
        Color FixedColor { get; set; }
        /// <summary>
        /// This event is triggered whenever
        /// the FixedColor property has changed.
        /// </summary>
        event EventHandler FixedColorChanged;

        /// <summary>
        /// This property gets and sets the <b>Channel</b>.
        /// The channel on which the source depends.
        /// </summary>
        string Channel { get; set; }
        /// <summary>
        /// This event is triggered whenever
        /// the Channel property has changed.
        /// </summary>
        event EventHandler ChannelChanged;

        /// <summary>
        /// The GetColor method allows the original color to be offset or otherwise
        /// interpreted.
        /// </summary>
        Color GetColor(Color defaultColor, IChannel displayChannel);
    }
}
