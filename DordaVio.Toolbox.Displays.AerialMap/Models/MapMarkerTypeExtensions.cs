/*
 * Converts marker kinds one-to-one between the map model's MapMarkerType and the track layer's
 * TrackMarkerType, in both directions. Unlike the direction conversions there is no Invalid member
 * to pass through, so any value other than Sector, Start, Finish or StartFinish throws
 * UnexpectedEnumValueException.
 */
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public static class MapMarkerTypeExtensions
    {
        public static TrackMarkerType ToTrackMarkerType(this MapMarkerType mapMarkerType)
        {
            // Left unassigned until a case sets it; the throwing default is what lets the compiler
            // accept the return below.
            TrackMarkerType trackMarkerType;
            switch (mapMarkerType)
            {
                case MapMarkerType.Sector:
                    trackMarkerType = TrackMarkerType.Sector;
                    break;
                case MapMarkerType.Start:
                    trackMarkerType = TrackMarkerType.Start;
                    break;
                case MapMarkerType.Finish:
                    trackMarkerType = TrackMarkerType.Finish;
                    break;
                case MapMarkerType.StartFinish:
                    trackMarkerType = TrackMarkerType.StartFinish;
                    break;
                // Reached by any value outside the four cases above, which is reported with its
                // raw number and enum type.
                default:
                    throw new UnexpectedEnumValueException(nameof(mapMarkerType), (int)mapMarkerType, typeof(MapMarkerType));
            }
            return trackMarkerType;
        }

        /// <summary>
        /// Reverse of ToTrackMarkerType, so a round trip through both methods returns the starting
        /// value for each of the four kinds.
        /// </summary>
        public static MapMarkerType ToMapMarkerType(this TrackMarkerType trackMarkerType)
        {
            MapMarkerType mapMarkerType;
            switch (trackMarkerType)
            {
                case TrackMarkerType.Sector:
                    mapMarkerType = MapMarkerType.Sector;
                    break;
                case TrackMarkerType.Start:
                    mapMarkerType = MapMarkerType.Start;
                    break;
                case TrackMarkerType.Finish:
                    mapMarkerType = MapMarkerType.Finish;
                    break;
                case TrackMarkerType.StartFinish:
                    mapMarkerType = MapMarkerType.StartFinish;
                    break;
                // Same rule as the forward conversion: nothing outside the four kinds gets
                // through.
                default:
                    throw new UnexpectedEnumValueException(nameof(trackMarkerType), (int)trackMarkerType, typeof(TrackMarkerType));
            }
            return mapMarkerType;
        }
    }
}
