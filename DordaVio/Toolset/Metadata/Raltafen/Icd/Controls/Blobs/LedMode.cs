namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    /// <summary>
    /// Defines the mode values for the Indicator control.
    /// </summary>
    public enum LedMode
    {
        /// <summary>
        /// Define output color in the control's property sheet.
        /// </summary>
        Color,
        /// <summary>
        /// The color is defined by the color defined
        /// in the channel's property sheet.
        /// </summary>
        Channel,
    }
}
