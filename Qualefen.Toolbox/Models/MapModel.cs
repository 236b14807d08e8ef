/*
 * Builds the map of one lap of a data selection and keeps it current. Every channel, settings,
 * time region, outing and track map event funnels into InvokeUpdate, which posts a single
 * UpdateMap to the dispatcher. UpdateMap rebuilds the locations from GPS, or from distance laid
 * along the track map; DetermineIfClosed then sets IsClosed and has UpdateSegmentsAndMarkers split
 * the lap, either from the track map's segments or from corner radii. The task cursor and the map
 * cursor drive each other through UpdateCursorPosition and the cursor's LocationChanged handler,
 * and m_updatingCursorPosition stops the echo. Subclasses supply the cursor time, and Dispose
 * detaches every handler and stops pending rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using Qualefen.Toolbox.Assets;
using Qualefen.Toolbox.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Practices.Prism.ViewModel;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// The map of one lap of a data selection: its locations from the GPS channels (or, without
    /// them, from the distance channel laid along the track map), split into corners and
    /// straights, with a cursor that follows the task cursor. The channels are found through
    /// their aliases.
    /// </summary>
    public abstract class MapModel : NotificationObject, IMapModel, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Every argument may be null, since each subscription is guarded. m_trackMap is set after
        /// the data selection is hooked. The rebuild that hooking may request still sees it,
        /// because InvokeUpdate only posts the work to the dispatcher.
        /// </summary>
        protected MapModel(IComparisonTaskSource taskSource, ChannelAliasResolver channelAliasResolver, DataSelection dataSelection,
            IMapSettings mapSettings, ITimeRegionsModel timeRegions, ITrackMapModel trackMap)
        {
            m_taskSource = taskSource;
            m_channelAliasResolver = channelAliasResolver;
            m_mapSettings = mapSettings;
            m_timeRegions = timeRegions;

            // Created even without data and never replaced, so CursorPosition is never null. Its
            // LocationChanged is how a click on the map reaches the task cursor.
            m_cursorPosition = new MapCursorPositionModel(null);
            m_cursorPosition.LocationChanged += m_cursorPosition_LocationChanged;

            if (m_taskSource != null)
                m_taskSource.IsDistanceModeChanged += m_taskSource_IsDistanceModeChanged;
            if (m_channelAliasResolver != null)
                m_channelAliasResolver.AliasChanged += m_channelAliasResolver_AliasChanged;
            if (m_mapSettings != null)
            {
                m_mapSettings.MinimumCornerDurationChanged += m_mapSettings_Changed;
                m_mapSettings.MinimumStraightDurationChanged += m_mapSettings_Changed;
                m_mapSettings.MinimumCornerLengthChanged += m_mapSettings_Changed;
                m_mapSettings.CornerRadiusThresholdChanged += m_mapSettings_Changed;
            }
            if (m_timeRegions != null)
                m_timeRegions.SelectedTimeRegionChanged += m_timeRegions_SelectedTimeRegionChanged;

            HookupDataSelection(dataSelection);

            m_trackMap = trackMap;
            if (m_trackMap != null)
                m_trackMap.SegmentsChanged += m_trackMap_SegmentsChanged;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set first so that a rebuild already posted by InvokeUpdate returns without
                // refilling the collections cleared below.
                m_isDisposed = true;
                if (m_trackMap != null)
                {
                    m_trackMap.SegmentsChanged -= m_trackMap_SegmentsChanged;
                    m_trackMap = null;
                }
                if (m_taskSource != null)
                    m_taskSource.IsDistanceModeChanged -= m_taskSource_IsDistanceModeChanged;
                if (m_channelAliasResolver != null)
                    m_channelAliasResolver.AliasChanged -= m_channelAliasResolver_AliasChanged;
                if (m_timeRegions != null)
                    m_timeRegions.SelectedTimeRegionChanged -= m_timeRegions_SelectedTimeRegionChanged;
                if (m_mapSettings != null)
                {
                    m_mapSettings.MinimumCornerDurationChanged -= m_mapSettings_Changed;
                    m_mapSettings.MinimumStraightDurationChanged -= m_mapSettings_Changed;
                    m_mapSettings.MinimumCornerLengthChanged -= m_mapSettings_Changed;
                    m_mapSettings.CornerRadiusThresholdChanged -= m_mapSettings_Changed;
                }
                m_cursorPosition.LocationChanged -= m_cursorPosition_LocationChanged;

                // Also detaches all seven channels before the data selection reference is dropped.
                UnhookDataSelection();

                m_segments.Clear();
                m_markers.Clear();
                m_locations.Clear();
            }
        }

        #endregion

        #region IMapModel

        public DataSelection DataSelection
        {
            get { return m_dataSelection; }
        }

        public bool IsClosed
        {
            get { return m_isClosed; }
            // Notifies only on a real change, so a rebuild that keeps the same answer stays
            // silent.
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
        /// Lap length in the distance channel's units, end distance minus start distance. It stays
        /// 0 when a rebuild finds no increasing distance range.
        /// </summary>
        public double Length
        {
            get { return m_length; }
        }

        /// <summary>
        /// Computed from the locations on first use after each rebuild.
        /// </summary>
        public MapDirection Direction
        {
            get
            {
                // Only computed with two or more locations; with fewer, or before the first
                // rebuild, it stays Invalid. The distance-along-track-map path presets it from the
                // track map, so nothing is computed there.
                if (m_direction == MapDirection.Invalid && m_locations.Count > 1)
                    m_direction = DetermineDirection(m_locations);
                return m_direction;
            }
        }

        public MapCursorPositionModel CursorPosition
        {
            get { return m_cursorPosition; }
        }

        public ObservableCollection<MapMarkerModel> Markers
        {
            get { return m_markers; }
        }

        public event EventHandler MarkersChanged;

        public ObservableCollection<MapSegmentModel> Segments
        {
            get { return m_segments; }
        }

        public event EventHandler SegmentsChanged;

        public IEnumerable<MapSegmentModel> SelectedSegments
        {
            // A deferred query, so each enumeration reads the segments' current IsSelected flags.
            get { return m_segments.Where(s => s.IsSelected); }
        }

        public event EventHandler SelectedSegmentsChanged;

        public IEnumerable<MapLocationModel> Locations
        {
            get { return m_locations; }
        }

        public MapLocationModel StartLocation
        {
            get { return m_locations.FirstOrDefault(); }
        }

        public MapLocationModel FinishLocation
        {
            get { return m_locations.LastOrDefault(); }
        }

        /// <summary>
        /// The locations of the selected segments; every location when the map has no segments.
        /// </summary>
        public IEnumerable<MapLocationModel> SelectedLocations
        {
            get
            {
                // When segments exist but none is selected, the result is empty rather than every
                // location. Both branches return copies.
                if (m_segments.Any())
                    return m_segments.Where(s => s.IsSelected).SelectMany(s => s.Locations.Cast<MapLocationModel>()).ToList();
                return m_locations.ToList();
            }
        }

        public event EventHandler<SelectedLocationsChangedEventArgs> SelectedLocationsChanged;

        public ObservableCollection<MapSegmentModel> Items
        {
            // The same collection as Segments.
            get { return m_segments; }
        }

        /// <summary>
        /// The nearest location by degree distance, or null when it is further than the radius
        /// (in degrees).
        /// </summary>
        public MapLocationModel HitTest(Location location, double radius)
        {
            MapLocationModel match = null;
            if (m_locations.Any())
            {
                // Latitude and longitude degrees count alike: a location 0.0003 off in latitude
                // and 0.0004 in longitude is 0.0005 away and matches with radius 0.001. On a tie,
                // IndexOf picks the earliest location.
                List<double> distancesSquared = m_locations.Select(l => Math.Pow(l.Latitude - location.Latitude, 2) + Math.Pow(l.Longitude - location.Longitude, 2)).ToList();
                double minSquared = distancesSquared.Min();
                if (Math.Sqrt(minSquared) <= radius)
                    match = m_locations[distancesSquared.IndexOf(minSquared)];
            }
            return match;
        }

        /// <summary>
        /// Lap distance to map distance, capped at MapLength; null gives 0.
        /// </summary>
        public double DistanceToGpsMapDistance(double? distance)
        {
            // Scales by MapLength over the lap length. With Length 4000, lap distance 1000 becomes
            // a quarter of MapLength, and 5000 is capped at MapLength.
            return distance == null ? 0 : Math.Min(distance.Value * GPSCircuitMap.MapLength / Length, GPSCircuitMap.MapLength);
        }

        public double GpsMapDistanceToDistance(double? distance)
        {
            // The inverse of DistanceToGpsMapDistance: half of MapLength with Length 4000 gives
            // 2000, capped at Length.
            return distance == null ? 0 : Math.Min((distance.Value / GPSCircuitMap.MapLength) * Length, Length);
        }

        public void SelectRange(MapSegmentModel from, MapSegmentModel to)
        {
            SelectRange(from, to, false);
        }

        public void SelectDefault()
        {
            // Selects from the first segment through the last, that is all of them, and moves the
            // cursor to the start of the first. Nothing happens without segments.
            if (m_segments.Any())
                SelectRange(m_segments.First(), m_segments.Last(), false);
        }

        /// <summary>
        /// Shoelace sum of the points relative to the first point: at or below zero is clockwise.
        /// </summary>
        public static MapDirection DetermineDirection(IEnumerable<MapLocationModel> locations)
        {
            // First throws on an empty sequence, so callers must pass at least one location; the
            // Direction property passes two or more.
            double total = 0;
            MapLocationModel first = locations.First();
            // The first location is the origin, so the opening term is zero. The closing edge back
            // to the origin would also add zero, so the loop needs no closing step.
            MapPointModel previous = new MapPointModel(0, 0, 0, 0, first);
            foreach (var location in locations.Skip(1))
            {
                MapPointModel current = first.GetRelativeMapPoint(location);
                // Example: relative points (1,0), (1,1), (0,1) add 0, 1 and 1 for a total of 2,
                // which is Anticlockwise. Collinear points total 0 and count as Clockwise.
                total += previous.X * current.Y - current.X * previous.Y;
                previous = current;
            }

            return total <= 0 ? MapDirection.Clockwise : MapDirection.Anticlockwise;
        }

        #endregion

        #region Protected members

        protected IComparisonTaskSource TaskSource
        {
            get { return m_taskSource; }
        }

        protected IDistanceModeManager DistanceModeManager
        {
            // The same object as TaskSource, reached through the distance mode interface that
            // IComparisonTaskSource derives from.
            get { return m_taskSource; }
        }

        protected ChannelAliasResolver ChannelAliasResolver
        {
            get { return m_channelAliasResolver; }
        }

        /// <summary>
        /// The absolute time of the map cursor; the task source holds it relative to the lap start.
        /// </summary>
        protected abstract long MapCursorTime { get; set; }

        protected virtual bool AllChannelsAvailable
        {
            // Only checks that the channels are hooked, not their states; altitude, heading,
            // lateral G and speed are optional. UpdateMap checks the states before building.
            get { return m_latitude != null && m_longitude != null && m_distance != null; }
        }

        /// <summary>
        /// The track map is used when it has segments and agrees with this map: the same direction
        /// when closed, or both open.
        /// </summary>
        protected bool TrackMapValid
        {
            get
            {
                bool isValid = false;
                if (m_trackMap != null && m_trackMap.Segments.Any())
                {
                    // With no locations of its own, as in UpdateMap right after clearing them, any
                    // track map with segments is accepted.
                    if (!m_locations.Any())
                        isValid = true;
                    else if (m_trackMap.IsClosed)
                        isValid = Direction == m_trackMap.Direction;
                    else
                        isValid = !IsClosed;
                }
                return isValid;
            }
        }

        /// <summary>
        /// Replaces the channel with the one the properties name on the data selection, and queues
        /// an update once all channels are there.
        /// </summary>
        protected void HookupChannel(DataSelection dataSelection, ChannelDisplayProperties properties, ref Channel channel)
        {
            // Detaching first keeps handlers from piling up when the same channel is hooked again
            // after an alias change.
            CleanupChannel(ref channel);
            if (properties != null && dataSelection != null)
            {
                // Skipped when the resolver has no properties for the alias, so the field stays
                // null and that channel counts as missing.
                channel = dataSelection.GetChannel(properties.Name);
                channel.DataChanged += channel_DataChanged;
                channel.StateChanged += channel_StateChanged;
                channel.Terminating += channel_Terminating;
            }
            // HookupChannels calls this seven times, so one alias change can request several
            // updates; InvokeUpdate folds them into one.
            if (AllChannelsAvailable)
                InvokeUpdate(true);
        }

        protected void CleanupChannel(ref Channel channel)
        {
            if (channel != null)
            {
                channel.Terminating -= channel_Terminating;
                channel.DataChanged -= channel_DataChanged;
                channel.StateChanged -= channel_StateChanged;
                // Clearing through the reference empties the caller's field, which is how
                // OnChannelTerminating marks a channel gone.
                channel = null;
            }
        }

        /// <summary>
        /// Coalesces bursts of channel, settings and selection events into one rebuild on the
        /// dispatcher; a request to move the cursor is kept until the rebuild runs.
        /// </summary>
        protected void InvokeUpdate(bool updateCursor)
        {
            // OR keeps an earlier request to move the cursor when a later request asks not to.
            m_updateCursor |= updateCursor;
            // While a rebuild is pending, further requests only add to the cursor flag.
            if (m_updateInvoked)
                return;
            m_updateInvoked = true;
            // Dispatcher.CurrentDispatcher is the dispatcher of the thread raising the request, so
            // the rebuild runs there after the current burst of events.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                if (m_isDisposed)
                    return;
                // The flags are reset before the rebuild, so a request raised during UpdateMap
                // posts a fresh rebuild rather than being lost.
                m_updateInvoked = false;
                bool updateCursorPosition = m_updateCursor;
                m_updateCursor = false;
                UpdateMap();
                // The cursor is placed after the rebuild because it searches the new locations.
                if (updateCursorPosition)
                    UpdateCursorPosition(true);
            }));
        }

        /// <summary>
        /// Moves the map cursor to the task cursor time, interpolating between the samples either
        /// side of it.
        /// </summary>
        protected void UpdateCursorPosition(bool selectSegmentFromLocation)
        {
            if (!m_updatingCursorPosition)
            {
                // Setting the cursor location below raises LocationChanged. While this flag is
                // set, that handler does not write the time back to the task, and SelectRange does
                // not move the cursor.
                m_updatingCursorPosition = true;
                MapLocationModel location = null;
                if (m_locations.Any())
                {
                    long time = MapCursorTime;
                    // Example: locations at times 100 and 200 with cursor time 150 give the
                    // earlier one, then a point halfway between them. A time after the last
                    // location uses the last without interpolation; a time before the first uses
                    // the first.
                    location = m_locations.LastOrDefault(l => l.Time <= time);
                    if (location != null)
                    {
                        int lowerIndex = m_locations.IndexOf(location);
                        if (location.Time < time && lowerIndex < m_locations.Count - 1)
                        {
                            MapLocationModel upper = m_locations[lowerIndex + 1];
                            // Equal times would divide by zero, so the lower location is used as
                            // is.
                            if (upper.Time > location.Time)
                                location = MapLocationModel.Interpolate(location, upper, (double)(time - location.Time) / (upper.Time - location.Time));
                        }
                    }
                    else
                    {
                        location = m_locations.First();
                    }
                }

                m_cursorPosition.Location = location;
                if (location != null && selectSegmentFromLocation)
                    SelectSegmentFromLocation(location, true);
                m_updatingCursorPosition = false;
            }
        }

        protected virtual void OnTrackMapSegmentsChanged()
        {
            // Track map changes rebuild without moving the cursor.
            InvokeUpdate(false);
        }

        protected virtual void OnChannelAliasesChanged(AliasChangedEventArgs<ChannelDisplayProperties> e)
        {
            // Any alias change re-resolves all seven channels, whichever alias changed.
            HookupChannels();
        }

        protected virtual void OnChannelTerminating(object sender, EventArgs e)
        {
            // Only the terminating channel's field is cleared. No rebuild is requested, so the map
            // keeps its contents until the next update request.
            if (sender == m_latitude) CleanupChannel(ref m_latitude);
            else if (sender == m_longitude) CleanupChannel(ref m_longitude);
            else if (sender == m_altitude) CleanupChannel(ref m_altitude);
            else if (sender == m_heading) CleanupChannel(ref m_heading);
            else if (sender == m_distance) CleanupChannel(ref m_distance);
            else if (sender == m_lateralG) CleanupChannel(ref m_lateralG);
            else if (sender == m_speed) CleanupChannel(ref m_speed);
        }

        /// <summary>
        /// Called from UpdateSegmentsAndMarkers after segments are generated from either source but
        /// before m_segments is refilled. It therefore sees the new locations while the segment
        /// collection is still empty.
        /// </summary>
        protected virtual void OnGeneratedSegments(IEnumerable<MapLocationModel> locations)
        {
        }

        /// <summary>
        /// Splits the lap into corners by radius = speed² / lateral acceleration, then fills the
        /// gaps with straights. Corners shorter than the settings' minimum duration or length are
        /// dropped; a straight shorter than the minimum straight duration joins the corners either
        /// side of it.
        /// </summary>
        protected virtual List<MapModelSegment> GenerateSegments(List<MapLocationModel> locations, double mapDistanceMinimumCornerLength)
        {
            TimeRegion region = m_dataSelection.TimeRegion;
            // Without both lateral G and speed, every location keeps an infinite radius and the
            // whole lap becomes one straight.
            bool cornerRadiusAvailable = m_lateralG != null && m_speed != null;

            List<MapModelSegment> corners = new List<MapModelSegment>();
            MapModelSegment currentCorner = null;
            MapModelSegment previousCorner = null;
            int index = 0;
            foreach (MapLocationModel location in locations)
            {
                double cornerRadius = double.PositiveInfinity;
                double lateralG, speed;
                // Missing or NaN samples and zero lateral G leave the radius infinite, which
                // GenerateCorners treats as straight.
                if (cornerRadiusAvailable && m_lateralG.GetValueAtOrNearestToTime(location.Time, out lateralG) && !double.IsNaN(lateralG) &&
                    m_speed.GetValueAtOrNearestToTime(location.Time, out speed) && !double.IsNaN(speed) && lateralG != 0)
                {
                    // The sign follows lateral G: speed 20 with lateral G 8 gives 50, and with -8
                    // gives -50. Against a threshold of 100 these are a left and a right corner.
                    cornerRadius = speed * speed / lateralG;
                }
                GenerateCorners(location.Time, location.Distance, index, cornerRadius, ref previousCorner, ref currentCorner, corners);
                index++;
            }

            List<MapModelSegment> segments = new List<MapModelSegment>();
            // Length here is in map distance, which is why the caller converts the minimum corner
            // length. Dropped corners leave gaps that become straights below.
            corners = corners.Where(s => s.Duration >= m_mapSettings.MinimumCornerDuration && s.Length >= mapDistanceMinimumCornerLength).ToList();
            if (!corners.Any())
            {
                // When no corner survives, one straight spans every location and the whole map
                // distance.
                segments.Add(new MapModelSegment(0, locations.Count - 1, region.Start, region.End, 0, GPSCircuitMap.MapLength, MapModelSegmentType.Straight));
            }
            else
            {
                // A tail after the last corner that is shorter than the minimum straight duration
                // is folded into that corner. The corner then ends at the lap end, and no trailing
                // straight is added.
                if (TimeSpan.FromTicks(region.End - corners.Last().EndTime) < m_mapSettings.MinimumStraightDuration)
                {
                    corners.Last().EndTime = region.End;
                    corners.Last().EndIndex = locations.Count - 1;
                    corners.Last().EndDistance = GPSCircuitMap.MapLength;
                }

                MapModelSegment firstCorner = corners.First();
                // Example with 30 locations, corners 5-10 and 12-20 and a long enough tail:
                // straight 0-5, corner 5-10, straight 10-12, corner 12-20, straight 20-29.
                if (firstCorner.StartIndex != 0)
                    segments.Add(new MapModelSegment(0, firstCorner.StartIndex, region.Start, firstCorner.StartTime, 0, firstCorner.StartDistance, MapModelSegmentType.Straight));

                for (int i = 0; i < corners.Count; i++)
                {
                    MapModelSegment corner = corners[i];
                    segments.Add(corner);
                    // Corners joined in GenerateCorners share an index, so no straight goes
                    // between them. Adjacent segments share their boundary index.
                    if (i + 1 < corners.Count && corners[i + 1].StartIndex != corner.EndIndex)
                        segments.Add(new MapModelSegment(corner.EndIndex, corners[i + 1].StartIndex, corner.EndTime, corners[i + 1].StartTime, corner.EndDistance, corners[i + 1].StartDistance, MapModelSegmentType.Straight));
                }

                MapModelSegment lastCorner = corners.Last();
                // Skipped when the last corner already reaches the final location, as it does
                // after the tail fold above.
                if (lastCorner.EndIndex != locations.Count - 1)
                    segments.Add(new MapModelSegment(lastCorner.EndIndex, locations.Count - 1, lastCorner.EndTime, region.End, lastCorner.EndDistance, GPSCircuitMap.MapLength, MapModelSegmentType.Straight));
            }
            return segments;
        }

        #endregion

        #region Private methods

        private void HookupDataSelection(DataSelection dataSelection)
        {
            m_dataSelection = dataSelection;
            if (m_dataSelection != null)
            {
                // Termination releases everything the map holds on the selection, while its
                // contents stay as they were.
                m_dataSelection.Terminating += m_dataSelection_Terminating;
                m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
                // A new outing rebuilds through the same handler as changed times.
                m_dataSelection.OutingChanged += m_dataSelection_TimesChanged;
                if (m_dataSelection.Task != null)
                    m_dataSelection.Task.CursorTimeChanged += m_task_CursorTimeChanged;
                HookupChannels();
            }
        }

        private void UnhookDataSelection()
        {
            if (m_dataSelection != null)
            {
                // The channels come from this selection, so they are released before the reference
                // is dropped.
                CleanupChannels();
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                m_dataSelection.OutingChanged -= m_dataSelection_TimesChanged;
                if (m_dataSelection.Task != null)
                    m_dataSelection.Task.CursorTimeChanged -= m_task_CursorTimeChanged;
                m_dataSelection = null;
            }
        }

        private void HookupChannels()
        {
            CleanupChannels();
            // Without a resolver no channel is hooked, AllChannelsAvailable stays false and no
            // rebuild is requested.
            if (m_channelAliasResolver == null)
                return;
            // Channels are looked up by alias, so they follow whatever names the resolver maps the
            // aliases to.
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_latitudeAlias), ref m_latitude);
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_longitudeAlias), ref m_longitude);
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_altitudeAlias), ref m_altitude);
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_headingAlias), ref m_heading);
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_distanceAlias), ref m_distance);
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_lateralGAlias), ref m_lateralG);
            HookupChannel(m_dataSelection, m_channelAliasResolver.Resolve(s_speedAlias), ref m_speed);
        }

        private void CleanupChannels()
        {
            CleanupChannel(ref m_latitude);
            CleanupChannel(ref m_longitude);
            CleanupChannel(ref m_altitude);
            CleanupChannel(ref m_heading);
            CleanupChannel(ref m_distance);
            CleanupChannel(ref m_lateralG);
            CleanupChannel(ref m_speed);
        }

        private void m_channelAliasResolver_AliasChanged(object sender, AliasChangedEventArgs<ChannelDisplayProperties> e)
        {
            OnChannelAliasesChanged(e);
        }

        private void channel_DataChanged(object sender, DataChangedEventArgs e)
        {
            // Data changes rebuild and move the cursor, since the lap's samples may have changed.
            InvokeUpdate(true);
        }

        private void channel_StateChanged(object sender, StateChangedEventArgs e)
        {
            InvokeUpdate(true);
        }

        private void channel_Terminating(object sender, EventArgs e)
        {
            OnChannelTerminating(sender, e);
        }

        private void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            UnhookDataSelection();
        }

        private void m_dataSelection_TimesChanged(object sender, EventArgs e)
        {
            InvokeUpdate(true);
        }

        private void m_task_CursorTimeChanged(object sender, EventArgs e)
        {
            // Applied at once rather than on the dispatcher, so the map cursor keeps pace with the
            // task cursor.
            UpdateCursorPosition(true);
        }

        private void m_taskSource_IsDistanceModeChanged(object sender, EventArgs e)
        {
            // Places the cursor again from MapCursorTime without selecting a segment.
            UpdateCursorPosition(false);
        }

        private void m_mapSettings_Changed(object sender, EventArgs e)
        {
            // The settings feed only the segmentation, so the cursor is left where it is.
            InvokeUpdate(false);
        }

        private void m_timeRegions_SelectedTimeRegionChanged(object sender, EventArgs e)
        {
            // A new lap rebuilds everything and moves the cursor into it.
            InvokeUpdate(true);
        }

        private void m_trackMap_SegmentsChanged(object sender, EventArgs e)
        {
            OnTrackMapSegmentsChanged();
        }

        /// <summary>
        /// A cursor moved on the map (by a click) moves the task cursor and selects its segment.
        /// </summary>
        private void m_cursorPosition_LocationChanged(object sender, EventArgs e)
        {
            // Skipped when the change came from UpdateCursorPosition or SelectRange, which already
            // know the time. Only a location set by other code writes the time back.
            if (!m_updatingCursorPosition)
            {
                m_updatingCursorPosition = true;
                MapLocationModel location = m_cursorPosition.Location;
                if (location != null)
                {
                    // If setting the time raises the task's cursor event at once,
                    // UpdateCursorPosition returns immediately because the flag is still set.
                    MapCursorTime = location.Time;
                    SelectSegmentFromLocation(location, false);
                }
                m_updatingCursorPosition = false;
            }
            // Raised even for changes made by this class, so bindings on CursorPosition refresh
            // every time.
            RaisePropertyChanged(() => CursorPosition);
        }

        private void SelectSegmentFromLocation(MapLocationModel location, bool inResponseToTaskCursorChange)
        {
            // Finds the last segment starting at or before the location's map distance; a location
            // before the first segment's start finds none.
            MapSegmentModel segment = m_segments.LastOrDefault(s => s.StartDistance <= location.Distance);
            // Does nothing when that segment is already the only one selected, so cursor moves
            // within a segment raise no selection events.
            if (segment != null && !(segment.IsSelected && SelectedSegments.Count() == 1))
                SelectRange(segment, segment, inResponseToTaskCursorChange);
        }

        /// <summary>
        /// Selects every segment from `from` through `to` in order and deselects the rest; the
        /// cursor moves to the start of the selection unless the selection follows the cursor.
        /// </summary>
        private void SelectRange(MapSegmentModel from, MapSegmentModel to, bool inResponseToTaskCursorChange)
        {
            // Selection starts at from and stops after to. When from equals to, one segment is
            // selected; a to placed before from selects from from to the end; a from not in the
            // collection selects nothing.
            bool selecting = false;
            foreach (MapSegmentModel segment in m_segments)
            {
                if (!selecting && segment == from)
                    selecting = true;
                segment.IsSelected = selecting;
                if (selecting && segment == to)
                    selecting = false;
            }

            // When called while the cursor is being placed, the cursor stays where it is.
            // Otherwise it goes to the first location of the first selected segment.
            if (!m_updatingCursorPosition)
            {
                m_updatingCursorPosition = true;
                MapSegmentModel firstSelected = m_segments.FirstOrDefault(s => s.IsSelected);
                if (firstSelected != null && firstSelected.Locations.Any())
                {
                    MapLocationModel start = firstSelected.Locations.Cast<MapLocationModel>().First();
                    MapCursorTime = start.Time;
                    m_cursorPosition.Location = start;
                }
                m_updatingCursorPosition = false;
            }

            // Both events fire on every call, even when the selection is unchanged.
            if (SelectedSegmentsChanged != null)
                SelectedSegmentsChanged(this, EventArgs.Empty);
            if (SelectedLocationsChanged != null)
                SelectedLocationsChanged(this, new SelectedLocationsChangedEventArgs(inResponseToTaskCursorChange));
        }

        /// <summary>
        /// Rebuilds locations, segments and markers: from the GPS channels when they have data,
        /// else from the distance channel along a usable track map, else the map stays empty.
        /// </summary>
        private void UpdateMap()
        {
            // Remembered so the change events fire when the collections empty out, but not when an
            // empty map stays empty.
            bool oldMarkers = m_markers.Any();
            bool oldSegments = m_segments.Any();

            m_segments.Clear();
            m_markers.Clear();
            // A new list rather than Clear, so a sequence handed out earlier through Locations
            // keeps its old contents.
            m_locations = new List<MapLocationModel>();
            m_length = 0;
            m_direction = MapDirection.Invalid;

            if (m_dataSelection != null && m_dataSelection.Outing != null && m_dataSelection.TimeRegion != null)
            {
                // GPS wins when both coordinates are available. Distance only has to be hooked
                // here; its values are checked inside GenerateUsingGPSData.
                if (m_latitude != null && m_longitude != null && m_distance != null &&
                    m_latitude.State == DataState.Available && m_longitude.State == DataState.Available)
                {
                    GenerateUsingGPSData();
                }
                else if (m_distance != null && m_distance.State == DataState.Available && m_trackMap != null)
                {
                    // There is no GPS to compute a direction from, so the track map's is taken.
                    // TrackMapValid then accepts any track map with segments, because the
                    // locations are still empty.
                    m_direction = m_trackMap.Direction;
                    if (TrackMapValid)
                        GenerateUsingTrackMapAndDistance();
                }

                // Runs even when nothing was generated, so IsClosed still follows the time
                // regions.
                DetermineIfClosed();
            }

            if (oldMarkers || m_markers.Any())
            {
                if (MarkersChanged != null)
                    MarkersChanged(this, EventArgs.Empty);
            }
            if (oldSegments || m_segments.Any())
            {
                if (SegmentsChanged != null)
                    SegmentsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One location per longitude sample over the lap (latitude and longitude in radians),
        /// where the distance has moved on; distances are scaled to GPSCircuitMap.MapLength.
        /// </summary>
        private void GenerateUsingGPSData()
        {
            TimeRegion region = m_dataSelection.TimeRegion;
            long start = region.Start;
            long end = region.End;

            double startDistance, endDistance;
            // A missing, NaN or non-increasing distance at either end leaves the map empty with
            // Length 0.
            if (!m_distance.GetValueAtOrNearestToTime(start, out startDistance) || double.IsNaN(startDistance) ||
                !m_distance.GetValueAtOrNearestToTime(end, out endDistance) || double.IsNaN(endDistance) || endDistance <= startDistance)
            {
                return;
            }
            m_length = endDistance - startDistance;

            List<MapLocationModel> locations = new List<MapLocationModel>();
            long time = start;
            double longitude = 0;
            double lastDistance = double.NegativeInfinity;
            // Walks the longitude channel's own samples; the other channels are read at or nearest
            // to each sample time.
            bool haveSample = m_longitude.GetValueAtOrNearestToTime(time, out longitude);
            while (haveSample && time <= end)
            {
                double latitude, distance;
                // Samples whose distance has not grown are skipped, so distance keeps growing
                // along the locations.
                if (!double.IsNaN(longitude) && m_latitude.GetValueAtOrNearestToTime(time, out latitude) && !double.IsNaN(latitude) &&
                    m_distance.GetValueAtOrNearestToTime(time, out distance) && !double.IsNaN(distance) && distance > lastDistance)
                {
                    double altitude = 0;
                    // A missing altitude or heading becomes 0 rather than dropping the sample.
                    // Heading is read with linear interpolation, the rest at or nearest to the
                    // time.
                    if (m_altitude == null || !m_altitude.GetValueAtOrNearestToTime(time, out altitude) || double.IsNaN(altitude))
                        altitude = 0;
                    double heading = 0;
                    if (m_heading == null || !m_heading.GetValueAtOrNearestToTime(time, InterpolationMode.Linear, out heading) || double.IsNaN(heading))
                        heading = 0;

                    // Example: start 1000 and end 5000 give Length 4000, so distance 3000 becomes
                    // 2000 × MapLength / 4000, half of MapLength.
                    double mapDistance = Math.Min((distance - startDistance) * GPSCircuitMap.MapLength / m_length, GPSCircuitMap.MapLength);
                    // Channel angles are in radians; the locations hold degrees, which HitTest
                    // works in.
                    locations.Add(new MapLocationModel(time, mapDistance, latitude * 180 / Math.PI, longitude * 180 / Math.PI, altitude, heading * 180 / Math.PI));
                    lastDistance = distance;
                }

                haveSample = m_longitude.GetNextValue(ref time, ref longitude);
            }

            m_locations = locations;
        }

        /// <summary>
        /// Lays each distance sample of the lap along the track map, interpolating between its
        /// points.
        /// </summary>
        private void GenerateUsingTrackMapAndDistance()
        {
            TimeRegion region = m_dataSelection.TimeRegion;
            long start = region.Start;
            long end = region.End;

            double startDistance, endDistance;
            if (!m_distance.GetValueAtOrNearestToTime(start, out startDistance) || double.IsNaN(startDistance) ||
                !m_distance.GetValueAtOrNearestToTime(end, out endDistance) || double.IsNaN(endDistance) || endDistance <= startDistance)
            {
                return;
            }
            m_length = endDistance - startDistance;

            List<MapLocationModel> trackMapLocations = m_trackMap.Locations.ToList();
            List<MapLocationModel> locations = new List<MapLocationModel>();
            // Kept across samples, so the track map is scanned forward only once. This works
            // because map distance does not fall between added samples.
            int lastIndex = 0;
            long time = start;
            double distance = startDistance;
            double lastDistance = double.NegativeInfinity;
            do
            {
                if (distance > lastDistance)
                {
                    double mapDistance = Math.Min((distance - startDistance) * GPSCircuitMap.MapLength / m_length, GPSCircuitMap.MapLength);
                    for (; lastIndex < trackMapLocations.Count; lastIndex++)
                    {
                        MapLocationModel current = trackMapLocations[lastIndex];
                        if (current.Distance >= mapDistance)
                        {
                            MapLocationModel location = current;
                            // An exact hit, or the first track map point, is used as is. Otherwise
                            // the point is interpolated: neighbours at 100 and 200 with map
                            // distance 150 give fraction 0.5.
                            if (lastIndex > 0 && current.Distance > mapDistance)
                            {
                                MapLocationModel previous = trackMapLocations[lastIndex - 1];
                                location = MapLocationModel.Interpolate(previous, current, (mapDistance - previous.Distance) / (current.Distance - previous.Distance));
                            }
                            locations.Add(new MapLocationModel(time, mapDistance, location.Latitude, location.Longitude, location.Altitude, location.Heading));
                            break;
                        }
                    }
                    // Reaching the end of the track map ends the walk, so later samples get no
                    // location.
                    if (lastIndex == trackMapLocations.Count)
                        break;
                    lastDistance = distance;
                }
            }
            while (m_distance.GetNextValue(ref time, ref distance) && time <= end);

            m_locations = locations;
        }

        /// <summary>
        /// A lap is taken to be closed when it is the only time region or an inner one of three or
        /// more, and its ends are within ClosedMapThreshold metres of each other.
        /// </summary>
        private void DetermineIfClosed()
        {
            TimeRegions regions = m_dataSelection.TimeRegions;
            // Example: a single region qualifies; of two, neither does; of five, only the second,
            // third and fourth do. Null regions qualify too.
            bool closed = regions == null || regions.Count <= 1 ||
                          (regions.Count >= 3 && m_dataSelection.TimeRegion != regions.First() && m_dataSelection.TimeRegion != regions.Last());

            if (m_locations.Any())
            {
                // The lap's ends must also lie within the threshold.
                IsClosed = closed && m_locations.First().GetDistanceTo(m_locations.Last()) <= s_closedMapThreshold;
                // Segments and markers are only built when there are locations.
                UpdateSegmentsAndMarkers();
            }
            else
            {
                IsClosed = closed;
            }
        }

        private void UpdateSegmentsAndMarkers()
        {
            // Converts the minimum from metres to map distance: 50 with Length 4000 gives 50 ×
            // MapLength / 4000.
            double mapDistanceMinimumCornerLength = m_mapSettings.MinimumCornerLength * GPSCircuitMap.MapLength / m_length;
            List<MapModelSegment> segments;
            if (TrackMapValid)
            {
                segments = GenerateSegmentsFromTrackMap(m_locations);
                // The track map's own marker objects are shown; no markers are added when the
                // segments come from corner radii.
                foreach (MapMarkerModel marker in m_trackMap.Markers)
                    m_markers.Add(marker);
            }
            else
            {
                segments = GenerateSegments(m_locations, mapDistanceMinimumCornerLength);
            }
            OnGeneratedSegments(m_locations);

            string cornerName = ToolboxAssets.Name_Corner;
            string straightName = ToolboxAssets.Name_Straight;
            int cornerNumber = 1;
            foreach (MapModelSegment segment in segments)
            {
                MapSegmentType type;
                string name;
                if (segment.Type != MapModelSegmentType.Straight)
                {
                    type = MapSegmentType.Corner;
                    // The numbers count every corner, named or not. The sequence straight, corner,
                    // straight, corner, straight gives the straight name with "#-1", corner 1,
                    // "1-2", corner 2, "2-#".
                    name = segment.Name ?? cornerName + " " + cornerNumber;
                    cornerNumber++;
                }
                else
                {
                    type = MapSegmentType.Straight;
                    // A straight is named after the corners either side; "#" stands for a missing
                    // one.
                    if (cornerNumber == 1)
                        name = segment.Name ?? straightName + " #-" + cornerNumber;
                    else if (segment != segments.Last())
                        name = segment.Name ?? straightName + " " + (cornerNumber - 1) + "-" + cornerNumber;
                    else
                        name = segment.Name ?? straightName + " " + (cornerNumber - 1) + "-#";
                }

                LocationCollection segmentLocations = new LocationCollection();
                // Both end indexes are included, so neighbouring segments share their boundary
                // location. The Count check stops indexes that run past the list.
                for (int index = segment.StartIndex; index <= segment.EndIndex && index < m_locations.Count; index++)
                    segmentLocations.Add(m_locations[index]);
                m_segments.Add(new MapSegmentModel(this, type, name, segmentLocations));
            }
        }

        /// <summary>
        /// Cuts the lap where each track map segment ends, at the location whose map distance
        /// matches that end best.
        /// </summary>
        private List<MapModelSegment> GenerateSegmentsFromTrackMap(List<MapLocationModel> locations)
        {
            List<MapModelSegment> segments = new List<MapModelSegment>();
            using (MapDistanceMaths maths = new MapDistanceMaths(m_mapSettings))
            {
                // Each match call gets the previous match's index and map distance; when there is
                // no match, the previous distance is kept.
                maths.UpdateMap(locations, m_length);
                double mapDistance = 0;
                int endIndex = 0;
                int previousEndIndex = 0;
                foreach (MapSegmentModel trackMapSegment in m_trackMap.Segments)
                {
                    foreach (MapLocationModel trackMapLocation in trackMapSegment.Locations.Cast<MapLocationModel>())
                    {
                        maths.CurrentLocation = trackMapLocation;
                        double? bestMatch = maths.GetBestMatchMapDistance(endIndex, mapDistance, out endIndex);
                        if (bestMatch.HasValue)
                            mapDistance = bestMatch.Value;
                    }

                    // Every track map corner becomes Left here; later code only uses the straight
                    // or not-straight distinction.
                    MapModelSegmentType type = trackMapSegment.Type == MapSegmentType.Straight ? MapModelSegmentType.Straight : MapModelSegmentType.Left;
                    // A track map segment whose end does not move past the previous one is
                    // dropped, and the next segment starts from the same index.
                    if (endIndex > previousEndIndex)
                    {
                        MapModelSegment segment = new MapModelSegment(previousEndIndex, endIndex, locations[previousEndIndex].Time, locations[endIndex].Time,
                            locations[previousEndIndex].Distance, locations[endIndex].Distance, type);
                        // A track map name replaces the generated one in UpdateSegmentsAndMarkers.
                        if (!string.IsNullOrEmpty(trackMapSegment.Name))
                            segment.Name = trackMapSegment.Name;
                        segments.Add(segment);
                        previousEndIndex = endIndex;
                    }
                }

                // The last segment reaches the end of the lap.
                if (segments.Any() && previousEndIndex != locations.Count - 1)
                {
                    // Extends the last kept segment to the final location.
                    MapModelSegment last = segments.Last();
                    last.EndIndex = locations.Count - 1;
                    last.EndTime = locations.Last().Time;
                    last.EndDistance = locations.Last().Distance;
                }
            }
            return segments;
        }

        /// <summary>
        /// Radius above the threshold is straight, positive left, negative right. Runs of one type
        /// are merged; a corner resuming within MinimumStraightDuration of the last one of the
        /// same type continues it.
        /// </summary>
        private void GenerateCorners(long time, double distance, int index, double cornerRadius, ref MapModelSegment previousCorner, ref MapModelSegment currentCorner, List<MapModelSegment> corners)
        {
            MapModelSegmentType type;
            // Example with threshold 100: radius 50 is Left, -50 is Right, and 150 or infinity is
            // Straight.
            if (Math.Abs(cornerRadius) > m_mapSettings.CornerRadiusThreshold)
                type = MapModelSegmentType.Straight;
            else if (cornerRadius >= 0)
                type = MapModelSegmentType.Left;
            else
                type = MapModelSegmentType.Right;

            // A run of one type only moves the current corner's end. Straight samples never open a
            // corner, so currentCorner stays null during a straight.
            if (currentCorner != null && currentCorner.Type == type)
            {
                currentCorner.EndIndex = index;
                currentCorner.EndTime = time;
                currentCorner.EndDistance = distance;
                return;
            }

            if (currentCorner != null)
            {
                // The corner that just ended stays as previousCorner, so a corner starting soon
                // after can join it.
                previousCorner = currentCorner;
                currentCorner = null;
            }

            if (type != MapModelSegmentType.Straight)
            {
                // Example with a one-second minimum straight duration: a left corner resuming half
                // a second after the last left corner extends it. A right corner in that time
                // starts at that corner's end, leaving no straight between them. After a second or
                // more, a corner starts at its own sample.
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
                    currentCorner.StartDistance = previousCorner.EndDistance;
                    previousCorner = null;
                }
                // Added when opened; later samples extend it in place through the reference.
                corners.Add(currentCorner);
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Mutable because corner generation and the segment passes stretch segments after they are
        /// created. Indexes are inclusive positions in the locations list, and distances are map
        /// distances.
        /// </summary>
        [DebuggerDisplay("{Type}: {Name} ({StartIndex} -> {EndIndex})")]
        protected class MapModelSegment
        {
            public MapModelSegment(int startIndex, int endIndex, long startTime, long endTime, double startDistance, double endDistance, MapModelSegmentType type)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;
                StartTime = startTime;
                EndTime = endTime;
                StartDistance = startDistance;
                EndDistance = endDistance;
                Type = type;
            }

            public string Name { get; set; }
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
            public long StartTime { get; set; }
            public long EndTime { get; set; }
            public double StartDistance { get; set; }
            public double EndDistance { get; set; }
            public MapModelSegmentType Type { get; private set; }

            public TimeSpan Duration
            {
                get { return TimeSpan.FromTicks(EndTime - StartTime); }
            }

            public double Length
            {
                get { return EndDistance - StartDistance; }
            }
        }

        /// <summary>
        /// Left and Right only come from corner radii; track map corners are all Left.
        /// </summary>
        protected enum MapModelSegmentType
        {
            Straight,
            Left,
            Right
        }

        #endregion

        #region Fields

        /// <summary>
        /// The ends of a closed lap are at most this far apart, in metres.
        /// </summary>
        private const double s_closedMapThreshold = 25;

        /// <summary>
        /// Aliases handed to the resolver, not channel names.
        /// </summary>
        private const string s_latitudeAlias = "Latitude";
        private const string s_longitudeAlias = "Longitude";
        private const string s_altitudeAlias = "Altitude";
        private const string s_headingAlias = "Heading";
        private const string s_distanceAlias = "Distance";
        private const string s_lateralGAlias = "Lateral G";
        private const string s_speedAlias = "Speed";

        private readonly IComparisonTaskSource m_taskSource;
        private readonly ChannelAliasResolver m_channelAliasResolver;
        private readonly IMapSettings m_mapSettings;
        private readonly ITimeRegionsModel m_timeRegions;
        private readonly MapCursorPositionModel m_cursorPosition;
        private readonly ObservableCollection<MapMarkerModel> m_markers = new ObservableCollection<MapMarkerModel>();
        private readonly ObservableCollection<MapSegmentModel> m_segments = new ObservableCollection<MapSegmentModel>();
        /// <summary>
        /// Replaced, not cleared, on each rebuild.
        /// </summary>
        private List<MapLocationModel> m_locations = new List<MapLocationModel>();
        private ITrackMapModel m_trackMap;
        private DataSelection m_dataSelection;
        private Channel m_latitude;
        private Channel m_longitude;
        private Channel m_altitude;
        private Channel m_heading;
        private Channel m_distance;
        private Channel m_lateralG;
        private Channel m_speed;
        private double m_length;
        private bool m_isClosed;
        /// <summary>
        /// Invalid means not yet computed for the current locations.
        /// </summary>
        private MapDirection m_direction = MapDirection.Invalid;
        /// <summary>
        /// Set while this class itself moves the cursor or the task cursor, so their change
        /// handlers do not bounce the change back.
        /// </summary>
        private bool m_updatingCursorPosition;
        /// <summary>
        /// True from posting a rebuild until it runs.
        /// </summary>
        private bool m_updateInvoked;
        /// <summary>
        /// Whether the pending rebuild should also place the cursor.
        /// </summary>
        private bool m_updateCursor;
        private bool m_isDisposed;

        #endregion
    }
}
