/*
 * Holds a named track with its type, direction, length, markers and segments. The constructor and
 * setters copy the given markers and segments into private lists, so later changes to a caller's
 * sequence are not seen. The getters return those lists themselves.
 */
using System.Collections.Generic;

namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    public sealed class Track
    {
        string m_name;
        List<TrackMarker> m_markers = new List<TrackMarker>();
        List<TrackSegment> m_segments = new List<TrackSegment>();

        internal Track()
        {
        }

        public Track(string name, TrackType type, TrackDirection direction, double length, IEnumerable<TrackMarker> markers, IEnumerable<TrackSegment> segments)
        {
            m_name = name;
            Type = type;
            Direction = direction;
            Length = length;
            // Enumerating here runs any lazy query once. A null sequence makes the List
            // constructor throw.
            m_markers = new List<TrackMarker>(markers);
            m_segments = new List<TrackSegment>(segments);
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            internal set
            {
                // NameChanged is raised only when the name actually changes, and it is the only
                // notification this class raises.
                if (m_name != value)
                {
                    m_name = value;
                    OnNameChanged();
                }
            }
        }

        public event System.EventHandler NameChanged;

        void OnNameChanged()
        {
            if (NameChanged != null)
            {
                NameChanged(this, System.EventArgs.Empty);
            }
        }

        public TrackType Type { get; set; }

        public TrackDirection Direction { get; set; }

        public double Length { get; set; }

        public IEnumerable<TrackMarker> Markers
        {
            get
            {
                return m_markers;
            }
            set
            {
                m_markers = new List<TrackMarker>(value);
            }
        }

        public IEnumerable<TrackSegment> Segments
        {
            get
            {
                return m_segments;
            }
            set
            {
                m_segments = new List<TrackSegment>(value);
            }
        }
    }
}
