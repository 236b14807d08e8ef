/*
 * Adapts a native circuit map object to the PiDA.CircuitMap model. Property getters and setters
 * forward to the native interface, each call inside a PreventReentrancy scope, and fall back to
 * empty or zero defaults once the native reference has been released. Points and segments are read
 * once and cached. The native notification callbacks clear those caches and raise the matching
 * change events, so an active subscription (counted in Subscribe/Unsubscribe) is what keeps the
 * caches current. Splits are mirrored in an observable list that is kept in step in both
 * directions, with a flag stopping each direction from echoing the other. Writing Segments also
 * computes a label rectangle for each segment from the point geometry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using PiNative = DordaVio.Toolbox.Integration.Native;
using PiDA = DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Implements all three notification interface versions. The first two forward each call to the
    /// version-3 handler, so one set of handlers serves whichever interface the native side calls.
    /// </summary>
    internal sealed class TbxCircuitMap : PiDA.CircuitMap,
        PiNative.ITbxCircuitMapDataNotifications3,
        PiNative.ITbxCircuitMapDataNotifications2,
        PiNative.ITbxCircuitMapDataNotifications
    {
        /// <summary>
        /// Read-only view of one native map point: Distance, X, Y and Z return the d, x, y and z
        /// fields of the native point passed in at construction.
        /// </summary>
        private class NativePoint : PiDA.MapPoint
        {
            private PiNative.TbxMapPoint m_tbxMapPoint;
            internal NativePoint(PiNative.TbxMapPoint tbxMapPoint)
            {
                m_tbxMapPoint = tbxMapPoint;
            }
            public override double Distance
            {
                get { return m_tbxMapPoint.d; }
            }
            public override double X
            {
                get { return m_tbxMapPoint.x; }
            }
            public override double Y
            {
                get { return m_tbxMapPoint.y; }
            }
            public override double Z
            {
                get { return m_tbxMapPoint.z; }
            }
        }
        /// <summary>
        /// Same wrapping for a point of a GPS map, adding altitude, heading, latitude and longitude
        /// from the native GPS point.
        /// </summary>
        private class NativeGpsPoint : PiDA.GpsMapPoint
        {
            private PiNative.TbxGpsMapPoint m_tbxMapPoint;

            internal NativeGpsPoint(PiNative.TbxGpsMapPoint tbxMapPoint)
            {
                m_tbxMapPoint = tbxMapPoint;
            }
            
            public override double Distance
            {
                get { return m_tbxMapPoint.d; }
            }
            public override double X
            {
                get { return m_tbxMapPoint.x; }
            }
            public override double Y
            {
                get { return m_tbxMapPoint.y; }
            }
            public override double Z
            {
                get { return m_tbxMapPoint.z; }
            }

            public override double Altitude
            {
                get { return m_tbxMapPoint.altitude; }
            }

            public override double Heading
            {
                get { return m_tbxMapPoint.heading; }
            }

            public override double Latitude
            {
                get { return m_tbxMapPoint.latitude; }
            }

            public override double Longitude
            {
                get { return m_tbxMapPoint.longitude; }
            }
        }

        /// <summary>
        /// Cache filled by GetMapSegments; null means it is rebuilt on the next read of Segments,
        /// which happens after a SegmentsChanged notification or a write to Segments.
        /// </summary>
        private PiDA.MapSegments m_aSegments;
        /// <summary>
        /// Cache for Points, built on first read and cleared by the PointsChanged notification.
        /// </summary>
        private ReadOnlyCollection<PiDA.MapPoint> m_aPoints;
        private PiNative.ITbxCircuitMapData4 m_nativeMap = null;
        /// <summary>
        /// Number of outstanding Subscribe calls; the native connection exists only while this is
        /// above zero, and m_nCookie identifies that connection for UnsubscribeFromObject.
        /// </summary>
        private int m_nConnections = 0;
        private int m_nCookie;
        /// <summary>
        /// Created lazily by either Splits or SplitsChanged; SynchronizeSplits relies on it already
        /// existing.
        /// </summary>
        private ObservableCollection<float> m_splits;
        private const int s_nInvalidLabelSide = 0;
        /// <summary>
        /// Distance, in scaled coordinate units, by which a segment label is offset from the track;
        /// it also sets the label rectangle's extent in PositionSegmentLabel.
        /// </summary>
        private const int s_nDistance = 100;

        /// <summary>
        /// Constructor
        /// </summary>
        internal TbxCircuitMap(PiNative.ITbxCircuitMapData4 nativeMap)
        {
            m_nativeMap = nativeMap;
        }

        /// <summary>
        /// Cleans up the map
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases this wrapper's reference to the native map on both the Dispose and
            // finalizer paths, then nulls it so every later property call falls back to its
            // default; base cleanup runs even if the release throws.
            try
            {
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        if (Marshal.IsComObject(m_nativeMap))
                            Marshal.ReleaseComObject(m_nativeMap);
                    }
                    m_nativeMap = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        ~TbxCircuitMap()
        {
            Dispose(false);
        }

        /// <summary>
        /// The name of the map.
        /// </summary>
        public override string Name
        {
            get
            {
                // An empty string is returned once the native map has been released.
                string sName = "";
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.get_Name(out sName);
                    }
                }
                return sName;
            }
            set
            {
                // Writes are dropped without error when the native map has been released; the
                // other setters below follow the same rule.
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.put_Name(value);
                    }
                } // if (m_nativeMap != null)
            }
        }

        /// <summary>
        /// The typical duration of the circuit.
        /// </summary>
        public override long TypicalDuration
        {
            get
            {
                long lTypicalDuration = 0L;
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.get_TypicalDuration(out lTypicalDuration);
                    }
                }
                return lTypicalDuration;
            }
            set
            {
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                        m_nativeMap.put_TypicalDuration(value);
                } // if (m_nativeMap != null)
            }
        }

        /// <summary>
        /// The length of the circuit in miles
        /// </summary>
        public override float Length
        {
            get
            {
                float fLength= 0f;
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.get_Length(out fLength);
                    }
                }
                return fLength;
            }
            set
            {
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.put_Length(value);
                    }
                } // if (m_nativeMap != null)
            }
        }

        /// <summary>
        /// The initial heading, in degrees, of the map, the direction the vehicle is facing at 0 distance.
        /// </summary>
        public override float InitialAngle
        {
            get
            {
                float fInitialAngle = 0f;
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.get_InitialAngle(out fInitialAngle);
                    }
                }
                return fInitialAngle;
            }
        }

        /// <summary>
        /// The sequence of distance/coordinate pairs defining the map.
        /// </summary>
        public override ReadOnlyCollection<PiDA.MapPoint> Points
        {
            get
            {
                // Built only once per cache lifetime; if the native map is gone and nothing was
                // cached, null is returned.
                if (m_aPoints == null && m_nativeMap != null)
                {
                    PiDA.MapPoint[] aPoints;
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        // A map that also exposes the GPS interface supplies richer points, so its
                        // GPS point array is used instead of get_Points. Either way each native
                        // entry is wrapped one-for-one, in the same order.
                        if (m_nativeMap is PiNative.ITbxGpsMapData)
                        {
                            PiNative.ITbxGpsMapData gpsMap = m_nativeMap as PiNative.ITbxGpsMapData;
                            PiNative.TbxGpsMapPoint[] gpsPoints;
                            gpsMap.get_GpsPoints(out gpsPoints);
                            aPoints = new PiDA.MapPoint[gpsPoints.Length];
                            for (int i = 0; i < gpsPoints.Length; i++)
                            {
                                aPoints[i] = new NativeGpsPoint(gpsPoints[i]);
                            }
                        }
                        else
                        {
                            PiNative.TbxMapPoint[] tbxMapPoints;
                            m_nativeMap.get_Points(out tbxMapPoints);
                            aPoints = new PiDA.MapPoint[tbxMapPoints.Length];
                            for (int i = 0; i < tbxMapPoints.Length; i++)
                            {
                                aPoints[i] = new NativePoint(tbxMapPoints[i]);
                            }
                        }
                    }
                    m_aPoints = new ReadOnlyCollection<PiDA.MapPoint>(aPoints);
                }
                return m_aPoints;
            }
        }

        /// <summary>
        /// The sequence of start point/end point/label triplets defining the map
        /// </summary>
        public override PiDA.MapSegments Segments
        {
            get
            {
                // If GetMapSegments cannot read both the segments and the points (a non-zero
                // return from either native call), the cache stays null and null is returned.
                if (m_aSegments == null)
                {
                    GetMapSegments();
                }
                return m_aSegments;
            }
            set
            {
                // Convert the .AsMapSegments into a set of Native MapSegment structs 
                // and stuff the result into the Native map
                int nc = value.Count;
                // Besides copying type, point indices, label and name, each entry gets a computed
                // label rectangle before the array is handed to the native map.
                PiNative.MapSegment[] aSegments = new PiNative.MapSegment[nc];
                PiNative.TBX_RECT defaultLabelPosition;
                defaultLabelPosition.left = 0;
                defaultLabelPosition.right = 10;
                defaultLabelPosition.top = 0;
                defaultLabelPosition.bottom = 10;
                for (int i = 0; i < nc; i++)
                {
                    aSegments[i].eType = value[i].Type;
                    aSegments[i].nFirstPoint = value[i].StartPoint;
                    aSegments[i].nLastPoint = value[i].EndPoint;
                    aSegments[i].strLabel = value[i].Label;
                    aSegments[i].strName = value[i].Name;
                    // The label rectangle is derived from this.Points, so the segment's point
                    // indices are expected to fall within the current point list.
                    PositionSegmentLabel(ref aSegments[i]);
                }
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.put_Segments(ref aSegments);
                    }
                }
                // force cache to be re-read
                m_aSegments = null;
            }
        }

        /// <summary>
        /// Sets or Gets the color designated for particular map segment
        /// </summary>
        public override System.Drawing.Color GetSegmentTypeColor(PiDA.MapSegmentType type)
        {
            UInt32 u32Color = 0;
            if (m_nativeMap != null)
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    m_nativeMap.GetSegmentTypeColour(type, out u32Color);
                }
            }
            // The native colour is a 32-bit ARGB value reinterpreted as int. With no native map
            // the result is FromArgb(0), which is fully transparent black.
            return System.Drawing.Color.FromArgb((int)u32Color);
        }
        public override void SetSegmentTypeColor(PiDA.MapSegmentType type, System.Drawing.Color color)
        {
            if (m_nativeMap != null)
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    // Stored as the unsigned form of the same ARGB bits, the reverse of
                    // GetSegmentTypeColor.
                    m_nativeMap.PutSegmentTypeColour(type, (UInt32)color.ToArgb());
                }
            }
        }

        /// <summary>
        /// The circuit type.
        /// </summary>
        public override string Type
        {
            get
            { 
                string sType = "";
                if (m_nativeMap != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.get_Type(out sType);
                    }
                }
                return sType;
            }
        }

        /// <summary>
        /// get/put the distance splits (in miles) for the map - splits are used to indicate the 'cross-over' 
        /// points where the recording vehicle switches from one circuit to another.
        /// </summary>
        public override IList<float> Splits
        {
            get 
            {
                // On first access this creates the observable list, hooks the handler that writes
                // user edits back to the native map, and then loads the current native splits. The
                // handler stays quiet during that load because SynchronizeSplits sets
                // m_updatingSplits.
                if (m_splits == null)
                {
                    m_splits = new ObservableCollection<float>();
                    m_splits.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_splits_CollectionChanged);
                    SynchronizeSplits();
                }
                return m_splits; 
            }
        }

        #region ITbxCircuitMapDataNotifications2 Members

        /// <summary>
        /// Version-1 and version-2 callbacks do nothing themselves; they forward to the version-3
        /// implementations below.
        /// </summary>
        uint PiNative.ITbxCircuitMapDataNotifications.ColorsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).ColorsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications.InitialAngleChanged(float fInitialAngle)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).InitialAngleChanged(fInitialAngle);
        }

        uint PiNative.ITbxCircuitMapDataNotifications.LengthChanged(float fLength)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).LengthChanged(fLength);
        }

        uint PiNative.ITbxCircuitMapDataNotifications.NameChanged(string strName)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).NameChanged(strName);
        }

        uint PiNative.ITbxCircuitMapDataNotifications.PointsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).PointsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications.SegmentsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).SegmentsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications.SplitsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).SplitsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.ColorsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).ColorsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.InitialAngleChanged(float fInitialAngle)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).InitialAngleChanged(fInitialAngle);
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.LengthChanged(float fLength)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).LengthChanged(fLength);
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.NameChanged(string strName)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).NameChanged(strName);
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.PointsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).PointsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.SegmentsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).SegmentsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.SplitsChanged()
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).SplitsChanged();
        }

        uint PiNative.ITbxCircuitMapDataNotifications2.TypicalDurationChanged(long duration)
        {
            return ((PiNative.ITbxCircuitMapDataNotifications3)this).TypicalDurationChanged(duration);
        }
        #endregion

        #region ITbxCircuitMapDataNotifications3 Members

        /// <summary>
        /// Each version-3 handler raises the matching event and returns 0 to the native caller.
        /// </summary>
        uint PiNative.ITbxCircuitMapDataNotifications3.ColorsChanged()
        {
            OnColorsChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.InitialAngleChanged(float fInitialAngle)
        {
            OnInitialAngleChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.LengthChanged(float fLength)
        {
            OnLengthChanged(EventArgs.Empty);
            return 0;
       }

        uint PiNative.ITbxCircuitMapDataNotifications3.NameChanged(string strName)
        {
            OnNameChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.PointsChanged()
        {
            // The cache is dropped before the event is raised, so handlers that read Points see
            // the new data.
            m_aPoints = null;
            OnPointsChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.SegmentsChanged()
        {
            // Same ordering for segments: the next read of Segments rebuilds from the native map.
            m_aSegments = null;
            OnSegmentsChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.SplitsChanged()
        {
            // Splits can change before any client has read Splits, so the list is created here as
            // well before it is synchronised.
            if (m_splits == null)
            {
                m_splits = new ObservableCollection<float>();
                m_splits.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_splits_CollectionChanged);
            }
            SynchronizeSplits();
            OnSplitsChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.TypicalDurationChanged(long duration)
        {
            OnTypicalDurationChanged(EventArgs.Empty);
            return 0;
        }

        uint PiNative.ITbxCircuitMapDataNotifications3.Terminating(PiNative.ITbxCircuitMapData caller)
        {
            try
            {
                // Terminating is raised only for the map this wrapper owns, but the caller
                // reference handed in is released in every case.
                if (caller == m_nativeMap)
                {
                    OnTerminating(EventArgs.Empty);
                }
            }
            finally
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                        Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }
        #endregion

        protected override void Subscribe()
        {
            // Only the first subscriber opens the native connection, passing this object as the
            // version-3 sink; later calls only increase the count.
            if (0 == m_nConnections)
            {
                NotificationHelper.SubscribeToObject(m_nativeMap, this, typeof(PiNative.ITbxCircuitMapDataNotifications3), ref m_nCookie);
            }
            m_nConnections++;
        }

        protected override void Unsubscribe()
        {
            // The connection closes when the count returns to zero, so each Unsubscribe must pair
            // with an earlier Subscribe.
            m_nConnections--;
            if (0 == m_nConnections)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeMap, ref m_nCookie);
            }
        }
        /// <summary>
        /// Builds the segment cache from the raw native arrays rather than from Points. Each
        /// segment's start and end distances are the d values of the points at its first and last
        /// indices; for example, nFirstPoint 4 and nLastPoint 9 take points[4].d and points[9].d.
        /// </summary>
        private void GetMapSegments()
        {
            if (m_nativeMap != null)
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    PiNative.MapSegment[] aSegments;
                    // A non-zero return from either native call leaves m_aSegments as it was.
                    if (m_nativeMap.get_Segments(out aSegments) == 0)
                    {
                        int nc = aSegments.Length;
                        PiNative.TbxMapPoint[] points;
                        if (m_nativeMap.get_Points(out points) == 0)
                        {
                            m_aSegments = new PiDA.MapSegments();
                            for (int i = 0; i < nc; i++)
                            {
                                PiNative.MapSegment segment = aSegments[i];
                                PiDA.MapSegment mapSegment = new PiDA.MapSegment(segment.strName, segment.strLabel,
                                    points[segment.nFirstPoint].d, points[segment.nLastPoint].d,
                                    segment.eType, segment.nFirstPoint, segment.nLastPoint);
                                m_aSegments.Add(mapSegment);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places a label rectangle beside the segment's middle point, offset perpendicular to the
        /// track direction there, on a side chosen from the map's winding and the segment type.
        /// </summary>
        private void PositionSegmentLabel(ref PiNative.MapSegment segment)
        {
            const int NearlyZero = 0;
            // mapSide is -1 when CalcMapFace is zero or positive and 1 when it is negative; an
            // Inner segment takes the opposite side.
            int mapSide = CalcMapFace() >= NearlyZero ? -1 : 1;
            // The middle point index uses integer division; for example, first 10 and last 21 give
            // 15.
            int pointIndex = (segment.nFirstPoint + segment.nLastPoint) / 2;
            int labelSide = Math.Sign(mapSide);
            if (segment.eType == PiDA.MapSegmentType.Inner)
            {
                labelSide = -labelSide;
            }
            ReadOnlyCollection<PiDA.MapPoint> aPoints = this.Points;
            int nPoints = aPoints.Count;
            PiNative.TBX_RECT rcLabel;
            double dScaleToCoordSystem = CalculateCoordinateScale();
            // previous point index
            int ixPrev = pointIndex - 1;
            // Neighbours wrap around the ends, treating the point list as a closed loop: for point
            // 0 the previous neighbour is the last point.
            if (ixPrev < 0) ixPrev = nPoints - 1;
            // next point index
            int ixNext = pointIndex + 1;
            if (ixNext > nPoints - 1) ixNext = 0;
            bool bNextPoint = true;
            // limit number of adjustments
            int nMaxIterations = nPoints / 2 - 1;

            // if the previous point and the next point are in the same position we need to move
            // further back or forward to get two different points for our slope calculation
            while (aPoints[ixPrev].X == aPoints[ixNext].X
               && aPoints[ixPrev].Y == aPoints[ixNext].Y)
            {
                // The widening limit is nPoints / 2 - 1. With 10 points that allows 4 steps; with
                // 3 or fewer points the limit is 0 or less, so the first coincident pair gives up
                // at once. Giving up leaves the segment with an all-zero rectangle.
                if (nMaxIterations-- <= 0)
                {
                    // no good answers - label will be useless
                    rcLabel.left = rcLabel.right = rcLabel.top = rcLabel.bottom = 0;
                    segment.rcLabel = rcLabel;
                    return;
                }
                // Widening alternates: the previous index steps back first, then the next index
                // steps forward, each wrapping around the list.
                if (bNextPoint)
                {
                    if (--ixPrev < 0) ixPrev = nPoints - 1;
                }
                else
                {
                    if (++ixNext > nPoints - 1) ixNext = 0;
                }
                bNextPoint = !bNextPoint;
            }
            // Direction across the middle point, from the previous neighbour to the next, in
            // scaled integer coordinates.
            int dx = this.MapPointX(aPoints[ixNext], dScaleToCoordSystem)
               - this.MapPointX(aPoints[ixPrev], dScaleToCoordSystem);
            int dy = this.MapPointY(aPoints[ixNext], dScaleToCoordSystem)
               - this.MapPointY(aPoints[ixPrev], dScaleToCoordSystem);

            // Calculate the normalised perpendicular to the vector 
            double fNormalY = dy / Math.Sqrt(dx * dx + dy * dy);
            // fNormalX and fNormalY are the components of the unit direction. The offset (nSideX,
            // -nSideY) built from them below is that direction turned a quarter turn.
            double fNormalX = dx / Math.Sqrt(dx * dx + dy * dy);

            int nSideMultiplier = 0;
            // we don't know which side, so calculate first then multiply
            if (labelSide != s_nInvalidLabelSide)
            {
                // The side multiplier is plus or minus s_nDistance, that is ±100 scaled units.
                nSideMultiplier = Math.Sign(labelSide) < 0 ? -s_nDistance : s_nDistance;
            }
            else
            {
                nSideMultiplier = Math.Sign(mapSide) < 0 ? -s_nDistance : s_nDistance;
            }
            // Worked case: a track heading along +X gives fNormalX 1 and fNormalY 0. With
            // multiplier 100, nSideX is 0 and nSideY is 100, so around middle point (x, y) the
            // rectangle runs from (x, y-100) to (x, y-200).
            int nSideX = (int)(fNormalY * nSideMultiplier);
            int nSideY = (int)(fNormalX * nSideMultiplier);

            rcLabel.left = this.MapPointX(aPoints[pointIndex], dScaleToCoordSystem) + nSideX;
            rcLabel.top = this.MapPointY(aPoints[pointIndex], dScaleToCoordSystem) - nSideY;

            // The far corner repeats the same offset, so the rectangle's extent equals the offset
            // vector.
            rcLabel.right = rcLabel.left + nSideX;
            rcLabel.bottom = rcLabel.top - nSideY;

            segment.rcLabel = rcLabel;
        }

        /// <summary>
        /// Returns half the signed area sum over the closed polygon of all points. Each term is
        /// -xi*yj + xj*yi, the negation of the usual shoelace term; for example, (0,0),(1,0),(0,1)
        /// sum to -1, giving -0.5. Fewer than three points return 0, which PositionSegmentLabel
        /// treats as the non-negative case.
        /// </summary>
        private double CalcMapFace()
        {
            double fMapFace = 0f;
            ReadOnlyCollection<PiDA.MapPoint> aPoints = this.Points;
            int nc = aPoints.Count;
            if (nc >= 3) // take the area of the polygon defined by the map, using the Trapezoidal formula
            {
                for (int i = 0; i < nc; i++)
                {
                    int j = i + 1;
                    if (j == nc)
                        j = 0;

                    fMapFace += -aPoints[i].X * aPoints[j].Y + aPoints[j].X * aPoints[i].Y;
                }
                // area is half the summation of the vertice products
                fMapFace = fMapFace / 2;
            }
            return fMapFace;
        }
        /// <summary>
        /// Scales the coordinate and truncates it toward zero to an int; X and Y share the same
        /// scale.
        /// </summary>
        private int MapPointX(PiDA.MapPoint point, double dScale) // scale for long/lat data then 
        {
            return (int)(point.X * dScale);
        }
        private int MapPointY(PiDA.MapPoint point, double dScale) // scale for long/lat data then 
        {
            return (int)(point.Y * dScale);
        }
        private double CalculateCoordinateScale()
        {
            /*
             * Scale factor is used to magnify the relatively small movements of the
             * vehicle using longitude and latitude values (degrees).
             * The largest coordinate value in the map is scaled to 65535 (the max value of
             * an unsigned short), and the same scale is applied to all our coordinates.
             */
            double dMaxCoordValue = 0.0;
            // For example, if the largest |X| or |Y| of any point is 0.5, the scale is 131070, and
            // that point lands on 65535.
            foreach (PiDA.MapPoint mapPoint in this.Points)
            {
                // track biggest offset of any point from reference point
                if (Math.Abs(mapPoint.X) > dMaxCoordValue)
                {
                    dMaxCoordValue = Math.Abs(mapPoint.X);
                }
                if (Math.Abs(mapPoint.Y) > dMaxCoordValue)
                {
                    dMaxCoordValue = Math.Abs(mapPoint.Y);
                }
            }

            // set up the scale factor used to pack the data
            if (0.0 != dMaxCoordValue)
            {
                return 65535.0 / dMaxCoordValue;
            }
            else
            {
                // we didn't find a max point
                return 1.0;
            }
        }

        /// <summary>
        /// Set while either side is copying splits. It stops the CollectionChanged handler from
        /// writing a native-originated update back, and stops a SplitsChanged arriving during
        /// put_Splits from re-reading.
        /// </summary>
        private bool m_updatingSplits;
        /// <summary>
        /// Updates m_splits in place to match the native array: equal elements are left alone,
        /// differing ones are replaced, extras are appended, and any surplus is removed from the
        /// end. For example, native [1.2, 3.4] against local [1.2, 5.0, 7.0] replaces index 1 and
        /// removes index 2. Observers see individual changes rather than a new list.
        /// </summary>
        private void SynchronizeSplits()
        {
            if (!m_updatingSplits && m_nativeMap != null)
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    float[] arrayOfSplits;
                    // If the native read fails, the local list is left as it was.
                    if (PiNative.HResults.Succeeded(m_nativeMap.get_Splits(out arrayOfSplits)))
                    {
                        m_updatingSplits = true;
                        int i = 0;
                        for (; i < arrayOfSplits.Length; i++)
                        {
                            if (i < m_splits.Count)
                            {
                                if (m_splits[i] != arrayOfSplits[i])
                                {
                                    m_splits[i] = arrayOfSplits[i];
                                }
                            }
                            else
                            {
                                m_splits.Add(arrayOfSplits[i]);
                            }
                        }
                        while (i < m_splits.Count)
                        {
                            m_splits.RemoveAt(i);
                        }
                        m_updatingSplits = false;
                    }
                }
            }
        }
        /// <summary>
        /// A user edit to the list sends the whole list to the native map as a new array; edits
        /// made by SynchronizeSplits are ignored here.
        /// </summary>
        private void m_splits_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!m_updatingSplits)
            {
                float[] arrayOfSplits = new float[m_splits.Count];
                m_splits.CopyTo(arrayOfSplits, 0);
                if (m_nativeMap != null)
                {
                    m_updatingSplits = true;
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeMap.put_Splits(arrayOfSplits);
                    }
                    m_updatingSplits = false;
                }
            }
        }
    }
}
