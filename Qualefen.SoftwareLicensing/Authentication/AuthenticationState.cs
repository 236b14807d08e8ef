namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Represents the authentication state of the application.
    /// </summary>
    public enum AuthenticationState
    {
        /// <summary>
        /// User is not authenticated.
        /// </summary>
        Unauthenticated,

        /// <summary>
        /// Authentication is currently in progress.
        /// </summary>
        Authenticating,

        /// <summary>
        /// User is authenticated.
        /// </summary>
        Authenticated
    }
}
