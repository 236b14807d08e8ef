namespace Qualefen.Infrastructure
{
    /// <summary>
    /// A country or region, by its ISO 3166 alpha-3 code and the name shown to the user.
    /// </summary>
    public class GeographicalInfo
    {
        public GeographicalInfo(string alpha3Code, string friendlyName)
        {
            Alpha3Code = alpha3Code;
            FriendlyName = friendlyName;
        }

        public string Alpha3Code { get; }

        public string FriendlyName { get; }
    }
}
