using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Qualefen.Toolbox.Tracks
{
    [DebuggerDisplay("{Type}: {Name}")]
    public class TrackSegment
    {
        /// <summary>
        /// Points returns this live list, so callers can change it directly.
        /// </summary>
        List<TrackPoint> m_points = new List<TrackPoint>();

        public TrackSegment()
        {
        }

        public string Name { get; set; }

        public TrackSegmentType Type { get; set; }

        public IList<TrackPoint> Points
        {
            get
            {
                return m_points;
            }
        }

        /// <summary>
        /// Copies the segment and each of its points.
        /// </summary>
        public TrackSegment Clone()
        {
            var segment = new TrackSegment() { Name = Name, Type = Type };
            segment.m_points.AddRange(m_points.Select(p => p.Clone()));
            return segment;
        }

        /// <summary>
        /// Turns the segment round for a track driven the other way: the points run end to start,
        /// each distance is measured from the other end of the track, and each heading points the
        /// opposite way.
        /// </summary>
        public void Reverse(Track track)
        {
            m_points.Reverse();
            foreach (TrackPoint point in m_points)
            {
                point.Distance = track.Length - point.Distance;
                if (point.Heading != null)
                {
                    point.Heading = (point.Heading.Value > 0.0) ? point.Heading.Value - 180.0 : point.Heading.Value + 180.0;
                }
            }
        }
    }
}
