namespace Qualefen.Toolbox.Tracks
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
        Open,
        /// <summary>
        /// A lap run from a start line to a separate finish line: the name a map that is not
        /// closed is given for <see cref="Open"/>.
        /// </summary>
        FlyingLap = Open
    }
}
