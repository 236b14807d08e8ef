namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Describes the type of error that occurred while contacting the subscription service.
    /// </summary>
    public enum ServiceErrorType
    {
        /// <summary>
        /// No error occurred.
        /// </summary>
        None,

        /// <summary>
        /// The subscription service request failed due to an authentication issue.
        /// </summary>
        Authentication,

        /// <summary>
        /// The subscription service request failed due to a network or service availability issue.
        /// </summary>
        Network,

        /// <summary>
        /// The subscription service request failed due to an unexpected error.
        /// </summary>
        Unexpected
    }
}
