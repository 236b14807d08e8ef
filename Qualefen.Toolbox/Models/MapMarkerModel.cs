/*
 * A marker with a type and start and end locations that are set only in the constructor. Locations
 * is built on first read, holding Start then End, and the same collection instance is returned on
 * every later read.
 */
using DordaVio.DataAnalysis;
using Microsoft.Maps.MapControl.WPF;

namespace Qualefen.Toolbox.Models
{
    public class MapMarkerModel
    {
        private LocationCollection m_locations;

        public MapMarkerModel(MapMarkerType type, MapLocationModel start, MapLocationModel end)
        {
            Type  = type;
            Start = start;
            End   = end;
        }

        public MapMarkerType        Type      { get; private set; }
        public MapLocationModel     Start     { get; private set; }
        public MapLocationModel     End       { get; private set; }
        
        public LocationCollection Locations
        {
            get
            {
                // The cache is never rebuilt; this holds because Start and End cannot change after
                // construction.
                if(m_locations == null)
                {
                    m_locations = new LocationCollection();
                    m_locations.Add(Start);
                    m_locations.Add(End);
                }
                return m_locations;
            }
        }
    }
}
