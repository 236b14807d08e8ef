namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Defines values for tick snap modes.
    /// </summary>
    public enum TickSnapMode
    {
        /// <summary>
        /// Tick snapping is off.
        /// </summary>
        Off,

        /// <summary>
        /// Snaps to the closest tick.
        /// </summary>
        Closest,

        /// <summary>
        /// Snaps to the floor tick.
        /// </summary>
        Floor,

        /// <summary>
        /// Snaps to the ceiling tick.
        /// </summary>
        Ceiling,
    }
}
