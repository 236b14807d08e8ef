/*
 * Holds one named, typed marker tied to a single track point. Its constructors are internal, so
 * only this assembly creates markers.
 */
namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    public class TrackMarker
    {
        internal TrackMarker()
        {
        }

        internal TrackMarker(string name, TrackMarkerType type, TrackPoint point)
        {
            Name = name;
            Type = type;
            Point = point;
        }

        public string Name { get; set; }

        public TrackMarkerType Type { get; set; }

        public TrackPoint Point { get; set; }
    }
}
