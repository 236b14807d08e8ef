namespace DordaVio.Toolbox
{
    /// <summary>
    /// Enumeration of all the current license levels for the software.
    /// </summary>
    public enum LicenseLevel
    {
        /// <summary>
        /// Values rise with each tier, so levels can be compared numerically.
        /// </summary>
        None = 0,
        Lite = 1,
        Plus = 2,
        Pro = 3,
        Ultra = 4,

        // Names the displays use for the same tiers; the host maps only 0 to 4.
        Paid = Lite,
        Standard = Lite,
        AdvancedAnalysis = Plus,
        Professional = Pro,
        Enterprise = Ultra,
        Development = Ultra
    }
}
