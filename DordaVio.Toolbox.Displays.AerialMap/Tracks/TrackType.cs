namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    /// <summary>
    /// Describes the type of a <see cref="Track"/>.
    /// </summary>
    public enum TrackType
    {
        /// <summary>
        /// A closed <see cref="Track"/>, that is, the first point and last point are equal.
        /// For example, a circuit racetrack.
        /// </summary>
        Closed,
        /// <summary>
        /// An open <see cref="Track"/>, that is, the first point and last point are not equal.
        /// For example, a rally stage.
        /// </summary>
		Open
    }
}
