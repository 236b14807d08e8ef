namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Defines values for bar orientations
    /// </summary>
    public enum BarOrientation
    {
        /// <summary>
        /// Horizontal orientation
        /// </summary>
        Horizontal,
        /// <summary>
        /// Vertical orientation
        /// </summary>
        Vertical,
    }
}
