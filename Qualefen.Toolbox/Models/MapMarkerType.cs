namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// The types of map marker that we can show.
    /// </summary>
    public enum MapMarkerType
    {
        /// <summary>
        /// A location on a segment, not a start, a finish, or a combined start and finish.
        /// </summary>
        Sector,
        /// <summary>
        /// A start, not a combined start and finish.
        /// </summary>
        Start,
        /// <summary>
        /// A finish, not a combined start and finish.
        /// </summary>
        Finish,
        /// <summary>
        /// A combined start and finish.
        /// </summary>
        StartFinish
    }
}
