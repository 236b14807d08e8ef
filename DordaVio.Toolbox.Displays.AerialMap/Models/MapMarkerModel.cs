/*
 * Pairs a marker type with a single track location and exposes that location as a one-element
 * LocationCollection for map elements that take a collection.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class MapMarkerModel
    {
        public MapMarkerModel(MapMarkerType type, MapLocationModel location)
        {
            Type = type;
            Location = location;
        }

        public MapMarkerType Type { get; private set; }
        public MapLocationModel Location { get; private set; }

        private LocationCollection m_locations;
        /// <summary>
        /// Built on first access and then reused; since Location is set only in the constructor,
        /// the collection keeps holding that same location.
        /// </summary>
        public LocationCollection Locations
        {
            get
            {
                if(m_locations == null)
                {
                    m_locations = new LocationCollection
                        {
                            Location
                        };
                }
                return m_locations;
            }
        }
    }
}
