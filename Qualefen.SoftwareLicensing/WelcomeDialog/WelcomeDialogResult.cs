namespace Qualefen.SoftwareLicensing.WelcomeDialog
{
    /// <summary>
    /// Represents the result of the welcome dialog interaction.
    /// </summary>
    public enum WelcomeDialogResult
    {
        /// <summary>
        /// No result (dialog was closed).
        /// </summary>
        None,

        /// <summary>
        /// User chose to sign in.
        /// </summary>
        SignIn,

        /// <summary>
        /// User chose to sign up for a new account.
        /// </summary>
        SignUp,

        /// <summary>
        /// User chose to be reminded later.
        /// </summary>
        RemindMeLater,

        /// <summary>
        /// Error condition.
        /// </summary>
        Error
    }
}
