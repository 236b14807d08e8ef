using System;
using System.Collections.Generic;
using System.Globalization;

namespace Qualefen.Infrastructure
{
    /// <summary>
    /// A country or region, known by its ISO 3166 three-letter code. The track library keeps each
    /// region's tracks in a folder named by that code.
    /// </summary>
    public sealed class GeographicalInfo
    {
        private static Dictionary<string, GeographicalInfo> s_regions;

        private GeographicalInfo(string alpha3Code, string friendlyName)
        {
            Alpha3Code = alpha3Code;
            FriendlyName = friendlyName;
        }

        public string Alpha3Code { get; private set; }

        public string FriendlyName { get; private set; }

        public override string ToString()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Returns the region with this three-letter code, in any case, or null for a code that names
        /// no region. The same code always gives the same instance.
        /// </summary>
        internal static GeographicalInfo FromAlpha3Code(string alpha3Code)
        {
            lock (typeof(GeographicalInfo))
            {
                if (s_regions == null)
                {
                    s_regions = new Dictionary<string, GeographicalInfo>(StringComparer.OrdinalIgnoreCase);
                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                    {
                        RegionInfo region;
                        try
                        {
                            region = new RegionInfo(culture.Name);
                        }
                        catch (ArgumentException)
                        {
                            continue;
                        }
                        if (region.ThreeLetterISORegionName.Length == 3 && !s_regions.ContainsKey(region.ThreeLetterISORegionName))
                        {
                            s_regions.Add(region.ThreeLetterISORegionName, new GeographicalInfo(region.ThreeLetterISORegionName.ToUpperInvariant(), region.EnglishName));
                        }
                    }
                }
                GeographicalInfo result;
                s_regions.TryGetValue(alpha3Code ?? string.Empty, out result);
                return result;
            }
        }
    }
}
