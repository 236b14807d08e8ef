namespace Qualefen.SoftwareLicensing.WelcomeDialog
{
    /// <summary>
    /// Describes the result of a SwitchAccountDialog.
    /// </summary>
    public enum SwitchAccountDialogResult
    {
        /// <summary>
        /// The dialog has not yet been closed or no result is available.
        /// </summary>
        None,

        /// <summary>
        /// The user confirmed they want to switch accounts.
        /// </summary>
        Switch,

        /// <summary>
        /// The user cancelled the switch operation.
        /// </summary>
        Cancel,

        /// <summary>
        /// An error occurred while showing the dialog.
        /// </summary>
        Error
    }
}
