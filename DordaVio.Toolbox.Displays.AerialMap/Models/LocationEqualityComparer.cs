/*
 * Compares map Locations by exact latitude, longitude and altitude, treating two nulls as equal
 * and one null as unequal, with a hash that agrees with that equality. A shared instance is
 * created on first use of Instance.
 */
using System.Collections.Generic;
using Microsoft.Maps.MapControl.WPF;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class LocationEqualityComparer : IEqualityComparer<Microsoft.Maps.MapControl.WPF.Location>
    {
        public bool Equals(Microsoft.Maps.MapControl.WPF.Location x, Microsoft.Maps.MapControl.WPF.Location y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            return x.Latitude == y.Latitude && x.Longitude == y.Longitude && x.Altitude == y.Altitude;
        }

        public int GetHashCode(Microsoft.Maps.MapControl.WPF.Location obj)
        {
            // Equal locations have equal components, so the XOR of the component hashes matches
            // for them.
            return obj.Latitude.GetHashCode() ^ obj.Longitude.GetHashCode() ^ obj.Altitude.GetHashCode();
        }

        private static LocationEqualityComparer s_instance;
        public static LocationEqualityComparer Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new LocationEqualityComparer();
                }
                return s_instance;
            }
        }
    }
}
