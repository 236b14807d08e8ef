namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// The systems of units values are shown in. The files name the schemes in several ways; each
    /// name is kept here as an alias of one of the four schemes the settings offer.
    /// </summary>
    public enum UnitScheme
    {
        /// <summary>
        /// Detected from the system's regional settings; the saved default.
        /// </summary>
        Auto = 0,
        Undetectable = Auto,
        Unknown = Auto,

        /// <summary>
        /// Metres and kilometres.
        /// </summary>
        Metric = 1,
        SI = Metric,
        EU = Metric,

        /// <summary>
        /// Miles and feet, as used in the USA.
        /// </summary>
        US = 2,
        Imperial = US,
        ImperialUS = US,
        ImperialInternational = US,
        ImperialOne = US,

        /// <summary>
        /// Miles for road distances, as used in the UK.
        /// </summary>
        UK = 3,
        ImperialUK = UK,
        ImperialStrict = UK,
        ImperialAlternative = UK,
        ImperialTwo = UK,
    }
}
