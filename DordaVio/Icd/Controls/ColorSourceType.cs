namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Chooses how an IColorSource derives its colour; None yields no output, unlike Default.
    /// </summary>
    public enum ColorSourceType
    {
        /// <summary>
        /// The default control color is used.
        /// </summary>
        Default,
        /// <summary>
        /// The Color source produces no output.
        /// </summary>
        None,
        /// <summary>
        /// Indicates that the fixed color value is to be used.
        /// </summary>
        Fixed,
        /// <summary>
        /// Indicates that a channel (enumeration/boolean) value is to be used.
        /// </summary>
        Channel,
        /// <summary>
        /// Indicates that a channel value and an accompanying color gradient is
        /// to be used to calculate the final color of the source.
        /// </summary>
        ChannelValue,
        /// <summary>
        /// Indicates that the color should be taken from a gradient dependent
        /// upon the current value of the channel.
        /// </summary>
        Gradient
    }
}
