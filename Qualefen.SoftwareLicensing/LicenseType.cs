namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// The kind of license operation.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// The numbers are explicit, so values stored or sent elsewhere stay stable if members are
        /// reordered.
        /// </summary>
        Loan = 0,
        Transfer = 1,
        CancelledLoan = 2,
        Update = 3,
    }
}
