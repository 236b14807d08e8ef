namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// A line across the track, from <see cref="Start"/> to <see cref="End"/>, that times a lap or
    /// a sector.
    /// </summary>
    public class TrackMarker
    {
        public TrackMarker()
        {
        }

        public string Name { get; set; }

        public TrackMarkerType Type { get; set; }

        public TrackPoint Start { get; set; }

        public TrackPoint End { get; set; }

        public TrackMarker Clone()
        {
            return new TrackMarker()
            {
                Name = Name,
                Type = Type,
                Start = (Start != null) ? Start.Clone() : null,
                End = (End != null) ? End.Clone() : null
            };
        }

        /// <summary>
        /// Turns the marker round for a track driven the other way: its ends swap sides, and a start
        /// line becomes the finish line and a finish line the start line.
        /// </summary>
        public void Reverse()
        {
            TrackPoint start = Start;
            Start = End;
            End = start;

            if (Type == TrackMarkerType.Start)
            {
                Type = TrackMarkerType.Finish;
            }
            else if (Type == TrackMarkerType.Finish)
            {
                Type = TrackMarkerType.Start;
            }
        }
    }
}
