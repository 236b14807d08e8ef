namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    /// <summary>
    /// Describes the type of marker.
    /// </summary>
    public enum TrackMarkerType
    {
        /// <summary>
        /// Defines a marker as a sector boundary.
        /// </summary>
        Sector,
        /// <summary>
        /// Defines a marker as the track start.
        /// </summary>
        Start,
        /// <summary>
        /// Defines a marker as the track finish.
        /// </summary>
        Finish,
        /// <summary>
        /// Defines a marker as the track start and finish.
        /// </summary>
        StartFinish
    }
}
