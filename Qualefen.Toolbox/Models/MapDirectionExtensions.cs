/*
 * Converts between MapDirection and TrackDirection in both directions. Clockwise, Anticlockwise
 * and Both map one-to-one. MapDirection.Invalid and TrackDirection.None map to each other. Any
 * other numeric value throws UnexpectedEnumValueException, which reports the parameter name, the
 * raw integer and the enum type.
 */
using Qualefen.Toolbox.Tracks;
using DordaVio;
using DordaVio.Diagnostics;

namespace Qualefen.Toolbox.Models
{
    public static class MapDirectionExtensions
    {
        public static TrackDirection ToTrackDirection(this MapDirection direction)
        {
            var result = TrackDirection.None;
            switch(direction)
            {
                case MapDirection.Clockwise:
                    result = TrackDirection.Clockwise;
                    break;
                case MapDirection.Anticlockwise:
                    result = TrackDirection.Anticlockwise;
                    break;
                case MapDirection.Both:
                    result = TrackDirection.Both;
                    break;
                // Invalid is accepted rather than thrown on and yields the initial None.
                case MapDirection.Invalid:
                    break;
                default:
                    throw new UnexpectedEnumValueException("direction", (int)direction, typeof(MapDirection));
            }
            return result;
        }

        public static MapDirection ToMapDirection(this TrackDirection direction)
        {
            var result = MapDirection.Invalid;
            switch(direction)
            {
                case TrackDirection.Clockwise:
                    result = MapDirection.Clockwise;
                    break;
                case TrackDirection.Anticlockwise:
                    result = MapDirection.Anticlockwise;
                    break;
                case TrackDirection.Both:
                    result = MapDirection.Both;
                    break;
                // None is accepted and yields the initial Invalid, the reverse of the
                // Invalid-to-None case above.
                case TrackDirection.None:
                    break;
                default:
                    throw new UnexpectedEnumValueException("direction", (int)direction, typeof(TrackDirection));
            }
            return result;
        }
    }
}
