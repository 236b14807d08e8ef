namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Result of the authentication recovery dialog.
    /// </summary>
    public enum AuthenticationRecoveryDialogResult
    {
        /// <summary>
        /// No action taken.
        /// </summary>
        None,

        /// <summary>
        /// User chose to sign in now.
        /// </summary>
        SignInNow,

        /// <summary>
        /// User chose to be reminded later.
        /// </summary>
        RemindMeLater,

        /// <summary>
        /// An error occurred.
        /// </summary>
        Error
    }
}
