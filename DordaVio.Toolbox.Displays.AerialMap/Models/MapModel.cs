/*
 * Builds the map view model for one data selection by turning its position, distance, heading and
 * acceleration channels into a time-ordered list of locations, then splitting that list into named
 * corner and straight segments with markers. The constructor subscribes to the selection, its
 * task, the ADM's common channels, the map settings, and two sources that supply a reference track
 * map and the currently active map. Almost every change event funnels into InvokeUpdate, which
 * coalesces them into one queued rebuild on the dispatcher. The cursor is synchronised both ways:
 * a task cursor time becomes an interpolated location and a selected segment, and setting
 * CursorPosition or selecting segments writes the task cursor back, with m_updatingCursorPosition
 * stopping the echoes. In distance mode, cursor times are translated between this map and the
 * active map by matching corrected distance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using Qualefen.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    /// <summary>
    /// Subclasses can replace the channel checks, channel termination handling, common-channel
    /// hookup and corner segmentation, and can act on freshly generated locations; Dispose must be
    /// called to detach every subscription made in the constructor.
    /// </summary>
    public abstract class MapModel : NotificationObject, IMapModel
    {
        #region Private Constants

        /// <summary>
        /// DetermineIfClosed treats the map as closed only when its first and last locations are at
        /// most this far apart by MapLocationModel.GetDistanceTo, and then only if the time-region
        /// rule also allows a closed lap.
        /// </summary>
        private static readonly double ClosedMapThreshold = 25;

        #endregion //Private Constants

        #region Private Variables

        /// <summary>
        /// Time-ordered locations whose Distance is scaled into 0..GPSCircuitMap.MapLength; not
        /// readonly because each generator swaps in a whole new list, and
        /// GenerateSegmentsFromTrackMap may insert interpolated points into it.
        /// </summary>
        private List<MapLocationModel> m_locations = new List<MapLocationModel>();
        private readonly ObservableCollection<MapMarkerModel> m_markers = new ObservableCollection<MapMarkerModel>();
        private readonly ObservableCollection<MapSegmentModel> m_segments = new ObservableCollection<MapSegmentModel>();
        private TrackMapSource m_trackMapSource;
        private ITrackMapModel m_trackMap;
        private MapModelSource m_mapModelSource;
        private IMapModel m_activeMap;
        private IDistanceMode m_distanceMode;
        private ADM m_adm;
        private DataAnalysis.Task m_task;
        private DataSelection m_dataSelection;
        private Channel m_altitude;
        private Channel m_correctedDistance;
        private Channel m_distance;
        private Channel m_heading;
        private Channel m_lateralG;
        private Channel m_latitude;
        private Channel m_longitude;
        private Channel m_speed;
        /// <summary>
        /// Real distance covered by the selection (distance channel at the end minus at the start),
        /// or the track map's length in real-time track-map mode, or NaN when the GPS path has no
        /// distance; it is the divisor for every scaling into map units.
        /// </summary>
        private double m_length;
        private bool m_isClosed;
        private MapDirection m_direction;
        private MapLocationModel m_cursorPosition;
        /// <summary>
        /// Reentrancy guard held while this class itself writes the cursor, the task cursor or the
        /// segment selection, so the change events those writes raise do not start another round of
        /// cursor synchronisation.
        /// </summary>
        private bool m_updatingCursorPosition;
        private bool m_isRealTime;
        /// <summary>
        /// Set while a rebuild is queued so later InvokeUpdate calls only merge their cursor
        /// request into m_updateCursor instead of queuing again.
        /// </summary>
        private bool m_updateInvoked;
        private bool m_updateCursor;
        private System.Windows.Media.Brush m_brush;
        /// <summary>
        /// Checked by the queued rebuild so work posted to the dispatcher before Dispose does
        /// nothing afterwards.
        /// </summary>
        private bool m_isDisposed;

        private readonly MapSettings m_mapSettings;

        #endregion //Private Variables

        #region Constructor

        /// <summary>
        /// The order matters: m_adm must be set before HookupDataSelection because it reads
        /// m_adm.CommonChannels, and m_mapModelSource must be assigned before ActiveMap because the
        /// cursor refresh that setter can trigger reads m_mapModelSource.ActiveMap. dataSelection
        /// and its Task are dereferenced here, so neither may be null. Rebuilds requested during
        /// construction run later on the dispatcher, after every field is assigned.
        /// </summary>
        internal MapModel(DataSelection dataSelection, IDistanceMode distanceMode, MapModelSource mapModelSource, TrackMapSource trackMapSource)
        {
            m_distanceMode = distanceMode;
            m_distanceMode.IsDistanceModeChanged += m_distanceMode_IsDistanceModeChanged;

            m_adm = dataSelection.ADM;
            m_adm.Terminating += m_adm_Terminating;
            m_adm.CommonChannelsChanged += m_adm_CommonChannelsChanged;

            m_task = dataSelection.Task;
            m_task.Terminating += m_task_Terminating;
            m_task.AutoMoveChanged += m_task_AutoMoveChanged;

            HookupDataSelection(dataSelection);

            m_mapSettings = MapSettings.Instance;
            m_mapSettings.MinimumCornerDurationChanged += m_mapSettings_Changed;
            m_mapSettings.MinimumStraightDurationChanged += m_mapSettings_Changed;
            m_mapSettings.MinimumCornerLengthChanged += m_mapSettings_Changed;
            m_mapSettings.MinimumCornerLengthChanged += m_mapSettings_Changed;
            m_mapSettings.CornerRadiusThresholdChanged += m_mapSettings_Changed;

            m_trackMapSource = trackMapSource;
            m_trackMapSource.TrackMapChanged += m_trackMapSource_TrackMapChanged;
            // Assigning through the property subscribes to the track map's SegmentsChanged and
            // queues a rebuild.
            TrackMap = m_trackMapSource.TrackMap;

            m_mapModelSource = mapModelSource;
            m_mapModelSource.ActiveMapChanged += m_mapModelSource_ActiveMapChanged;
            // The ActiveMap setter ignores this model itself, so only another map's segment
            // changes are followed.
            ActiveMap = m_mapModelSource.ActiveMap;
        }

        #endregion //Constructor

        #region Destructor

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_isDisposed is set first: clearing TrackMap below queues a rebuild through
        /// OnTrackMapSegmentsChanged, and the flag makes that rebuild, and any already queued one,
        /// return without touching the cleared state. UnhookAdm cascades through the task, the data
        /// selection and every channel subscription.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_isDisposed = true;
                if (m_trackMapSource != null)
                {
                    m_trackMapSource.TrackMapChanged -= m_trackMapSource_TrackMapChanged;
                    m_trackMapSource = null;
                    TrackMap = null;
                }
                if (m_mapModelSource != null)
                {
                    m_mapModelSource.ActiveMapChanged -= m_mapModelSource_ActiveMapChanged;
                    m_mapModelSource = null;
                    ActiveMap = null;
                }
                if (m_distanceMode != null)
                {
                    m_distanceMode.IsDistanceModeChanged -= m_distanceMode_IsDistanceModeChanged;
                    m_distanceMode = null;
                }
                if (m_mapSettings != null)
                {
                    m_mapSettings.MinimumCornerDurationChanged -= m_mapSettings_Changed;
                    m_mapSettings.MinimumStraightDurationChanged -= m_mapSettings_Changed;
                    m_mapSettings.MinimumCornerLengthChanged -= m_mapSettings_Changed;
                    m_mapSettings.MinimumCornerLengthChanged -= m_mapSettings_Changed;
                    m_mapSettings.CornerRadiusThresholdChanged -= m_mapSettings_Changed;
                }

                UnhookAdm();

                // Clearing the cursor and the observable collections raises their change
                // notifications, so bound views empty before the model is dropped.
                CursorPosition = null;
                Segments.Clear();
                Markers.Clear();
                m_locations.Clear();
            }
        }

        #endregion //Destructor

        #region Public Properties

        public DataSelection DataSelection => m_dataSelection;

        public Channel CorrectedDistance => m_correctedDistance;

        /// <summary>
        /// Also true once the data selection has terminated, because UnhookDataSelection nulls
        /// m_dataSelection.
        /// </summary>
        public bool IsHidden => DataSelection == null || DataSelection.Hidden;

        public event EventHandler IsHiddenChanged;

        /// <summary>
        /// Recomputed on every queued rebuild from the selection's RealTime flag and the task's
        /// AutoMove flag; when true, the generators build a single location at the region end and
        /// no segments are made.
        /// </summary>
        public bool IsRealTime
        {
            get => m_isRealTime;
            set
            {
                if (value != m_isRealTime)
                {
                    m_isRealTime = value;
                    IsRealtimeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsRealtimeChanged;

        /// <summary>
        /// Built on first read from the selection's colour at 80% opacity and cached; the
        /// ColorChanged handler drops the cache so the next read rebuilds it, which needs
        /// m_dataSelection to still be set.
        /// </summary>
        public System.Windows.Media.Brush Brush
        {
            get
            {
                if (m_brush == null)
                {
                    System.Drawing.Color colour = m_dataSelection.Color;
                    System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
                    m_brush = new System.Windows.Media.SolidColorBrush(color) { Opacity = .8 };
                }
                return m_brush;
            }
        }

        public bool IsClosed
        {
            get => m_isClosed;
            private set
            {
                if (value != m_isClosed)
                {
                    m_isClosed = value;
                    RaisePropertyChanged(() => IsClosed);
                }
            }
        }

        /// <summary>
        /// Measured in the distance channel's own units, unlike location Distance values, which are
        /// scaled to GPSCircuitMap.MapLength.
        /// </summary>
        public double Length => m_length;

        public MapDirection Direction
        {
            get
            {
                // Computed lazily and cached. Invalid means not yet known, and the value is reset
                // only by UpdateMap's track-map path.
                if (m_direction == MapDirection.Invalid && m_locations.Count > 1)
                {
                    m_direction = DetermineDirection(m_locations);
                }
                return m_direction;
            }
        }

        /// <summary>
        /// Compared by reference, so assigning an equal but different location instance still
        /// counts as a change. Outside a guarded update, OnCursorPositionChanged writes the
        /// matching time back to the task cursor and selects the segment under it.
        /// </summary>
        public MapLocationModel CursorPosition
        {
            get => m_cursorPosition;
            set
            {
                if (value != m_cursorPosition)
                {
                    m_cursorPosition = value;
                    OnCursorPositionChanged();
                }
            }
        }

        public ObservableCollection<MapMarkerModel> Markers => m_markers;

        public event EventHandler MarkersChanged;

        public ObservableCollection<MapSegmentModel> Segments => m_segments;

        public event EventHandler SegmentsChanged;

        public System.Collections.Generic.IEnumerable<MapLocationModel> Locations => m_locations;

        /// <summary>
        /// When segments exist this yields only the locations of selected segments in segment
        /// order, and yields nothing if none are selected; all locations are yielded only when
        /// there are no segments, as in real-time mode. Adjacent segments usually share their
        /// boundary index, so a boundary location can appear in two selected segments.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MapLocationModel> SelectedLocations
        {
            get
            {
                if (m_segments.Any())
                {
                    foreach (var selectedSegment in m_segments.Where(t => t.IsSelected))
                    {
                        foreach (MapLocationModel selectedSegmentLocation in selectedSegment.Locations.Cast<MapLocationModel>())
                        {
                            yield return selectedSegmentLocation;
                        }
                    }
                }
                else if (Locations.Any())
                {
                    foreach (var location in Locations)
                    {
                        yield return location;
                    }
                }
            }
        }

        public event EventHandler<SelectedLocationsChangedEventArgs> SelectedLocationsChanged;

        public ObservableCollection<MapSegmentModel> Items => this.Segments;

        #endregion //Public Properties

        #region Protected Properties

        /// <summary>
        /// Absolute cursor time: the task cursor is relative to the selection's TimeRegion.Start,
        /// so start 1000 with task cursor 250 gives 1250. In distance mode, when another map is
        /// active, the cursor is treated as belonging to the active map and converted to the time
        /// in this selection at the same corrected distance; the setter converts the other way and
        /// returns early. Without a task, the getter returns TimeRegion.Start plus
        /// TimeRegion.EntireOuting.Start.
        /// </summary>
        protected long MapCursorTime
        {
            get
            {
                long time = TimeRegion.EntireOuting.Start;
                if (m_dataSelection.Task != null)
                {
                    time = m_dataSelection.Task.Cursor;
                    if (m_distanceMode.IsDistanceMode && m_mapModelSource.ActiveMap != this)
                    {
                        time = GetCursorTimeMatchingCorrectedDistance(time, m_mapModelSource.ActiveMap, this);
                    }
                }
                return DataSelection.TimeRegion.Start + time;
            }
            set
            {
                long relativeTime = value - DataSelection.TimeRegion.Start;
                if (m_dataSelection.Task != null)
                {
                    if (m_distanceMode.IsDistanceMode && m_mapModelSource.ActiveMap != this)
                    {
                        m_dataSelection.Task.Cursor = GetCursorTimeMatchingCorrectedDistance(relativeTime, this, m_mapModelSource.ActiveMap);
                        return;
                    }
                    m_dataSelection.Task.Cursor = relativeTime;
                }
            }
        }

        /// <summary>
        /// Covers seven channels but not corrected distance; HookupChannel queues a rebuild only
        /// while this is true.
        /// </summary>
        protected virtual bool AllChannelsAvailable => m_latitude != null && m_longitude != null && m_altitude != null && m_heading != null && m_distance != null && m_lateralG != null && m_speed != null;

        protected ADM ADM => m_adm;

        protected MapModelSource MapModelSource => m_mapModelSource;

        protected IDistanceMode DistanceMode => m_distanceMode;

        protected MapSettings MapSettings => m_mapSettings;

        /// <summary>
        /// The reference track map is usable when it has segments and either this map has no
        /// locations yet, or the track map is closed and both maps run in the same direction, or
        /// the track map is open and this map is not closed. Reading Direction here can compute and
        /// cache the direction from the current locations.
        /// </summary>
        protected bool TrackMapValid
        {
            get
            {
                bool isValid = false;
                if (m_trackMap != null && m_trackMap.Segments.Any())
                {
                    if (!Locations.Any())
                    {
                        isValid = true;
                    }
                    else if (m_trackMap.IsClosed)
                    {
                        isValid = Direction == m_trackMap.Direction;
                    }
                    else isValid = !IsClosed;
                }
                return isValid;
            }
        }
        #endregion //Protected Properties

        #region Private Properties

        /// <summary>
        /// Moves the SegmentsChanged subscription to the new track map and queues a rebuild
        /// whenever the reference changes, including when it becomes null.
        /// </summary>
        private ITrackMapModel TrackMap
        {
            set
            {
                if (value != m_trackMap)
                {
                    if (m_trackMap != null)
                    {
                        m_trackMap.SegmentsChanged -= m_trackMap_SegmentsChanged;
                    }
                    m_trackMap = value;
                    if (m_trackMap != null)
                    {
                        m_trackMap.SegmentsChanged += m_trackMap_SegmentsChanged;
                    }
                    OnTrackMapSegmentsChanged();
                }
            }
        }

        /// <summary>
        /// When this model itself becomes active, m_activeMap stays null, so a map never listens to
        /// its own segment changes; only a different active map triggers an immediate cursor
        /// refresh.
        /// </summary>
        private IMapModel ActiveMap
        {
            set
            {
                if (value != m_activeMap)
                {
                    if (m_activeMap != null)
                    {
                        m_activeMap.SegmentsChanged -= m_activeMap_SegmentsChanged;
                        m_activeMap = null;
                    }
                    if (value != null && value != this)
                    {
                        m_activeMap = value;
                        m_activeMap.SegmentsChanged += m_activeMap_SegmentsChanged;
                        OnActiveMapSegmentsChanged();
                    }
                }
            }
        }

        #endregion //Private Properties

        #region Public Methods

        /// <summary>
        /// Finds the nearest location by squared Euclidean distance in raw degrees, so radius is in
        /// degrees as well: a location 0.0003 degrees off in latitude and 0.0004 in longitude is
        /// 0.0005 away. On a tie IndexOf picks the earliest location; the result is null when there
        /// are no locations or the nearest is beyond radius.
        /// </summary>
        public MapLocationModel HitTest(Location location, double radius)
        {
            MapLocationModel match = null;
            if (Locations.Any())
            {
                IList<double> distancesSquared = Locations.Select(mapLocation => Math.Pow(mapLocation.Latitude - location.Latitude, 2) + Math.Pow(mapLocation.Longitude - location.Longitude, 2)).ToList();
                double minSquared = distancesSquared.Min();
                if (Math.Sqrt(minSquared) <= radius)
                {
                    int index = distancesSquared.IndexOf(minSquared);
                    match = Locations.ToArray()[index];
                }
            }
            return match;
        }

        /// <summary>
        /// Scales a real distance to map units and caps it at MapLength; with Length 2000, a
        /// distance of 500 gives a quarter of MapLength. A missing value gives 0.
        /// </summary>
        public double DistanceToGpsMapDistance(double? distance)
        {
            if (!distance.HasValue) return 0;
            return Math.Min(distance.Value * GPSCircuitMap.MapLength / Length, GPSCircuitMap.MapLength);
        }

        /// <summary>
        /// Inverse of DistanceToGpsMapDistance, capped at Length: a quarter of MapLength with
        /// Length 2000 gives 500.
        /// </summary>
        public double GpsMapDistanceToDistance(double? distance)
        {
            if (!distance.HasValue) return 0;
            return Math.Min((distance.Value / GPSCircuitMap.MapLength) * Length, Length);
        }

        public void SelectRange(MapSegmentModel from, MapSegmentModel to)
        {
            SelectRange(from, to, false);
        }

        /// <summary>
        /// Selects every segment, from the first to the last.
        /// </summary>
        public void SelectDefault()
        {
            if (Segments.Any())
            {
                SelectRange(Segments.First(), Segments.Last(), false);
            }
        }

        /// <summary>
        /// Sums cross products of consecutive points taken relative to the first location, giving
        /// twice the signed area of the path fanned from that point; the starting origin point
        /// makes the first term zero. For relative points (1,0), (1,1), (0,1) the terms are 0, 1
        /// and 1, total 2, so Anticlockwise. A total of zero, as for a straight line, counts as
        /// Clockwise. At least one location is required because First is called.
        /// </summary>
        public static MapDirection DetermineDirection(System.Collections.Generic.IEnumerable<MapLocationModel> locations)
        {
            double total = 0;
            MapLocationModel first = locations.First();
            MapPointModel previous = new MapPointModel(0, 0, 0, 0, first);
            foreach (var location in locations.Skip(1))
            {
                MapPointModel current = first.GetRelativeMapPoint(location);

                total += previous.X * current.Y - current.X * previous.Y;

                previous = current;
            }

            if (total <= 0)
            {
                return MapDirection.Clockwise;
            }

            return MapDirection.Anticlockwise;
        }

        #endregion //Public Methods

        #region Event Handlers

        private void m_trackMapSource_TrackMapChanged(object sender, EventArgs e)
        {
            TrackMap = m_trackMapSource.TrackMap;
        }

        private void m_mapModelSource_ActiveMapChanged(object sender, EventArgs e)
        {
            ActiveMap = m_mapModelSource.ActiveMap;
        }

        /// <summary>
        /// Settings only change how segments are built, so the rebuild leaves the cursor where it
        /// is.
        /// </summary>
        private void m_mapSettings_Changed(object sender, EventArgs e)
        {
            InvokeUpdate(false);
        }

        private void m_trackMap_SegmentsChanged(object sender, EventArgs e)
        {
            OnTrackMapSegmentsChanged();
        }

        private void m_activeMap_SegmentsChanged(object sender, EventArgs e)
        {
            OnActiveMapSegmentsChanged();
        }

        private void m_adm_Terminating(object sender, EventArgs e)
        {
            UnhookAdm();
        }

        private void m_adm_CommonChannelsChanged(object sender, EventArgs e)
        {
            OnCommonChannelsChanged();
        }

        /// <summary>
        /// Virtual so a subclass can re-hook its own extra channels when the ADM's common channel
        /// set changes.
        /// </summary>
        protected virtual void OnCommonChannelsChanged()
        {
            HookupCommonChannels();
        }

        #endregion //Event Handlers

        #region Private Methods

        #region Hookups
        /// <summary>
        /// Unhooking cascades downward, ADM to task to data selection to channels, so termination
        /// of any outer object detaches everything beneath it.
        /// </summary>
        private void UnhookAdm()
        {
            UnhookTask();
            if (m_adm != null)
            {
                m_adm.Terminating -= m_adm_Terminating;
                m_adm.CommonChannelsChanged -= m_adm_CommonChannelsChanged;
                m_adm = null;
            }
        }

        private void m_task_Terminating(object sender, EventArgs e)
        {
            UnhookTask();
        }

        /// <summary>
        /// AutoMove decides real-time mode inside the queued rebuild, so a change needs a full
        /// rebuild with cursor update.
        /// </summary>
        private void m_task_AutoMoveChanged(object sender, EventArgs e)
        {
            InvokeUpdate(true);
        }

        private void UnhookTask()
        {
            UnhookDataSelection();
            if (m_task != null)
            {
                m_task.Terminating -= m_task_Terminating;
                m_task.AutoMoveChanged -= m_task_AutoMoveChanged;
                m_task = null;
            }
        }

        /// <summary>
        /// The selection's Task must be non-null because its CursorTimeChanged event is subscribed
        /// here.
        /// </summary>
        private void HookupDataSelection(DataSelection dataSelection)
        {
            m_dataSelection = dataSelection;
            m_dataSelection.Terminating += m_dataSelection_Terminating;
            m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
            m_dataSelection.HiddenChanged += m_dataSelection_HiddenChanged;
            m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
            m_dataSelection.Task.CursorTimeChanged += m_dataSelection_Task_CursorTimeChanged;

            HookupCommonChannels();
        }

        private void UnhookDataSelection()
        {
            if (m_dataSelection != null)
            {
                UnhookCommonChannels();
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
                m_dataSelection.HiddenChanged -= m_dataSelection_HiddenChanged;
                m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                m_dataSelection.Task.CursorTimeChanged -= m_dataSelection_Task_CursorTimeChanged;
                m_dataSelection = null;
            }
        }

        /// <summary>
        /// Each HookupChannel call re-checks AllChannelsAvailable and may call InvokeUpdate, but
        /// coalescing means the eight calls queue at most one rebuild.
        /// </summary>
        private void HookupCommonChannels()
        {
            UnhookCommonChannels();
            HookupChannel(m_dataSelection, m_adm.CommonChannels.Altitude, ref m_altitude);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.CorrectedDistance, ref m_correctedDistance);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.Distance, ref m_distance);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.Heading, ref m_heading);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.LateralAcceleration, ref m_lateralG);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.Latitude, ref m_latitude);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.Longitude, ref m_longitude);
            HookupChannel(m_dataSelection, m_adm.CommonChannels.Speed, ref m_speed);
        }

        private void UnhookCommonChannels()
        {
            UnhookChannel(ref m_altitude);
            UnhookChannel(ref m_correctedDistance);
            UnhookChannel(ref m_distance);
            UnhookChannel(ref m_heading);
            UnhookChannel(ref m_lateralG);
            UnhookChannel(ref m_latitude);
            UnhookChannel(ref m_longitude);
            UnhookChannel(ref m_speed);
        }

        /// <summary>
        /// A task cursor move both repositions the map cursor and selects the segment under it.
        /// </summary>
        private void m_dataSelection_Task_CursorTimeChanged(object sender, EventArgs e)
        {
            UpdateCursorPosition(true);
        }

        private void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            UnhookDataSelection();
        }

        private void m_dataSelection_ColorChanged(object sender, EventArgs e)
        {
            m_brush = null;
            RaisePropertyChanged(() => Brush);
        }

        private void m_dataSelection_HiddenChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsHidden);
            IsHiddenChanged?.Invoke(this, EventArgs.Empty);
        }

        private void m_dataSelection_TimesChanged(object sender, EventArgs e)
        {
            InvokeUpdate(true);
        }

        /// <summary>
        /// Replaces whatever the referenced field held; a null name or selection leaves the field
        /// null. For example, while latitude is missing, AllChannelsAvailable stays false and
        /// hooking other channels queues no rebuild.
        /// </summary>
        protected void HookupChannel(DataSelection dataSelection, QuantifiedName name, ref Channel channel)
        {
            UnhookChannel(ref channel);
            if (name != null && dataSelection != null)
            {
                channel = dataSelection.GetChannel(name);
                channel.AvailabilityChanged += channel_AvailabilityChanged;
                channel.DataChanged += channel_DataChanged;
                channel.StateChanged += channel_StateChanged;
                channel.Terminating += channel_Terminating;
            }
            if (AllChannelsAvailable)
            {
                InvokeUpdate(true);
            }
        }

        /// <summary>
        /// The first call posts one rebuild to the calling thread's dispatcher, and later calls
        /// before it runs only OR in their cursor request: calls with false, true, false give one
        /// UpdateMap followed by a cursor update. Both flags are reset before the rebuild work, so
        /// changes raised during UpdateMap queue a fresh pass.
        /// </summary>
        protected void InvokeUpdate(bool updateCursor)
        {
            m_updateCursor |= updateCursor;

            if (m_updateInvoked) return;
            m_updateInvoked = true;
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            dispatcher.InvokeAsync(() =>
            {
                // After Dispose the pending flag is left set, so no further rebuilds can be
                // queued.
                if (m_isDisposed) return;

                m_updateInvoked = false;
                bool updateCursorPosition = m_updateCursor;
                m_updateCursor = false;

                // Both fields are null-checked because the Terminating handlers may have nulled
                // them after this rebuild was queued.
                bool realTime = m_dataSelection != null && m_task != null && m_dataSelection.RealTime && m_task.AutoMove;
                IsRealTime = realTime;
                UpdateMap();

                if (realTime)
                {
                    m_updatingCursorPosition = true;
                    // In real time mode the map only really has one segment, so there's nothing to select. Select the start point instead.
                    CursorPosition = m_locations.FirstOrDefault();
                    m_updatingCursorPosition = false;
                    if(updateCursorPosition)
                    {
                        // The argument marks the change as a response to the task cursor, matching
                        // SelectRange's use of the same argument.
                        SelectedLocationsChanged?.Invoke(this, new SelectedLocationsChangedEventArgs(true));
                    }
                }
                else if (updateCursorPosition)
                {
                    UpdateCursorPosition(true);
                }
            });
        }
        /// <summary>
        /// Clears the caller's field through the ref so AllChannelsAvailable and UpdateMap see the
        /// channel as gone.
        /// </summary>
        protected void UnhookChannel(ref Channel channel)
        {
            if (channel != null)
            {
                channel.Terminating -= channel_Terminating;
                channel.AvailabilityChanged -= channel_AvailabilityChanged;
                channel.DataChanged -= channel_DataChanged;
                channel.StateChanged -= channel_StateChanged;
                channel = null;
            }
        }

        private void channel_AvailabilityChanged(object sender, EventArgs e)
        {
            InvokeUpdate(true);
        }

        private void channel_DataChanged(object sender, DataChangedEventArgs e)
        {
            InvokeUpdate(true);
        }

        private void channel_StateChanged(object sender, StateChangedEventArgs e)
        {
            InvokeUpdate(true);
        }

        private void channel_Terminating(object sender, EventArgs e)
        {
            OnChannelTerminating((Channel)sender);
        }

        /// <summary>
        /// Matches the sender by reference against the fields to know which one to clear; a channel
        /// that matches none is ignored here, so a subclass holding extra channels must override
        /// this method.
        /// </summary>
        protected virtual void OnChannelTerminating(Channel channel)
        {
            if (channel == m_altitude)
            {
                UnhookChannel(ref m_altitude);
            }
            else if (channel == m_lateralG)
            {
                UnhookChannel(ref m_lateralG);
            }
            else if (channel == m_speed)
            {
                UnhookChannel(ref m_speed);
            }
            else if (channel == m_correctedDistance)
            {
                UnhookChannel(ref m_correctedDistance);
            }
            else if (channel == m_distance)
            {
                UnhookChannel(ref m_distance);
            }
            else if (channel == m_heading)
            {
                UnhookChannel(ref m_heading);
            }
            else if (channel == m_latitude)
            {
                UnhookChannel(ref m_latitude);
            }
            else if (channel == m_longitude)
            {
                UnhookChannel(ref m_longitude);
            }
        }

        /// <summary>
        /// Toggling distance mode changes how MapCursorTime translates between maps, so the cursor
        /// is recomputed without changing the segment selection.
        /// </summary>
        private void m_distanceMode_IsDistanceModeChanged(object sender, EventArgs e)
        {
            UpdateCursorPosition(false);
        }

        /// <summary>
        /// The active map's data only affects this map's cursor through the distance-mode
        /// translation in MapCursorTime.
        /// </summary>
        private void OnActiveMapSegmentsChanged()
        {
            if (m_distanceMode != null && m_distanceMode.IsDistanceMode)
            {
                UpdateCursorPosition(false);
            }
        }

        /// <summary>
        /// Takes the last location at or before the cursor time, which relies on the list being
        /// time-ordered. If the cursor lies between it and the next location, the position is
        /// interpolated when the next point is joined, otherwise it snaps to whichever is nearer:
        /// with times 100 and 200 and cursor 180 the factor is 0.8, giving an 80% interpolated
        /// point, or the upper point if not joined. A cursor before the first location uses the
        /// first one; equal neighbouring times keep the lower point and avoid a zero division.
        /// </summary>
        protected void UpdateCursorPosition(bool selectSegmentFromLocation)
        {
            if (!m_updatingCursorPosition)
            {
                m_updatingCursorPosition = true;
                MapLocationModel location = null;
                if (m_locations.Any())
                {
                    long time = MapCursorTime;

                    location = m_locations.LastOrDefault(l => l.Time <= time);

                    if (location != null)
                    {
                        if (location.Time < time)
                        {
                            int lowerIndex = m_locations.IndexOf(location);
                            if (lowerIndex < m_locations.Count - 1)
                            {
                                MapLocationModel upper = m_locations[lowerIndex + 1];
                                if (upper.Time > location.Time)
                                {
                                    double factor = (double)(time - location.Time) / (double)(upper.Time - location.Time);
                                    if (upper.IsJoined)
                                    {
                                        location = MapLocationModel.Interpolate(location, upper, factor);
                                    }
                                    else if (factor > .5)
                                    {
                                        location = upper;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        location = Locations.First();
                    }
                }
                if (location != null)
                {
                    CursorPosition = location;

                    if (selectSegmentFromLocation)
                    {
                        SelectSegmentFromLocation(location, true);
                    }
                }
                else
                {
                    CursorPosition = null;
                }
                m_updatingCursorPosition = false;
            }
        }

        /// <summary>
        /// When the change comes from outside, such as a hit test, the task cursor is moved and the
        /// segment under the location is selected; the task's CursorTimeChanged echo is then
        /// ignored by the guard. PropertyChanged is raised in both cases.
        /// </summary>
        private void OnCursorPositionChanged()
        {
            if (!m_updatingCursorPosition)
            {
                m_updatingCursorPosition = true;
                MapLocationModel location = m_cursorPosition;
                if (location != null)
                {
                    MapCursorTime = location.Time;
                    SelectSegmentFromLocation(location, false);
                }
                m_updatingCursorPosition = false;
            }
            RaisePropertyChanged(() => CursorPosition);
        }

        /// <summary>
        /// Picks the last segment whose StartDistance is at or below the location's Distance, which
        /// relies on segments being in distance order; at a shared boundary the later segment wins.
        /// </summary>
        private void SelectSegmentFromLocation(MapLocationModel location, bool inResposeToTaskCursorChange)
        {
            MapSegmentModel segment = m_segments.LastOrDefault(s => s.StartDistance <= location.Distance);
            if (segment != null)
            {
                SelectRange(segment, segment, inResposeToTaskCursorChange);
            }
        }

        /// <summary>
        /// Walks the segments in order and selects from 'from' through 'to' inclusive, so with A,
        /// B, C, D selecting B to C marks B and C. If 'from' is absent nothing is selected, and if
        /// 'to' comes before 'from' the selection runs to the last segment. Outside a guarded
        /// update the cursor then jumps to the start of the first selected segment.
        /// </summary>
        private void SelectRange(MapSegmentModel from, MapSegmentModel to, bool inResponseToTaskCursorChange)
        {
            bool selecting = false;
            foreach (MapSegmentModel segment in Segments)
            {
                if (!selecting && segment == from)
                {
                    selecting = true;
                }
                segment.IsSelected = selecting;
                if (selecting && segment == to)
                {
                    selecting = false;
                }
            }

            if (!m_updatingCursorPosition)
            {
                m_updatingCursorPosition = true;
                MapSegmentModel firstSelected = Segments.FirstOrDefault(segment => segment.IsSelected);
                if (firstSelected != null)
                {
                    MapCursorTime = firstSelected.Region.Start;
                    // Set under the guard, after MapCursorTime, so the cursor change does not
                    // write the task cursor a second time or re-run segment selection.
                    CursorPosition = firstSelected.Locations.Cast<MapLocationModel>().First();
                }
                m_updatingCursorPosition = false;
            }

            SelectedLocationsChanged?.Invoke(this, new SelectedLocationsChangedEventArgs(inResponseToTaskCursorChange));
        }

        /// <summary>
        /// Chooses the source: GPS when latitude and longitude are available and altitude, distance
        /// and heading are hooked; otherwise distance laid onto a valid track map; otherwise no new
        /// locations. The change events fire only when there was or is content, so a rebuild that
        /// stays empty raises nothing.
        /// </summary>
        private void UpdateMap()
        {
            bool oldMarkers = m_markers.Any();
            bool oldSegments = m_segments.Any();

            if (oldSegments)
            {
                m_segments.Clear();
                m_markers.Clear();
                m_locations.Clear();
                m_length = 0;
            }

            if (m_dataSelection != null && m_dataSelection.Outing != null)
            {
                if (m_latitude?.State == DataState.Available && m_longitude?.State == DataState.Available && m_altitude != null && m_distance != null && m_heading != null)
                {
                    GenerateUsingGPSData();
                }
                else if (m_distance?.State == DataState.Available)
                {
                    // Seeds the cached Direction from the track map, or Invalid without one,
                    // before TrackMapValid reads it.
                    m_direction = m_trackMap?.Direction ?? MapDirection.Invalid;
                    if (TrackMapValid)
                    {
                        GenerateUsingTrackMapAndDistance();
                    }
                }

                DetermineIfClosed();
            }

            if (oldMarkers || m_markers.Any())
            {
                MarkersChanged?.Invoke(this, EventArgs.Empty);
            }
            if (oldSegments || m_segments.Any())
            {
                SegmentsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion //Hookups

        #region Map Model

        /// <summary>
        /// Outside real time, walks the longitude samples from the region start to the end, reading
        /// the other channels at each sample time and emitting a location only when distance has
        /// increased, then adds a point pinned at the exact end. In real time it emits a single
        /// location at the region end. Angles arrive in radians and are stored in degrees;
        /// distances are scaled so the region start is 0 and the end is MapLength. If the first
        /// longitude or latitude read fails, m_locations keeps its previous contents.
        /// </summary>
        private void GenerateUsingGPSData()
        {
            bool realTime = IsRealTime;

            TimeRegion region = m_dataSelection.TimeRegion;
            long end = region.End;
            long timestamp = realTime ? end : region.Start;

            long timeLongitude = timestamp;
            double longitudeValue = 0;
            if ((realTime && m_longitude.GetValueAtOrNearestToTime(timeLongitude, out longitudeValue)) || (!realTime && m_longitude.GetNextValue(ref timeLongitude, ref longitudeValue)))
            {
                double longitude = longitudeValue;
                if (!realTime)
                {
                    // Interpolates longitude at the exact region start between the sample before
                    // it and the first sample at or after it: samples at 90 and 110 with a start
                    // at 100 give a factor of 0.5.
                    long timeAtZero = timeLongitude;
                    double longitudeAtZero = 0;
                    if (m_longitude.GetPreviousValue(ref timeAtZero, ref longitudeAtZero))
                    {
                        double factor = (double)(timestamp - timeAtZero) / (double)(timeLongitude - timeAtZero);
                        longitude = MapLocationModel.InterpolateLongitude(longitudeAtZero, longitudeValue, factor, true);
                    }
                }

                double latitude = 0;
                if (m_latitude.GetValueAtOrNearestToTime(timestamp, out latitude) && !double.IsNaN(latitude))
                {
                    bool distanceAvailable = true;
                    double distanceValue = 0;
                    if (!m_distance.GetValueAtOrNearestToTime(timestamp, out distanceValue) || double.IsNaN(distanceValue))
                    {
                        distanceAvailable = false;
                        distanceValue = 0;
                    }

                    bool altitudeAvailable = true;
                    double altitude = 0;
                    if (!m_altitude.GetValueAtOrNearestToTime(timestamp, out altitude) || double.IsNaN(altitude))
                    {
                        altitudeAvailable = false;
                        altitude = 0;
                    }

                    bool headingAvailable = false;
                    double heading = 0;
                    long timeHeading = timestamp;
                    double headingValue = 0;
                    if ((realTime && m_heading.GetValueAtOrNearestToTime(timeHeading, out headingValue)) || (!realTime && m_heading.GetNextValue(ref timeHeading, ref headingValue)))
                    {
                        headingAvailable = true;
                        heading = headingValue;
                        if (!realTime)
                        {
                            long timeAtZero = timeHeading;
                            double headingAtZero = 0;
                            bool headingGap = false;
                            // Interpolation is skipped when the heading channel reports a gap
                            // before the first sample, leaving the raw sample value.
                            if (m_heading.GetPreviousValue(ref timeAtZero, ref headingAtZero, out headingGap) && !headingGap)
                            {
                                double factor = (double)(timestamp - timeAtZero) / (double)(timeHeading - timeAtZero);
                                heading = MapLocationModel.InterpolateHeading(headingAtZero, headingValue, factor, true);
                            }
                        }
                    }

                    List<MapLocationModel> locations = new List<MapLocationModel>();

                    // With distance start 100 and end 1100, m_length is 1000 and a reading of 600
                    // later maps to half of MapLength.
                    double startDistanceValue = distanceValue;
                    if (distanceAvailable)
                    {
                        m_distance.GetValueAtOrNearestToTime(end, out double endDistanceValue);
                        m_length = endDistanceValue - startDistanceValue;
                    }
                    else
                    {
                        m_length = double.NaN;
                    }

                    long lastTime = timestamp;
                    double lastDistanceValue = distanceValue;
                    bool first = true;
                    bool joined = false;
                    bool didSuccessfully = false;
                    MapLocationModel previousLocation = null;
                    while (true)
                    {
                        // didSuccessfully is the read's discontinuity flag: true when the channel
                        // skipped a gap. A gap since the last emitted point starts a new visual
                        // run (the next point is not joined).
                        joined |= didSuccessfully;
                        // Stationary samples are dropped; the first sample is always kept, and
                        // every sample is kept when there is no distance channel.
                        if (!distanceAvailable || first || distanceValue > lastDistanceValue)
                        {
                            long time = realTime ? end : timestamp;
                            double distance = Math.Min((distanceValue - startDistanceValue) * GPSCircuitMap.MapLength / m_length, GPSCircuitMap.MapLength);

                            MapLocationModel location = new MapLocationModel(time, distance, latitude * 180 / Math.PI, longitude * 180 / Math.PI, altitude, headingAvailable ? (heading * 180 / Math.PI) : (double?)null, !joined);

                            // Without a heading channel, heading is the bearing from the previous
                            // emitted point; the first point gets the second point's heading after
                            // the loop.
                            if (!headingAvailable)
                            {
                                if (previousLocation != null)
                                {
                                    location.Heading = MapLocationModel.GetHeading(previousLocation, location, false);
                                }
                            }
                            locations.Add(location);

                            previousLocation = location;
                            joined = false;
                            first = false;
                        }

                        // Tracks the last sample read, not the last emitted one, so the end point
                        // below is added only if the region end lies past it.
                        lastTime = timestamp;
                        lastDistanceValue = distanceValue;

                        // The loop advances to the next longitude sample and stops in real time
                        // after one point, when samples run out or pass the region end, or when
                        // any channel in use fails to read; heading is read with linear
                        // interpolation.
                        if (realTime || !m_longitude.GetNextValue(ref timestamp, ref longitude, out didSuccessfully) || timestamp > end || !m_latitude.GetValueAtOrNearestToTime(timestamp, out latitude) || (altitudeAvailable && !m_altitude.GetValueAtOrNearestToTime(timestamp, out altitude)) || (headingAvailable && !m_heading.GetValueAtOrNearestToTime(timestamp, InterpolationMode.Linear, out heading)) ||
                            (distanceAvailable && !m_distance.GetValueAtOrNearestToTime(timestamp, out distanceValue)))
                        {
                            break;
                        }
                    }

                    if (locations.Count > 1)
                    {
                        locations[0].Heading = locations[1].Heading;
                    }

                    // Adds a final point at the exact region end with Distance set to MapLength,
                    // but only if distance still increased since the last sample, or there is no
                    // distance channel.
                    if (!realTime && lastTime < end)
                    {
                        timestamp = end;
                        if (m_longitude.GetValueAtOrNearestToTime(timestamp, out longitude) && m_latitude.GetValueAtOrNearestToTime(timestamp, out latitude))
                        {
                            if (!altitudeAvailable || m_altitude.GetValueAtOrNearestToTime(timestamp, out altitude))
                            {
                                if (!headingAvailable || m_heading.GetValueAtOrNearestToTime(timestamp, InterpolationMode.Linear, out heading))
                                {
                                    if (!distanceAvailable || m_distance.GetValueAtOrNearestToTime(timestamp, out distanceValue) && distanceValue > lastDistanceValue)
                                    {
                                        long time = timestamp;
                                        double distance = GPSCircuitMap.MapLength;

                                        MapLocationModel location = new MapLocationModel(time, distance, latitude * 180 / Math.PI, longitude * 180 / Math.PI, altitude, headingAvailable ? (heading * 180 / Math.PI) : (double?)null, !joined);

                                        if (!headingAvailable)
                                        {
                                            if (previousLocation != null)
                                            {
                                                location.Heading = MapLocationModel.GetHeading(previousLocation, location, false);
                                                // Back-fills the previous point's heading when it
                                                // has none, which happens when it was the only point
                                                // emitted so far.
                                                if (!previousLocation.Heading.HasValue)
                                                {
                                                    previousLocation.Heading = location.Heading;
                                                }
                                            }
                                        }
                                        locations.Add(location);
                                    }
                                }
                            }
                        }
                    }

                    m_locations = locations;
                }
            }
        }

        /// <summary>
        /// Places the distance samples onto the reference track map: each sample is scaled into map
        /// units and the track map's locations are walked forward to find or interpolate the point
        /// at that distance. lastIndex never moves backwards, which suits distances that only grow.
        /// When a heading channel exists its value replaces the track map heading, and afterwards
        /// every heading is shifted by the average AngleBetween of the channel heading and the
        /// track-map heading over the points where both existed.
        /// </summary>
        private void GenerateUsingTrackMapAndDistance()
        {
            TimeRegion region = m_dataSelection.TimeRegion;
            long start = region.Start;
            long end = region.End;

            if (m_distance.GetValueAtOrNearestToTime(start, out double startDistanceValue) && !double.IsNaN(startDistanceValue))
            {
                bool realTime = IsRealTime;
                long time = realTime ? end : start;
                bool headingAvailable = false;
                double heading = 0;
                long timeHeading = time;
                double singleHeadingValue = 0;
                if ((realTime && m_heading.GetValueAtOrNearestToTime(timeHeading, out singleHeadingValue)) || (!realTime && m_heading.GetNextValue(ref timeHeading, ref singleHeadingValue)))
                {
                    headingAvailable = true;
                    heading = singleHeadingValue;
                    if (!realTime)
                    {
                        long timeAtZero = timeHeading;
                        double headingAtZero = 0;
                        bool headingGap = false;
                        if (m_heading.GetPreviousValue(ref timeAtZero, ref headingAtZero, out headingGap) && !headingGap)
                        {
                            double factor = (double)(time - timeAtZero) / (double)(timeHeading - timeAtZero);
                            heading = MapLocationModel.InterpolateHeading(headingAtZero, singleHeadingValue, factor, true);
                        }
                    }
                }

                List<MapLocationModel> locations = new List<MapLocationModel>();
                m_distance.GetValueAtOrNearestToTime(end, out double endDistanceValue);
                double distanceValue;
                // In real time the single point sits at the end distance and m_length is the track
                // map's length, so (end minus start) times MapLength divided by that length places
                // it along the track map; otherwise the region start maps to 0 and the end to
                // MapLength.
                if (realTime)
                {
                    distanceValue = endDistanceValue;
                    m_length = m_trackMap.Length;
                }
                else
                {
                    distanceValue = startDistanceValue;
                    m_length = endDistanceValue - startDistanceValue;
                }
                long lastTime = time;
                double lastDistanceValue = distanceValue;
                bool first = true;
                int lastIndex = 0;
                List<MapLocationModel> trackMapLocations = m_trackMap.Locations.ToList();
                int locationCount = trackMapLocations.Count;
                double totalHeadingDifference = 0;
                int headingAssignedCount = 0;
                while (true)
                {
                    if (first || distanceValue > lastDistanceValue)
                    {
                        double distance = Math.Min((distanceValue - startDistanceValue) * GPSCircuitMap.MapLength / m_length, GPSCircuitMap.MapLength);
                        MapLocationModel previous = null;
                        // An exact distance match copies that track map point; the first point
                        // beyond the distance is interpolated with the one checked just before it
                        // in this pass. previous is reset for every sample, so when the search
                        // resumes at a point already beyond the distance, the location snaps to
                        // that point instead of interpolating.
                        for (; lastIndex < locationCount; lastIndex++)
                        {
                            var current = trackMapLocations[lastIndex];
                            if (current.Distance == distance)
                            {
                                locations.Add(new MapLocationModel(time, distance, current.Latitude, current.Longitude, current.Altitude, headingAvailable ? (heading * 180 / Math.PI) : current.Heading, true));
                                if (headingAvailable && current.Heading.HasValue)
                                {
                                    totalHeadingDifference += MapLocationModel.AngleBetween(heading * 180 / Math.PI, current.Heading.Value, false);
                                    ++headingAssignedCount;
                                }
                                first = false;
                                break;
                            }
                            if (current.Distance > distance)
                            {
                                if (previous != null)
                                {
                                    double factor = (distance - previous.Distance) / (current.Distance - previous.Distance);
                                    double latitude = previous.Latitude + factor * (current.Latitude - previous.Latitude);
                                    double longitude = MapLocationModel.InterpolateLongitude(previous.Longitude, current.Longitude, factor, false);
                                    double altitude = previous.Altitude + factor * (current.Altitude - previous.Altitude);
                                    double? heading2 = (previous.Heading.HasValue && current.Heading.HasValue) ? MapLocationModel.InterpolateHeading(previous.Heading.Value, current.Heading.Value, factor, false) : (double?)null;
                                    double? assignedHeading = headingAvailable ? (heading * 180 / Math.PI) : heading2;

                                    locations.Add(new MapLocationModel(time, distance, latitude, longitude, altitude, assignedHeading, true));
                                    if (headingAvailable && heading2.HasValue)
                                    {
                                        totalHeadingDifference += MapLocationModel.AngleBetween(assignedHeading.Value, heading2.Value, false);
                                        ++headingAssignedCount;
                                    }
                                }
                                else
                                {
                                    double? assignedHeading = headingAvailable ? (heading * 180 / Math.PI) : current.Heading;
                                    locations.Add(new MapLocationModel(time, distance, current.Latitude, current.Longitude, current.Altitude, assignedHeading, true));
                                    if (headingAvailable && current.Heading.HasValue)
                                    {
                                        totalHeadingDifference += MapLocationModel.AngleBetween(assignedHeading.Value, current.Heading.Value, false);
                                        ++headingAssignedCount;
                                    }
                                }
                                first = false;
                                break;
                            }

                            previous = current;
                        }
                        // Once the distance runs past the last track map location, no later sample
                        // can match, so generation stops.
                        if (lastIndex == locationCount) break;
                    }

                    lastTime = time;
                    lastDistanceValue = distanceValue;

                    // Only the non-real-time path reads further distance samples, and the loop
                    // ends at the region end or when a heading read fails.
                    if (!realTime && m_distance.GetNextValue(ref time, ref distanceValue) && time <= end && (!headingAvailable || m_heading.GetValueAtOrNearestToTime(time, InterpolationMode.Linear, out heading)))
                    {
                        continue;
                    }
                    break;
                }

                // The final point at the region end is pinned to the track map's last location and
                // to MapLength.
                if (!realTime && lastTime < end)
                {
                    time = end;
                    if ((!headingAvailable || m_heading.GetValueAtOrNearestToTime(time, InterpolationMode.Linear, out heading)) && m_distance.GetValueAtOrNearestToTime(time, out distanceValue) && distanceValue > lastDistanceValue)
                    {
                        MapLocationModel current = m_trackMap.Locations.Last();
                        double? assignedHeading = headingAvailable ? (heading * 180 / Math.PI) : current.Heading;
                        locations.Add(new MapLocationModel(time, GPSCircuitMap.MapLength, current.Latitude, current.Longitude, current.Altitude, assignedHeading, true));
                        if (headingAvailable && current.Heading.HasValue)
                        {
                            totalHeadingDifference += MapLocationModel.AngleBetween(assignedHeading.Value, current.Heading.Value, false);
                            ++headingAssignedCount;
                        }
                    }
                }

                // For example, differences of 2 and 4 degrees over two points shift every
                // location's heading by 3; locations without a heading stay null.
                if (headingAssignedCount > 0)
                {
                    double averageHeadingDifference = totalHeadingDifference / headingAssignedCount;
                    foreach (MapLocationModel location in locations)
                    {
                        location.Heading = location.Heading + averageHeadingDifference;
                    }
                }

                m_locations = locations;
            }
        }

        /// <summary>
        /// A selection may form a closed lap when it has exactly one time region, or at least three
        /// and the current one is neither the first nor the last. With locations, the ends must
        /// also lie within ClosedMapThreshold; without locations the region rule alone decides.
        /// Segments and markers are built only outside real time.
        /// </summary>
        private void DetermineIfClosed()
        {
            bool closed = m_dataSelection.TimeRegions.Count == 1 ||
                          (m_dataSelection.TimeRegions.Count >= 3 &&
                           m_dataSelection.TimeRegion != m_dataSelection.TimeRegions.First() &&
                           m_dataSelection.TimeRegion != m_dataSelection.TimeRegions.Last());

            if (m_locations.Any())
            {
                if (closed)
                {
                    IsClosed = m_locations.First().GetDistanceTo(m_locations.Last()) <= ClosedMapThreshold;
                }
                else
                {
                    IsClosed = false;
                }
                if (!IsRealTime)
                {
                    UpdateSegmentsAndMarkers();
                }
            }
            else
            {
                IsClosed = closed;
            }
        }

        /// <summary>
        /// MinimumCornerLength is converted from real distance into map units: 20 with m_length
        /// 2000 is 1% of MapLength. Corners are numbered in order, including hidden ones, and
        /// straights take their names from the corners around them: before the first corner "#-1",
        /// between corners 1 and 2 "1-2", and after the last corner N "N-#", each prefixed with the
        /// resource straight name. Any name from the track map wins.
        /// </summary>
        private void UpdateSegmentsAndMarkers()
        {
            List<MapModelSegment> segments = null;
            double mapDistanceMinimumCornerLength = m_mapSettings.MinimumCornerLength * GPSCircuitMap.MapLength / m_length;
            if (TrackMapValid)
            {
                segments = GenerateSegmentsFromTrackMap(m_locations, mapDistanceMinimumCornerLength);
                GenerateMarkersFromTrackMap();
            }
            else
            {
                segments = GenerateSegments(m_locations, mapDistanceMinimumCornerLength);
            }
            OnGeneratedSegments(m_locations);

            string cornerName = Properties.Resources.Name_Corner;
            string straightName = Properties.Resources.Name_Straight;
            int cornerNumber = 1;
            foreach (MapModelSegment segment in segments)
            {
                if (segment.ShouldRender)
                {
                    MapSegmentType type;
                    string name;
                    if (segment.Type != MapModelSegmentType.Straight)
                    {
                        type = MapSegmentType.Corner;
                        name = segment.Name ?? cornerName + " " + cornerNumber;
                        cornerNumber++;
                    }
                    else
                    {
                        type = MapSegmentType.Straight;
                        if (cornerNumber == 1)
                        {
                            name = segment.Name ?? straightName + " #-" + cornerNumber;
                        }
                        else if (segment != segments.Last())
                        {
                            name = segment.Name ?? straightName + " " + (cornerNumber - 1) + "-" + cornerNumber;
                        }
                        else
                        {
                            name = segment.Name ?? straightName + " " + (cornerNumber - 1) + "-#";
                        }
                    }

                    // Each segment is split into runs at locations that are not joined, so indices
                    // 10..20 with index 15 not joined give two MapSegmentModels, 10..14 and
                    // 15..20, with the same name and type.
                    int index = segment.StartIndex;
                    while (index <= segment.EndIndex)
                    {
                        LocationCollection segmentLocations = new LocationCollection();
                        // The first location of each run is taken whatever its IsJoined value,
                        // which guarantees progress through the segment.
                        for (bool firstLocation = true; index <= segment.EndIndex && (firstLocation || m_locations[index].IsJoined); index++)
                        {
                            firstLocation = false;
                            segmentLocations.Add(m_locations[index]);
                        }
                        Segments.Add(new MapSegmentModel(this, type, name, segmentLocations));
                    }
                }
                else if (segment.Type != MapModelSegmentType.Straight)
                {
                    cornerNumber++;
                }
            }
        }

        protected virtual void OnGeneratedSegments(System.Collections.Generic.IEnumerable<MapLocationModel> locations)
        {
        }

        /// <summary>
        /// Matches each track map segment to this map's locations with MapDistanceMaths, starting
        /// every search at the previous segment's end so boundaries only move forward. When a
        /// boundary falls between two locations, an interpolated location is inserted into the
        /// list, which is m_locations itself, so later indices shift. Track map corners become Left
        /// segments. A segment that did not advance past the previous end is kept but not rendered,
        /// and any trailing locations are added to the last segment, which is then forced to
        /// render.
        /// </summary>
        private List<MapModelSegment> GenerateSegmentsFromTrackMap(List<MapLocationModel> locations, double mapDistanceMinimumCornerLength)
        {
            List<MapModelSegment> segments = new List<MapModelSegment>();
            using (MapDistanceMaths maths = new MapDistanceMaths(m_mapSettings))
            {
                maths.UpdateMap(locations, m_length);
                int previousEndIndex = -1;
                double mapDistance = 0;
                MapModelSegment previousSegment = null;
                foreach (MapSegmentModel trackMapSegment in m_trackMap.Segments)
                {
                    int startIndex = previousSegment != null ? previousSegment.EndIndex : 0;
                    int endIndex = startIndex;
                    foreach (MapLocationModel trackMapLocation in trackMapSegment.Locations.Cast<MapLocationModel>())
                    {
                        maths.CurrentLocation = trackMapLocation;
                        double? bestMatch = maths.GetBestMatchMapDistance(endIndex, mapDistance, out endIndex);
                        if (bestMatch.HasValue)
                        {
                            mapDistance = bestMatch.Value;
                        }
                    }

                    MapLocationModel endLocation = locations[endIndex];
                    double gpsMapDistance = maths.MapDistanceToGPSCircuitMapDistance(mapDistance);
                    if (endIndex < locations.Count - 1 && endLocation.Distance < gpsMapDistance)
                    {
                        MapLocationModel nextLocation = locations[endIndex + 1];
                        // For example, an end location at 40, the next at 50 and a boundary at 43
                        // give a factor of 0.3.
                        double factor = (gpsMapDistance - endLocation.Distance) / (nextLocation.Distance - endLocation.Distance);
                        locations.Insert(endIndex + 1, MapLocationModel.Interpolate(endLocation, nextLocation, factor));
                        endIndex++;
                    }

                    MapModelSegmentType type = trackMapSegment.Type == MapSegmentType.Corner ? MapModelSegmentType.Left : MapModelSegmentType.Straight;
                    MapModelSegment segment = new MapModelSegment(startIndex, endIndex, locations[startIndex].Time, locations[endIndex].Time, locations[startIndex].Distance, locations[endIndex].Distance, type, endIndex > previousEndIndex);
                    if (!string.IsNullOrEmpty(trackMapSegment.Name))
                    {
                        segment.Name = trackMapSegment.Name;
                    }
                    segments.Add(segment);
                    previousSegment = segment;
                    previousEndIndex = endIndex;
                }

                if (locations.Any() && previousEndIndex != locations.Count - 1)
                {
                    MapLocationModel lastLocation = locations.Last();
                    MapModelSegment lastSegment = segments.LastOrDefault();
                    if (lastSegment != null)
                    {
                        lastSegment.EndIndex = locations.Count - 1;
                        lastSegment.EndTime = lastLocation.Time;
                        lastSegment.ShouldRender = true;
                    }
                }
            }
            return segments;
        }

        /// <summary>
        /// A radius whose magnitude exceeds CornerRadiusThreshold is straight; otherwise its sign
        /// picks Left for zero or positive and Right for negative. Straight runs are never stored:
        /// they only close the current corner. A new corner that starts within
        /// MinimumStraightDuration of the previous corner's end merges with it when the type
        /// matches, or else starts at that corner's end so the two share a boundary. Times are
        /// treated as TimeSpan ticks.
        /// </summary>
        private void GenerateCorners(long time, double distance, int index, double cornerRadius, ref MapModelSegment previousCorner, ref MapModelSegment currentCorner, ref List<MapModelSegment> corners)
        {
            MapModelSegmentType type;
            if (Math.Abs(cornerRadius) > m_mapSettings.CornerRadiusThreshold)
            {
                type = MapModelSegmentType.Straight;
            }
            else if (cornerRadius >= 0)
            {
                type = MapModelSegmentType.Left;
            }
            else
            {
                type = MapModelSegmentType.Right;
            }

            if (currentCorner == null || currentCorner.Type != type)
            {
                if (currentCorner != null)
                {
                    previousCorner = currentCorner;
                    currentCorner = null;
                }
                if (type != MapModelSegmentType.Straight)
                {
                    bool joinPrevious = previousCorner != null && TimeSpan.FromTicks(time - previousCorner.EndTime) < m_mapSettings.MinimumStraightDuration;
                    if (joinPrevious && previousCorner.Type == type)
                    {
                        currentCorner = previousCorner;
                        currentCorner.EndIndex = index;
                        currentCorner.EndTime = time;
                        currentCorner.EndDistance = distance;
                        previousCorner = null;
                        return;
                    }

                    currentCorner = new MapModelSegment(index, index, time, time, distance, distance, type);
                    if (joinPrevious)
                    {
                        currentCorner.StartIndex = previousCorner.EndIndex;
                        currentCorner.StartTime = previousCorner.EndTime;
                        previousCorner = null;
                    }
                    corners.Add(currentCorner);
                }
            }
            else
            {
                currentCorner.EndIndex = index;
                currentCorner.EndTime = time;
                currentCorner.EndDistance = distance;
            }
        }

        /// <summary>
        /// The corner radius is speed squared over lateral acceleration, keeping the lateral sign:
        /// speed 20 and lateral 8 give 50, and lateral -8 gives -50, a right turn. Corners shorter
        /// than MinimumCornerDuration or mapDistanceMinimumCornerLength are discarded, then
        /// straights fill the gaps so the segments cover every index from 0 to the last. If no
        /// corner survives, a single straight covers the whole map.
        /// </summary>
        protected virtual List<MapModelSegment> GenerateSegments(List<MapLocationModel> locations, double mapDistanceMinimumCornerLength)
        {
            bool cornerRadiusAvailable = true;
            double cornerRadius = 0;
            TimeRegion region = m_dataSelection.TimeRegion;
            double lateralG = 0;
            double speed = 0;
            // If either channel is missing or gives no number at the region start, the radius
            // stays 0 for every location.
            if (m_lateralG == null || m_speed == null || !m_lateralG.GetValueAtOrNearestToTime(region.Start, out lateralG) || double.IsNaN(lateralG) || !m_speed.GetValueAtOrNearestToTime(region.Start, out speed) || double.IsNaN(speed))
            {
                cornerRadiusAvailable = false;
                cornerRadius = 0;
            }

            List<MapModelSegment> corners = new List<MapModelSegment>();
            MapModelSegment currentCorner = null;
            MapModelSegment previousCorner = null;
            int index = 0;
            foreach (MapLocationModel location in locations)
            {
                if (cornerRadiusAvailable)
                {
                    if (m_lateralG.GetValueAtOrNearestToTime(location.Time, out lateralG) && !double.IsNaN(lateralG) && m_speed.GetValueAtOrNearestToTime(location.Time, out speed) && !double.IsNaN(speed))
                    {
                        cornerRadius = speed * speed / lateralG;
                    }
                    else
                    {
                        cornerRadius = 0;
                    }
                }
                GenerateCorners(location.Time, location.Distance, index, cornerRadius, ref previousCorner, ref currentCorner, ref corners);
                index++;
            }

            List<MapModelSegment> segments = new List<MapModelSegment>();
            corners = corners.Where(s => s.Type != MapModelSegmentType.Straight && s.Duration >= m_mapSettings.MinimumCornerDuration && s.Length >= mapDistanceMinimumCornerLength).ToList();
            if (!corners.Any())
            {
                segments.Add(new MapModelSegment(0, locations.Count - 1, region.Start, region.End, 0, GPSCircuitMap.MapLength, MapModelSegmentType.Straight));
            }
            else
            {
                // A final straight shorter than MinimumStraightDuration is absorbed into the last
                // corner.
                if (TimeSpan.FromTicks(region.End - corners.Last().EndTime) < m_mapSettings.MinimumStraightDuration)
                {
                    corners.Last().EndTime = region.End;
                    corners.Last().EndIndex = locations.Count - 1;
                }

                MapModelSegment firstCorner = corners.First();
                if (firstCorner.StartIndex != 0)
                {
                    double firstDistance = locations.First().Distance;
                    // If the point just before the first corner is still at the first location's
                    // distance and the map has not stayed at one distance throughout, the first
                    // corner is stretched back to the start instead of adding a straight that
                    // covers no distance.
                    if (firstDistance != locations.Last().Distance && firstDistance == locations[firstCorner.StartIndex - 1].Distance)
                    {
                        firstCorner.StartIndex = 0;
                        firstCorner.StartTime = region.Start;
                        firstCorner.StartDistance = 0;
                    }
                    else
                    {
                        segments.Add(new MapModelSegment(0, firstCorner.StartIndex, region.Start, firstCorner.StartTime, 0, firstCorner.StartDistance, MapModelSegmentType.Straight));
                    }
                }

                // Corners are emitted in order, with a straight added between two corners only
                // when they do not already share a boundary index.
                Queue<MapModelSegment> queue = new Queue<MapModelSegment>(corners);
                previousCorner = null;
                while (queue.Any())
                {
                    MapModelSegment corner = queue.Dequeue();
                    segments.Add(corner);
                    if (queue.Any() && queue.Peek().StartIndex != corner.EndIndex)
                    {
                        segments.Add(new MapModelSegment(corner.EndIndex, queue.Peek().StartIndex, corner.EndTime, queue.Peek().StartTime, corner.EndDistance, queue.Peek().StartDistance, MapModelSegmentType.Straight));
                    }
                    previousCorner = corner;
                }

                // previousCorner here is the last corner dequeued, so the trailing straight runs
                // from its end to the last location and to MapLength.
                if (segments.Last().EndIndex != locations.Count - 1)
                {
                    segments.Add(new MapModelSegment(previousCorner.EndIndex, locations.Count - 1, previousCorner.EndTime, region.End, previousCorner.EndDistance, GPSCircuitMap.MapLength, MapModelSegmentType.Straight));
                }
            }
            return segments;
        }

        /// <summary>
        /// The track map's marker instances are added directly, without copying.
        /// </summary>
        private void GenerateMarkersFromTrackMap()
        {
            foreach (MapMarkerModel markerModel in m_trackMap.Markers)
            {
                m_markers.Add(markerModel);
            }
        }

        /// <summary>
        /// Virtual so a subclass can react differently; the default rebuild leaves the cursor where
        /// it is.
        /// </summary>
        protected virtual void OnTrackMapSegmentsChanged()
        {
            InvokeUpdate(false);
        }
        #endregion //Map Model

        /// <summary>
        /// Returns the time unchanged if either map is null, as when no other map is active.
        /// </summary>
        protected static long GetCursorTimeMatchingCorrectedDistance(long cursorTime, IMapModel sourceMap, IMapModel targetMap)
        {
            if (sourceMap != null && targetMap != null)
            {
                cursorTime = GetCursorTimeMatchingValue(cursorTime, sourceMap.DataSelection, targetMap.DataSelection, sourceMap.CorrectedDistance, targetMap.CorrectedDistance);
            }
            return cursorTime;
        }

        /// <summary>
        /// Aligns the two channels at their selections' starts: source starting at 500 and target
        /// at 480 give a difference of 20, so a source reading of 800 at the cursor becomes a
        /// target value of 780, whose time in the target region becomes the new relative cursor. If
        /// that value is not found, a value at or below the target's start value maps to the start
        /// (0) and any other value maps to the end.
        /// </summary>
        protected static long GetCursorTimeMatchingValue(long cursorTime, DataSelection sourceDataSelection, DataSelection targetDataSelection, Channel sourceChannel, Channel targetChannel)
        {
            if (sourceDataSelection?.Outing != null && sourceChannel != null && targetDataSelection?.Outing != null && targetChannel != null)
            {
                double sourceValue;
                double targetValue;
                if (sourceChannel.GetValueAtOrNearestToTime(sourceDataSelection.StartTime, out sourceValue) &&
                    targetChannel.GetValueAtOrNearestToTime(targetDataSelection.StartTime, out targetValue))
                {
                    double difference = sourceValue - targetValue;
                    if (sourceChannel.GetValueAtOrNearestToTime(sourceDataSelection.StartTime + cursorTime, out double sourceCurrentValue))
                    {
                        bool foundFirst = false;
                        long targetCurrentTime = 0;
                        double targetCurrentValue = sourceCurrentValue - difference;
                        if (targetChannel.GetTimeAtValue(targetCurrentValue, targetDataSelection.TimeRegion, InterpolationMode.ClosestSample, out targetCurrentTime, out foundFirst))
                        {
                            cursorTime = targetCurrentTime - targetDataSelection.StartTime;
                        }
                        else if (targetCurrentValue <= targetValue)
                        {
                            cursorTime = 0;
                        }
                        else
                        {
                            cursorTime = targetDataSelection.EndTime - targetDataSelection.StartTime;
                        }
                    }
                }
            }
            return cursorTime;
        }

        #endregion //Private Methods

        #region Protected Classes

        /// <summary>
        /// StartIndex and EndIndex are inclusive indices into the location list, and neighbouring
        /// segments usually share a boundary index; Duration treats times as ticks, and Length is
        /// in map distance units.
        /// </summary>
        [DebuggerDisplay("{Type}: {Name} ({EndIndex - StartIndex} points, {StartIndex} -> {EndIndex})")]
        protected class MapModelSegment
        {
            public MapModelSegment(int startIndex, int endIndex, long startTime, long endTime, double startDistance, double endDistance, MapModelSegmentType type, bool shouldRender = true)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;
                StartTime = startTime;
                EndTime = endTime;
                StartDistance = startDistance;
                EndDistance = endDistance;
                Type = type;
                ShouldRender = shouldRender;
            }

            public string Name { get; set; }

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public long StartTime { get; set; }

            public long EndTime { get; set; }

            public double StartDistance { get; set; }

            public double EndDistance { get; set; }

            public MapModelSegmentType Type { get; }

            public bool ShouldRender { get; set; }

            public TimeSpan Duration => TimeSpan.FromTicks(EndTime - StartTime);

            public double Length => EndDistance - StartDistance;
        }

        /// <summary>
        /// Left and Right come from the sign of the corner radius; corners taken from a track map
        /// are always recorded as Left.
        /// </summary>
        protected enum MapModelSegmentType
        {
            Straight,
            Left,
            Right
        }

        #endregion //Protected Classes
    }
}
