/*
 * Compares map locations by exact latitude, longitude and altitude, and exposes one shared
 * comparer instance for hash-based collections.
 */
using System.Collections.Generic;

using Microsoft.Maps.MapControl.WPF;

namespace Qualefen.Toolbox.Models
{
    public class LocationEqualityComparer : IEqualityComparer<Location>
    {
        public bool Equals(Location x, Location y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }

            // Uses exact floating-point equality with no tolerance, so locations that differ in
            // any component's last digit are distinct.
            return (x.Latitude == y.Latitude) && (x.Longitude == y.Longitude) && (x.Altitude == y.Altitude);
        }

        public int GetHashCode(Location obj)
        {
            return obj.Latitude.GetHashCode() ^ obj.Longitude.GetHashCode() ^ obj.Altitude.GetHashCode();
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static LocationEqualityComparer Instance
        {
            get
            {
                if(s_instance == null)
                {
                    s_instance = new LocationEqualityComparer();
                }

                return s_instance;
            }
        }
        static LocationEqualityComparer s_instance;
    }
}
