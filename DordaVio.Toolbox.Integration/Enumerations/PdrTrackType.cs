namespace DordaVio.Toolbox.Integration.Enumerations
{
    /// <summary>
    /// Describes the possible types of test track.
    /// </summary>
    public enum PdrTrackType
    {
        /// <summary>
        /// The track is a closed track. Typically yielding a circuit, this is the case for autocross, 
        /// circuit racing, go karting track day events.
        /// </summary>
        Closed,
        /// <summary>
        /// The test track is open. For the purposes of this sub system description, typically yielding a 
        /// standing start to finish type of courses.
        /// </summary>
        Open
    }
}
