namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Defines values for dial modes
    /// </summary>
    public enum DialMode
    {
        /// <summary>
        /// Dial is shaped like a circle
        /// </summary>
        Circle,

        /// <summary>
        /// Dial is shaped like a half moon with the edge on the top.
        /// </summary>
        HalfMoonUpper,
    }
}
