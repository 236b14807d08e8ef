namespace Qualefen.Toolbox
{
    /// <summary>
    /// Identifies the supported unit schemes.
    /// </summary>
    /// <remarks>
    /// Unit schemes are useful when deciding to show a unit selector or not.
    /// If only one unit scheme is applicable, you can opt to hide the control.
    /// Otherwise, the unit selector control can toggle between unit schemes.
    /// Values are flag enums to make things clearer. Either use bitwise ORs to mix
    /// them, or the virtual All value.
    /// </remarks>
    [System.Flags]
    public enum SupportedUnitScheme
    {
        /// <summary>
        /// Units are in metres and kilometres, fairly ubiquitous around the world, and the default
        /// on most Qualefen products, with the exceptions of products for the USA and UK markets.
        /// </summary>
        Metric = 0x00000001,
        /// <summary>
        /// Units are in miles and feet, commonly used in the USA. A variant of the Imperial system.
        /// </summary>
        US = 0x00000002,
        /// <summary>
        /// Units are in miles and feet, used in the UK for road distances. A variant of the Imperial
        /// system.
        /// </summary>
        UK = 0x000000004,
        /// <summary>
        /// All unit schemes are allowed.
        /// </summary>
        /// <remarks>
        /// A shortcut synonym for using Metric | US | UK.
        /// </remarks>
        All = Metric | US | UK
    }
}
