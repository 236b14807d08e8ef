namespace DordaVio.Toolbox.Integration.Enumerations
{
    /// <summary>
    /// Describes the possible modes of operation for the the start finish line task extension.
    /// </summary>
    public enum PdrStartFinishLineMode
    {
        /// <summary>
        /// Indicates that the start / lap / sector clocks are controlled explicitly by the task.
        /// </summary>
        /// <remarks>
        /// When this option is selected, the lap, session, and start clocks are not shared with any 
        /// other task in the system.
        /// </remarks>
        NotShared,
        /// <summary>
        /// Indicates that the start / lap / sector clocks are controlled by a datum installed in 
        /// the data file.
        /// </summary>
        /// <remarks>
        /// This would typically be a GPS datum display. Rather than creating a datum containing the 
        /// information you may reuse the EGT Start Finish Line Datum Display to create the datum.
        /// </remarks>
        FromDatum,
        /// <summary>
        /// Indicates that the locations of the start finish imputed on the session have been explicitly
        /// set by the user.
        /// </summary>
        /// <remarks>
        /// This option is typically used during lap replay of a file that does not contain a pre-existing 
        /// GPS datum. It may also be used when neither of the above modes are useful.
        /// </remarks>
        Explicit
    }
}
