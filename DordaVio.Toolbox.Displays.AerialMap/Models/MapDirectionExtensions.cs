/*
 * Translates direction values one-to-one between the map model's MapDirection enum and the track
 * layer's TrackDirection enum, in both directions. Invalid maps to Invalid, and any numeric value
 * outside the named members throws UnexpectedEnumValueException instead of being passed through.
 */
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public static class MapDirectionExtensions
    {
        public static TrackDirection ToTrackDirection(this MapDirection direction)
        {
            // Starts as Invalid so the Invalid case can simply break and return it unchanged.
            var trackDirection = TrackDirection.Invalid;
            switch (direction)
            {
                case MapDirection.Clockwise:
                    trackDirection = TrackDirection.Clockwise;
                    break;
                case MapDirection.Anticlockwise:
                    trackDirection = TrackDirection.Anticlockwise;
                    break;
                case MapDirection.Both:
                    trackDirection = TrackDirection.Both;
                    break;
                case MapDirection.Invalid:
                    break;
                // Catches undefined values made by casting an arbitrary integer to the enum; the
                // raw number is reported along with the enum type.
                default:
                    throw new UnexpectedEnumValueException(nameof(direction), (int)direction, typeof(MapDirection));
            }
            return trackDirection;
        }

        public static MapDirection ToMapDirection(this TrackDirection direction)
        {
            // Same pattern as ToTrackDirection, so a round trip through both methods returns the
            // starting value for every named member.
            var mapDirection = MapDirection.Invalid;
            switch (direction)
            {
                case TrackDirection.Clockwise:
                    mapDirection = MapDirection.Clockwise;
                    break;
                case TrackDirection.Anticlockwise:
                    mapDirection = MapDirection.Anticlockwise;
                    break;
                case TrackDirection.Both:
                    mapDirection = MapDirection.Both;
                    break;
                case TrackDirection.Invalid:
                    break;
                default:
                    throw new UnexpectedEnumValueException(nameof(direction), (int)direction, typeof(TrackDirection));
            }
            return mapDirection;
        }
    }
}
