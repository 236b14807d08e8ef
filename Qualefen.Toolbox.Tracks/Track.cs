using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// Describes a geographic location of a race track.
    /// </summary>
    /// <remarks>This version of the track class leverages use of latitude and longitude coordinates, and will supersede the legacy version.</remarks>
    public sealed class Track
    {
        #region Constants

        private const double s_startFinishLineProportion = 0.10;
        /// <summary>
        /// Path length over which the auto-close shift halves.
        /// </summary>
        private const double s_autoCloseDropOff = 200;
        /// <summary>
        /// Used twice: as the cut-off for the decaying shift, and as the share of the drawing's
        /// mean extent used for the heading tick.
        /// </summary>
        private const double s_autoCloseEndScale = 0.05;

        #endregion

        #region Declarations

        private List<TrackMarker> m_markers = new List<TrackMarker>();
        private List<TrackSegment> m_segments = new List<TrackSegment>();
        /// <summary>
        /// Start at the opposite extremes so the first comparison always replaces them.
        /// </summary>
        private double m_maxLatitude = double.MinValue;
        private double m_minLatitude = double.MaxValue;
        private double m_maxLongitude = double.MinValue;
        private double m_minLongitude = double.MaxValue;

        #endregion

        #region Constructors

        internal Track()
        {
        }

        public Track(string name, TrackType type, TrackDirection direction, double length, IEnumerable<TrackMarker> markers, IEnumerable<TrackSegment> segments)
        {
            m_name = name;
            this.Type = type;
            this.Direction = direction;
            this.Length = length;
            // Copying into new lists keeps later changes to the caller's collections out of the
            // track. The List constructor throws on a null sequence.
            m_markers = new List<TrackMarker>(markers);
            m_segments = new List<TrackSegment>(segments);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy of this track.  Changes made to the copy are not reflected back in the original.
        /// </summary>
        public Track Clone()
        {
            List<TrackMarker> markers = new List<TrackMarker>();

            foreach (TrackMarker m in this.Markers)
            {
                markers.Add(m.Clone());
            }

            List<TrackSegment> segments = new List<TrackSegment>();

            foreach (TrackSegment s in this.Segments)
            {
                segments.Add(s.Clone());
            }

            // The cached bounds and their flag are copied, so the clone does not rescan. The
            // outline is left to be rebuilt, and the Markers and Segments setters put the cloned
            // items into fresh lists.
            return new Track() { Name = this.Name, Type = this.Type, Direction = this.Direction, Length = this.Length, Markers = markers, Segments = segments,
                m_boundsDetermined = this.m_boundsDetermined, m_maxLatitude = this.m_maxLatitude, m_maxLongitude = this.m_maxLongitude,
                m_minLatitude = this.m_minLatitude, m_minLongitude = this.m_minLongitude
            };
        }

        #endregion

        #region Properties

        #region Name

        private string m_name;

        public string Name
        {
            get { return m_name; }
            internal set
            {
                // Raise NameChanged only on an actual change; string inequality here compares by
                // value.
                if (m_name != value)
                {
                    m_name = value;
                    OnNameChanged();
                }
            }
        }

        public event EventHandler NameChanged;

        private void OnNameChanged()
        {
            if (NameChanged != null)
            {
                NameChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Type

        public TrackType Type { get; set; }

        #endregion

        #region Direction

        public TrackDirection Direction { get; set; }

        #endregion

        #region Length

        public double Length { get; set; }

        #endregion

        #region Bounding Box

        public double MaxLatitude
        {
            get
            {
                UpdateBounds();
                return m_maxLatitude;
            }
            set
            {
                m_maxLatitude = value;
                // Any setter marks the bounds as known, so the getters stop scanning the points.
                // The other three bounds keep whatever values they already held.
                m_boundsDetermined = true;
            }
        }

        public double MinLongitude
        {
            get
            {
                UpdateBounds();
                return m_minLongitude;
            }
            set
            {
                m_minLongitude = value;
                m_boundsDetermined = true;
            }
        }

        public double MinLatitude
        {
            get
            {
                UpdateBounds();
                return m_minLatitude;
            }
            set
            {
                m_minLatitude = value;
                m_boundsDetermined = true;
            }
        }

        public double MaxLongitude
        {
            get
            {
                UpdateBounds();
                return m_maxLongitude;
            }
            set
            {
                m_maxLongitude = value;
                m_boundsDetermined = true;
            }
        }

        #endregion

        #region Markers

        public IEnumerable<TrackMarker> Markers
        {
            get { return m_markers; }
            set
            {
                m_markers = new List<TrackMarker>(value);
                m_pathGeometry = null;
            }
        }

        #endregion

        #region Segments

        public IEnumerable<TrackSegment> Segments
        {
            get { return m_segments; }
            set
            {
                m_segments = new List<TrackSegment>(value);
                m_pathGeometry = null;
                m_boundsDetermined = false;
            }
        }

        #endregion

        #region PathGeometry

        // Holds a PathGeometry; typed object so that the class also loads where WPF is absent (Mono).
        private object m_pathGeometry = null;
        private double m_trackWidth;
        private double m_trackHeight;
        private bool m_boundsDetermined;

        public PathGeometry PathGeometry
        {
            get
            {
                // Built once and cached. Setting Markers or Segments clears the cache so the next
                // read rebuilds from the current points.
                if (m_pathGeometry == null)
                {
                    List<PathFigure> figures = new List<PathFigure>();
                    
                    if (this.Segments.Any())
                    {
                        double minX = double.MaxValue;
                        double minY = double.MaxValue;
                        double maxX = double.MinValue;
                        double maxY = double.MinValue;

                        // Every point is placed relative to the first point of the first segment;
                        // First throws if that segment has no points.
                        TrackPoint origin = this.Segments.First().Points.First();


                        List<Point> points = new List<Point>();

                        foreach (TrackSegment segment in this.Segments)
                        {
                            foreach (TrackPoint p in segment.Points)
                            {
                                Point relativePoint = origin.GetRelativePoint(p);
                                // WPF's Y axis grows downward, so Y is negated to draw larger Y
                                // values higher up.
                                Point flippedPoint = new Point(relativePoint.X, -relativePoint.Y);

                                points.Add(flippedPoint);

                                minX = Math.Min(minX, flippedPoint.X);
                                minY = Math.Min(minY, flippedPoint.Y);
                                maxX = Math.Max(maxX, flippedPoint.X);
                                maxY = Math.Max(maxY, flippedPoint.Y);
                            }
                        }

                        // These first extents cover only the points and size the heading tick.
                        // They are replaced once the tick ends are included.
                        m_trackWidth = maxX - minX;
                        m_trackHeight = maxY - minY;

                        Point? projectedSnapPoint = null;
                        Point? projectedStartPoint = null;

                        if (origin.Heading != null)
                        {
                            // The heading tick is scaled to the drawing. A width of 400 and height
                            // of 200 give 300 × 0.05 = 15 units on each side of the origin.
                            double projectionLength = ((m_trackWidth + m_trackHeight) / 2) * Track.s_autoCloseEndScale;

                            // Heading is in degrees and is converted to radians. The tick runs
                            // from this end through the relative origin to its mirror image.
                            projectedSnapPoint = new Point(projectionLength * Math.Cos(origin.Heading.Value * UnitConverter.DegreesToRadians), projectionLength * Math.Sin(origin.Heading.Value * UnitConverter.DegreesToRadians));
                            projectedStartPoint = new Point(-projectedSnapPoint.Value.X, -projectedSnapPoint.Value.Y);

                            // Widen the extents so the tick ends stay at zero or above after the
                            // shift by the minimum.
                            minX = Math.Min(minX, projectedSnapPoint.Value.X);
                            minY = Math.Min(minY, projectedSnapPoint.Value.Y);
                            maxX = Math.Max(maxX, projectedSnapPoint.Value.X);
                            maxY = Math.Max(maxY, projectedSnapPoint.Value.Y);

                            minX = Math.Min(minX, projectedStartPoint.Value.X);
                            minY = Math.Min(minY, projectedStartPoint.Value.Y);
                            maxX = Math.Max(maxX, projectedStartPoint.Value.X);
                            maxY = Math.Max(maxY, projectedStartPoint.Value.Y);
                        }


                        // Shifting by the minimum puts every coordinate at zero or above; this is
                        // where the relative (0,0) lands.
                        Point startPoint = new Point(-minX, -minY);
                        PolyLineSegment lineSegments = new PolyLineSegment();

                        // Skip the first point, because we defined it as the start point already.
                        foreach (Point p in points.Skip(1))
                        {
                            lineSegments.Points.Add(new Point(p.X - minX, p.Y - minY));
                        }

                        // Only closed tracks get a figure that joins the last point back to the
                        // first.
                        PathFigure fig = new PathFigure(startPoint, new PathSegment[] { lineSegments }, this.Type == TrackType.Closed);

                        figures.Add(fig);

                        if (projectedSnapPoint != null)
                        {
                            LineSegment closingLine = new LineSegment(new Point(projectedStartPoint.Value.X - minX, projectedStartPoint.Value.Y - minY), true);
                            // The tick is a separate open figure, so it is never joined to the
                            // outline.
                            PathFigure closingFigure = new PathFigure(new Point(projectedSnapPoint.Value.X - minX, projectedSnapPoint.Value.Y - minY), new LineSegment[] { closingLine }, false);

                            figures.Add(closingFigure);
                        }


                        m_trackWidth = maxX - minX;
                        m_trackHeight = maxY - minY;
                    }

                    // With no segments there is no geometry, and Width and Height then report
                    // zero.
                    m_pathGeometry = figures.Any() ? new PathGeometry(figures) : null;
                }

                return (PathGeometry)m_pathGeometry;
            }
        }

        public double Width
        {
            get
            {
                // Reading PathGeometry first ensures the cached width and height have been
                // computed.
                if (this.PathGeometry == null)
                {
                    return 0;
                }
                else
                {
                    return m_trackWidth;
                }
            }
        }

        public double Height
        {
            get
            {
                if (this.PathGeometry == null)
                {
                    return 0;
                }
                else
                {
                    return m_trackHeight;
                }
            }
        }

        #endregion



        #endregion

        #region Methods

        public void AutoClose()
        {
            if (this.Type != TrackType.Closed)
            {
                throw new NotSupportedException("Only closed tracks can be auto-closed.");
            }

            // Determine a perpendicular line through the start finish line.
            TrackMarker startFinish = this.Markers.Single(m => m.Type == TrackMarkerType.StartFinish);
            Vector startFinishVector = startFinish.Start.GetGpsVector(startFinish.End);
            startFinishVector.Normalize();

            // Rotating the unit line vector by 90 degrees gives the line's unit normal, which
            // measures distance away from the line.
            Vector startFinishPerpVector = new Vector(-1 * startFinishVector.Y, startFinishVector.X);

            // Requires at least one segment, and points in the first and last segments; First and
            // Last throw otherwise.
            TrackPoint fromPoint = m_segments.First().Points.First();
            TrackPoint toPoint = m_segments.Last().Points.Last();

            Vector toToFromVector = toPoint.GetGpsVector(fromPoint);

            Vector offsetVector = toToFromVector / 2;
            // WPF's Vector.Multiply of two vectors is the dot product, so this is the part of half
            // the gap that runs along the start/finish line. The part across the line is handled
            // after both passes.
            Vector offingVector = Vector.Multiply(offsetVector, startFinishVector) * startFinishVector;

            // Apply an offset to all points up to the start/finish with half of the offset decaying over 200m.
            List<TrackPoint> points = this.Segments.SelectMany(s => s.Points).ToList();
            this.Close(points, startFinish, startFinishPerpVector, offingVector);


            // Do the same, but in the opposite direction from the finish.
            points.Reverse();
            // The second pass walks back from the finish with the offset negated. The two ends
            // move in opposite senses, each by up to half the gap.
            this.Close(points, startFinish, startFinishPerpVector, offingVector * -1);


            // Move the finish point to match the start point in parallel with the start/finish perpendicular.
            Vector fromToSfVector = toPoint.GetGpsVector(startFinish.Start);
            // Keep only the component along the line's normal and move the first point by it. The
            // last point is then given the same coordinates, so the lap ends exactly where it
            // starts.
            fromToSfVector = Vector.Multiply(fromToSfVector, startFinishPerpVector) * startFinishPerpVector;

            fromPoint.Shift(fromToSfVector);
            toPoint.Latitude = fromPoint.Latitude;
            toPoint.Longitude = fromPoint.Longitude;

            m_pathGeometry = null;
            m_boundsDetermined = false;
        }

        private void Close(List<TrackPoint> points, TrackMarker startFinish, Vector perpVector, Vector offsetVector)
        {
            Vector startFinishToFirstPointVector = points.First().GetGpsVector(startFinish.Start);
            // The running length starts at the first point's distance from the start/finish line,
            // measured along the line's normal. A point that already sits some way from the line
            // therefore gets less than the full shift.
            double totalLength = Math.Abs(Vector.Multiply(startFinishToFirstPointVector, perpVector));

            TrackPoint point = points.First();

            foreach (TrackPoint p in points)
            {
                totalLength += p.GetLocalVector(point).Length;
                // Keep an unshifted copy of this point. The next step then measures path length
                // between original positions rather than from the shifted one.
                point = p.Clone();

                // Halves the shift for every s_autoCloseDropOff of path length: 0.5 at 200 and
                // 0.25 at 400. The loop stops once the factor falls under s_autoCloseEndScale,
                // which happens past about 864 (200 × log2 20). Points beyond that keep their
                // positions.
                double scale = Math.Pow(0.5, totalLength / Track.s_autoCloseDropOff);

                if (scale < s_autoCloseEndScale)
                {
                    // Our back-off has reached near-zero, so exit the loop.
                    break;
                }

                p.Shift(offsetVector * scale);
            }
        }

        public void Reverse()
        {
            foreach (TrackMarker m in m_markers)
            {
                m.Reverse();
            }

            // The segment order is reversed and then each segment's points, so the whole path runs
            // end to start.
            m_segments.Reverse();

            foreach (TrackSegment s in m_segments)
            {
                s.Reverse(this);
            }

            // Any value other than Clockwise becomes Clockwise.
            if (this.Direction == TrackDirection.Clockwise)
            {
                this.Direction = TrackDirection.Anticlockwise;
            }
            else
            {
                this.Direction = TrackDirection.Clockwise;
            }
        }

        private void UpdateBounds()
        {
            // When no segment has any point, the flag stays false and the four fields stay at
            // their starting extremes, so every getter scans again.
            if (!m_boundsDetermined)
            {
                m_maxLatitude = double.MinValue;
                m_minLatitude = double.MaxValue;
                m_maxLongitude = double.MinValue;
                m_minLongitude = double.MaxValue;

                foreach (TrackSegment segment in this.Segments)
                {
                    foreach (TrackPoint point in segment.Points)
                    {
                        if (m_boundsDetermined)
                        {
                            if (point.Latitude > m_maxLatitude)
                            {
                                m_maxLatitude = point.Latitude;
                            }
                            else if (point.Latitude < m_minLatitude)
                            {
                                m_minLatitude = point.Latitude;
                            }

                            if (point.Longitude > m_maxLongitude)
                            {
                                m_maxLongitude = point.Longitude;
                            }
                            else if (point.Longitude < m_minLongitude)
                            {
                                m_minLongitude = point.Longitude;
                            }
                        }
                        else
                        {
                            // The first point seeds all four values, which is why the comparisons
                            // can use else-if: once seeded, a point above the maximum cannot also
                            // be below the minimum.
                            m_maxLatitude = point.Latitude;
                            m_minLatitude = point.Latitude;
                            m_maxLongitude = point.Longitude;
                            m_minLongitude = point.Longitude;

                            m_boundsDetermined = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a track at the point where it crosses the specified line.
        /// </summary>
        /// <param name="markerType">The type of marker to be used to split the track.</param>
        /// <param name="crossingPoint">Describes the point where the track is to be split.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="crossingPoint"/> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException">The specified crossing point does not exist in the track.</exception>
        /// <remarks>
        /// <para>
        /// When the <paramref name="markerType"/> is <see cref="TrackMarkerType.StartFinish"/>, all previous track data is made own by resetting its crossing distances to zero.  Any subsequent track
        /// segments after the point of crossing will retain their original crossing distances.
        /// </para>
        /// <para>
        /// When the <paramref name="markerType"/> is <see cref="TrackMarkerType.Start"/>, all previous track data is removed before the crossing point.  Any subsequent track
        /// segments after the point of crossing will retain their original crossing distances.
        /// </para>
        /// <para>
        /// When the <paramref name="markerType"/> is <see cref="TrackMarkerType.Finish"/>, all subsequent track data is removed after the crossing point.  Any previous track
        /// segments before the point of crossing will retain their original crossing distances.
        /// </para>
        /// </remarks>
        public void SplitTrackAtMarker(TrackMarkerType markerType, TrackIntersectionPoint crossingPoint)
        {
            if (crossingPoint == null)
            {
                throw new ArgumentNullException("crossingPoint");
            }

            // Determine exactly where the segment will be split by inserting an artificial "crossing point" so that it may be 
            // inserted it into the new segment after the split.
            if (!m_segments.Contains(crossingPoint.Segment))
            {
                throw new ArgumentException("Crossing point not contained within track", "crossingPoint");
            }

            if (crossingPoint.IndexOfPointBeforeIntersectionInSegment < 0)
            {
                throw new ArgumentOutOfRangeException("The location of the crossing point within the segment cannot be negative.", "crossingPoint");
            }
            else if (crossingPoint.Segment.Points.Count <= crossingPoint.IndexOfPointBeforeIntersectionInSegment)
            {
                throw new ArgumentOutOfRangeException("The location of the crossing point must be within the segment.", "crossingPoint");
            }

            TrackPoint splitPoint = null;

            // A crossing that falls exactly on the segment's first point needs no new point.
            // splitPoint stays null and nothing is added to the end of the earlier part.
            if ((crossingPoint.IndexOfPointBeforeIntersectionInSegment == 0) && (crossingPoint.Distance == crossingPoint.Segment.Points.First().Distance))
            {
                // Don't re-split if the intersection point is already at the beginning of the segment.
            }
            else
            {
                // Points before the index move to a new segment placed in front, and this segment
                // keeps the point at the index onward. Its first point, of which an earlier segment
                // holds a copy (always after a split), is then overwritten with the crossing data
                // so the later part starts exactly on the crossing.
                SplitSegmentAt(crossingPoint.Segment, crossingPoint.IndexOfPointBeforeIntersectionInSegment);

                TrackPoint first = crossingPoint.Segment.Points.First();
                if (crossingPoint.Segment != m_segments.First() && first.Distance != crossingPoint.Distance)
                {
                    first.Altitude = crossingPoint.Altitude;
                    first.Distance = crossingPoint.Distance;
                    first.Heading = crossingPoint.Heading;
                    first.Latitude = crossingPoint.Latitude;
                    first.Longitude = crossingPoint.Longitude;
                    first.Name = crossingPoint.Name;

                    // A copy of the crossing point goes to the end of the earlier part, so both
                    // sides of the split meet at the same position and distance.
                    splitPoint = first.Clone();
                }
            }

            // Determine which segments are located after the split point.
            List<TrackSegment> preTruncatedSegments = new List<TrackSegment>();
            List<TrackSegment> postTruncatedSegments = new List<TrackSegment>();
            bool inPreSection = true;
            
            // Segments are sorted by their position relative to the crossing segment. The segment
            // inserted by the split lies before it and so falls in the earlier part.
            foreach (TrackSegment s in this.Segments)
            {
                if (s == crossingPoint.Segment)
                {
                    inPreSection = false;
                }

                if (inPreSection)
                {
                    preTruncatedSegments.Add(s);
                }
                else
                {
                    postTruncatedSegments.Add(s);
                }
            }



            // Any other marker type leaves the track split but otherwise unchanged.
            switch (markerType)
            {
                case TrackMarkerType.StartFinish:
                    if (splitPoint != null)
                    {
                        preTruncatedSegments.Last().Points.Add(splitPoint);
                    }

                    // The earlier part is removed, then appended after the end with its distances
                    // carried on, so the lap starts at the crossing.
                    foreach (TrackSegment s in preTruncatedSegments)
                    {
                        m_segments.Remove(s);
                    }

                    RebaseSegmentDistances(markerType == TrackMarkerType.StartFinish ? preTruncatedSegments : null);

                    break;
                case TrackMarkerType.Start:
                    // The earlier part is discarded and distances restart at zero from the
                    // crossing.
                    foreach (TrackSegment s in preTruncatedSegments)
                    {
                        m_segments.Remove(s);
                    }

                    RebaseSegmentDistances(null);

                    break;
                case TrackMarkerType.Finish:

                    if (splitPoint != null)
                    {
                        preTruncatedSegments.Last().Points.Add(splitPoint);
                    }

                    // The crossing segment and everything after it are dropped. The earlier part
                    // now ends on the copied crossing point and keeps its distances.
                    foreach (TrackSegment s in postTruncatedSegments)
                    {
                        m_segments.Remove(s);
                    }

                    break;
            }

            m_pathGeometry = null;
            m_boundsDetermined = false;
        }

        /// <summary>
        /// Splits a track segment into two where a particular index is encountered.  The second of the two segments retains the
        /// data point that preceded the <paramref name="indexOfSplitPoint"/>, in addition to any subsequent data points.
        /// </summary>
        /// <param name="segmentToSplit">The segment to split into two new segments.</param>
        /// <param name="indexOfSplitPoint">Specifies the point index where the segment is to be split.</param>
        /// <remarks>
        /// <para>
        /// The segment to split must be contained within the track's segments collection.
        /// </para>
        /// <para>
        /// If less than two points exist within the segment after the split has taken place,
        /// then the segment will not be split.
        /// </para>
        /// <para>
        /// The new segment takes on all of the properties of the old segment (e.g. name and type).
        /// </para>
        /// </remarks>
        /// <exception cref="System.ArgumentNullException"><paramref name="segmentToSplit"/> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="indexOfSplitPoint"/> is greater than the number of points in the segment,
        /// or is less than zero.</exception>
        public void SplitSegmentAt(TrackSegment segmentToSplit, int indexOfSplitPoint)
        {
            if (segmentToSplit == null)
            {
                throw new ArgumentNullException("segmentToSplit");
            }
            if (!m_segments.Contains(segmentToSplit))
            {
                throw new ArgumentException("The segment to split must be contained within the track", "segmentToSplit");
            }
            if (indexOfSplitPoint < 0)
            {
                throw new ArgumentOutOfRangeException("The index where the segment is to be split cannot be negative.", "indexOfSplitPoint");
            }
            if (segmentToSplit.Points.Count <= indexOfSplitPoint)
            {
                throw new ArgumentOutOfRangeException("The index where the segment is to be split must be less than the number of points in the segment.", "indexOfSplitPoint");
            }

            // If the new segments end up with less than two points, don't split.
            if (segmentToSplit.Points.Count > 2)
            {
                TrackSegment newSegment = new TrackSegment() { Name = segmentToSplit.Name, Type = segmentToSplit.Type };


                // Copy all the points to the new segment, then remove them from the original segment.
                var pointsToCopy = segmentToSplit.Points.Take(indexOfSplitPoint).ToList();

                foreach (TrackPoint tp in pointsToCopy)
                {
                    newSegment.Points.Add(tp);    // Move the point from the old to the new segment.
                    segmentToSplit.Points.Remove(tp);
                }


                

                TrackPoint splitPoint = segmentToSplit.Points.First();
                // The copy means the two segments share an end position. MergeSegments relies on
                // this when it skips the first point of each following segment.
                newSegment.Points.Add(splitPoint.Clone()); // Do not remove from the original, because TrackSegment prevents segments to be created with less than 2 points.


                // Inserting at the original's index places the new segment directly before it,
                // keeping path order.
                m_segments.Insert(m_segments.IndexOf(segmentToSplit), newSegment);
            }
        }

        /// <summary>
        /// Merges two or more adjacent <see cref="TrackSegment"/>s together.
        /// </summary>
        /// <param name="segmentIndex">The index of the first segment to be merged.</param>
        /// <param name="count">The number of following segments to be merged into the first segment.</param>
        /// <remarks>
        /// <para>The properties of the first segment are preserved in the merged segment; 
        /// the properties of the following segments are ignored.</para>
        /// <para>Points from the following segments are appended to the end points of the first segment.</para>
        /// <para>The following segments are removed from the track after the merge.</para>
        /// </remarks>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="segmentIndex"/> is out of range.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="count"/> is out of range.</exception>
        public void MergeSegments(int segmentIndex, int count)
        {
            // segmentIndex + count must still be a valid index: with five segments and count 2,
            // segmentIndex may be 0 to 2.
            if (segmentIndex < 0 || segmentIndex >= this.Segments.Count() - count)
            {
                throw new ArgumentOutOfRangeException("firstSegmentIndex");
            }
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            TrackSegment firstSegment = m_segments[segmentIndex];

            for (int index = 1; index <= count; index++)
            {
                TrackSegment secondSegment = m_segments[segmentIndex + 1];

                // Append all of the points in the second segment, skipping the (redundant) first point.
                foreach (TrackPoint p in secondSegment.Points.Skip(1))
                {
                    firstSegment.Points.Add(p);
                }

                m_segments.Remove(secondSegment);
            }
        }

        private void RebaseSegmentDistances(List<TrackSegment> segmentsToAppend)
        {
            // Callers remove the earlier segments first, so this is the crossing point and its
            // distance becomes the new zero. This throws if no segment remains.
            double? oldFinish = this.Segments.First().Points.First().Distance; // This will be the value of the new finish line.

            if (oldFinish != null)
            {
                double newFinish = oldFinish.Value;

                // Rebase all of the segments
                foreach (TrackSegment s in m_segments)
                {
                    foreach (TrackPoint p in s.Points)
                    {
                        // Subtracting from a null Distance leaves it null.
                        p.Distance -= newFinish;
                    }
                }

                if (segmentsToAppend != null)
                {
                    // Example: a crossing at 1200 and a last point at 5000 become 0 and 3800. A
                    // removed part running from 0 to 1200 then becomes 3800 to 5000. This throws
                    // if the last point has no distance.
                    double oldLast = this.Segments.Last().Points.Last().Distance.Value;

                    // Rebase old segments, so that they are after the last part.
                    foreach (TrackSegment s in segmentsToAppend)
                    {
                        foreach (TrackPoint p in s.Points)
                        {
                            p.Distance += oldLast;
                        }
                    }
                }
            }

            // Now finally add the old segments in.
            if (segmentsToAppend != null)
            {
                // When the first point has no distance, nothing is rebased but the segments are
                // still appended.
                m_segments.AddRange(segmentsToAppend);
            }
        }

        #endregion
    }
}
