/*
 * Holds a named, typed section of track and its ordered points.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    [DebuggerDisplay("{Type}: {Name}")]
    public class TrackSegment
    {
        List<TrackPoint> m_points = new List<TrackPoint>();

        internal TrackSegment()
        {
        }

        /// <summary>
        /// Points are appended to a list owned by the segment. The Points property hands out that
        /// same list, so callers can edit the segment's points directly.
        /// </summary>
        internal TrackSegment(string name, TrackSegmentType type, IEnumerable<TrackPoint> points)
        {
            Name = name;
            Type = type;
            m_points.AddRange(points);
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
    }
}
