namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Defines values for tick color sources.
    /// </summary>
    public enum TickColorSource
    {
        /// <summary>
        /// The channel color is used.
        /// </summary>
        Channel,

        /// <summary>
        /// The channel gradient is used.
        /// </summary>
        Gradient,

        /// <summary>
        /// The theme color is used.
        /// </summary>
        Theme,
    }
}
