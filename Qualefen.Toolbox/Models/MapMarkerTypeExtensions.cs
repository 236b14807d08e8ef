/*
 * Converts between MapMarkerType and TrackMarkerType in both directions for Sector, Start, Finish
 * and StartFinish. Unlike the direction conversions, no value falls back to a default result: any
 * value outside these four throws UnexpectedEnumValueException, which reports the parameter name,
 * the raw integer and the enum type.
 */
using Qualefen.Toolbox.Tracks;
using DordaVio;
using DordaVio.Diagnostics;

namespace Qualefen.Toolbox.Models
{
    public static class MapMarkerTypeExtensions
    {
        public static TrackMarkerType ToTrackMarkerType(this MapMarkerType mapMarkerType)
        {
            // The Sector initial value is never returned as a fallback, because every path either
            // assigns a value in a case or throws.
            var trackMarkerType = TrackMarkerType.Sector;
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
                default:
                    // An undefined value, such as one cast from an integer, ends up here rather
                    // than being treated as Sector.
                    throw new UnexpectedEnumValueException("mapMarkerType", (int)mapMarkerType, typeof(MapMarkerType));
            }
            return trackMarkerType;
        }

        public static MapMarkerType ToMapMarkerType(this TrackMarkerType trackMarkerType)
        {
            // Left unassigned on purpose; C# definite assignment is satisfied because every case
            // assigns the variable and the default throws.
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
                default:
                    throw new UnexpectedEnumValueException("trackMarkerType", (int)trackMarkerType, typeof(TrackMarkerType));
            }
            return mapMarkerType;
        }
    }
}
