namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// Indicates the authorisation status of an account.
    /// </summary>
    /// <remarks>
    /// Should be used in conjunction with an AuthorisationService to get informed
    /// updates when change events occur.
    /// </remarks>
    public enum AccountStatus
    {
        /// <summary>
        /// There is no authenticated user for the account.
        /// </summary>
        LoggedOut,

        /// <summary>
        /// A login attempt is underway.
        /// </summary>
        LoggingIn,

        /// <summary>
        /// The server could not be reached, for some reason.
        /// </summary>
        LoginFailedServerUnreachable,

        /// <summary>
        /// The login failed due to invalid or expired credentials.
        /// </summary>
        LoginFailedInvalidCredentials,

        /// <summary>
        /// The login attempt timed out.
        /// </summary>
        LoginFailedTimedOut,

        /// <summary>
        /// The service is in an error state.
        /// </summary>
        /// <remarks>
        /// Something may require servicing or repair to fix this, and
        /// we do not have granular enough error messages to provide any
        /// more information than this.
        /// </remarks>
        LoginFailedServiceError,

        /// <summary>
        /// The login attempt was successful, and valid credentials exist.
        /// </summary>
        LoggedIn
    }
}
