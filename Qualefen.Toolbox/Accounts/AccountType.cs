namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// The type of account.
    /// </summary>
    /// <remarks>
    /// Some services have one account type, some have more.
    /// </remarks>
    public enum AccountType
    {
        /// <summary>
        /// Qualefen Live.
        /// </summary>
        QualefenLive,

        /// <summary>
        /// YouTube.
        /// </summary>
        YouTube
    }
}
