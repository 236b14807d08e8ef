/*
 * Drives the map for the task's current data selection and, when a datum map with segments exists,
 * splits this map at the current-time equivalents of the datum segment ends that the task source
 * supplies. The constructor subscribes to the datum map's SegmentsChanged and the datum
 * selection's Terminating events, and Dispose or the terminating handler undoes them. A corrected
 * distance channel from the datum selection is hooked only while the track map is not valid and
 * the datum map has segments. Until that channel is present, AllChannelsAvailable holds segment
 * generation back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using DordaVio;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    public class CurrentMapModel : MapModel, ICurrentMapModel
    {
        #region Constructors

        public CurrentMapModel(IComparisonTaskSource taskSource, ChannelAliasResolver channelAliasResolver, IMapSettings mapSettings,
            ITimeRegionsModel timeRegions, ITrackMapModel trackMap, IDatumMapModel datumMap)
            : base(taskSource, channelAliasResolver, taskSource.CurrentDataSelection, mapSettings, timeRegions, trackMap)
        {
            PointMatches = new ObservableCollection<MapSegmentModel>();
            m_datumMap = datumMap;
            if (m_datumMap != null)
            {
                m_datumMap.SegmentsChanged += m_datumMap_SegmentsChanged;
            }
            // Must follow the assignment of m_datumMap: the corrected distance hookup checks
            // DatumMapValid, which reads that field, and would otherwise never hook the channel at
            // construction.
            HookupDatumDataSelection();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_datumMap != null)
                {
                    m_datumMap.SegmentsChanged -= m_datumMap_SegmentsChanged;
                    m_datumMap = null;
                }
                // Also releases the corrected distance channel, which was hooked on the datum
                // selection.
                CleanupDatumDataSelection();
            }

            base.Dispose(disposing); 
        }

        #endregion

        #region Public Properties

        public ObservableCollection<MapSegmentModel> PointMatches { get; protected set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// True only when a datum map was given, has not been disposed, and has at least one
        /// segment.
        /// </summary>
        private bool DatumMapValid
        {
            get
            {
                return m_datumMap != null && m_datumMap.Segments.Any();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Re-evaluates whether the corrected distance channel is needed before the base handles
        /// the new track segments, since a valid track map makes that channel unnecessary.
        /// </summary>
        protected override void OnTrackMapSegmentsChanged()
        {
            OnSourceMapValidityChanged();
            base.OnTrackMapSegmentsChanged();
        }

        #endregion

        #region Private Event Handers

        /// <summary>
        /// A change in datum segments can switch the corrected distance channel on or off, so its
        /// hookup is re-evaluated before any refresh.
        /// </summary>
        void m_datumMap_SegmentsChanged(object sender, EventArgs e)
        {
            OnSourceMapValidityChanged();

            // Update the cursor if we are currently using this control to hold the cursor position.
            if (!TrackMapValid)
            {
                InvokeUpdate(false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps the channel in step with the two validity flags. It is released when the track map
        /// is valid or the datum map has no segments. It is hooked when neither holds and it is not
        /// hooked yet, and otherwise left alone.
        /// </summary>
        private void OnSourceMapValidityChanged()
        {
            // Remove Datum corrected distance if track map is valid or datum map is not.
            if (TrackMapValid || !DatumMapValid)
            {
                CleanupDatumCorrectedDistance();
            }
            else if (m_datumCorrectedDistance == null)
            {
                HookupDatumCorrectedDistance();
            }
        }

        /// <summary>
        /// A null datum selection leaves nothing subscribed and no channel hooked.
        /// </summary>
        private void HookupDatumDataSelection()
        {
            m_datumDataSelection = TaskSource.DatumDataSelection;
            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.Terminating += m_datumDataSelection_Terminating;
    
                // Hook up corrected distance if required.
                HookupDatumCorrectedDistance();
            }
        }

        /// <summary>
        /// Releases the channel before dropping the selection it belongs to; a second call does
        /// nothing because the field is nulled.
        /// </summary>
        private void CleanupDatumDataSelection()
        {
            // Clean up old data selection
            if (m_datumDataSelection != null)
            {
                CleanupDatumCorrectedDistance();
                m_datumDataSelection.Terminating -= m_datumDataSelection_Terminating;
                m_datumDataSelection = null;
            }
        }

        private void m_datumDataSelection_Terminating(object sender, EventArgs e)
        {
            CleanupDatumDataSelection();
        }

        /// <summary>
        /// Hooks only when the datum map is in use, no channel is held yet and an alias resolver
        /// exists. If the alias does not resolve, nothing is hooked, and OnChannelAliasesChanged
        /// can hook the channel later when the alias arrives.
        /// </summary>
        private void HookupDatumCorrectedDistance()
        {
            if (!TrackMapValid && DatumMapValid && m_datumCorrectedDistance == null && ChannelAliasResolver != null)
            {
                var channelDisplayProperties = ChannelAliasResolver.Resolve(s_correctedDistanceChannelAlias);
                if (channelDisplayProperties != null)
                {
                    HookupChannel(m_datumDataSelection, channelDisplayProperties, ref m_datumCorrectedDistance);
                }
            }
        }

        private void CleanupDatumCorrectedDistance()
        {
            CleanupChannel(ref m_datumCorrectedDistance);
        }

        #endregion

        #region Overrides

        protected override bool AllChannelsAvailable 
        { 
            get
            {
                // While a datum map is in use (it has segments and the track map is not valid),
                // segment generation waits until the datum corrected distance channel is present.
                return base.AllChannelsAvailable && // We know we have all required channels. 
                    (TrackMapValid || !DatumMapValid || m_datumCorrectedDistance != null); // We don't care about datum corrected distance or we have it.
            }
        }

        /// <summary>
        /// Converts between absolute map time and the task's relative current cursor: with a region
        /// start of 1000, a CurrentCursorTime of 250 reads as 1250, and setting 1300 stores 300.
        /// </summary>
        protected override long MapCursorTime
        {
            get
            {
                return DataSelection.TimeRegion.Start + (TaskSource != null ? TaskSource.CurrentCursorTime : 0);
            }
            set
            {
                TaskSource.CurrentCursorTime = value - DataSelection.TimeRegion.Start;
            }
        }

        /// <summary>
        /// With datum segments present, mapDistanceMinimumCornerLength is not used and one segment
        /// is produced per datum segment, in datum order; otherwise the base algorithm runs. The
        /// locations list is modified in place when a segment end falls between samples.
        /// </summary>
        protected override List<MapModel.MapModelSegment> GenerateSegments(List<MapLocationModel> locations, double mapDistanceMinimumCornerLength)
        {
            List<MapModel.MapModelSegment> modelSegments = null;

            if (DatumMapValid)
            {
                // If we have a datum map we will synchronise on segments from the datum map.
                modelSegments = new List<MapModel.MapModelSegment>();
                IComparisonTaskSource taskSource = TaskSource;
                // The first segment starts at the selection start time, at distance 0 and at index
                // 0, not at the first sample's own time and distance.
                long currentStartTime = DataSelection.StartTime;
                long datumStartTime = taskSource.DatumDataSelection.StartTime;
                long currentStart = currentStartTime;
                double currentStartDistance = 0;
                int previousEndIndex = 0;
                foreach (var datumSegment in m_datumMap.Segments)
                {
                    // Determine the current end time.
                    long currentEndTime = currentStartTime + taskSource.GetCurrentCursorTimeMatchingDistanceAtDatumCursorTime(datumSegment.Region.End - datumStartTime);

                    // Example: with a datum start of 5000 and a datum segment ending at 7000, the
                    // relative time 2000 is mapped by the task source to a relative current time,
                    // say 2100. With a current start of 10000, the end is 12100, and the last
                    // sample in list order whose time is at or before it is taken.
                    MapLocationModel currentEndLocation = locations.LastOrDefault(l => l.Time <= currentEndTime);
                    int currentEndIndex;
                    if (currentEndLocation != null)
                    {
                        currentEndIndex = locations.IndexOf(currentEndLocation);
                        // A sample is interpolated only when a later sample exists and the found
                        // one lies strictly before the end time, so the factor stays above 0:
                        // samples at 12000 and 12200 with an end at 12100 give 0.5.
                        if (currentEndIndex < locations.Count - 1 && currentEndLocation.Time < currentEndTime)
                        {
                            // Interpolate location for end.
                            MapLocationModel nextEndLocation = locations[currentEndIndex + 1];
                            double interpolationFac = (double)(currentEndTime - currentEndLocation.Time) / (nextEndLocation.Time - currentEndLocation.Time);
                            MapLocationModel interpolatedEndLocation = MapLocationModel.Interpolate(currentEndLocation, nextEndLocation, interpolationFac);
                            // The inserted sample shifts every later index by one and stays in the
                            // caller's list, so later segments and the returned indices refer to
                            // the enlarged list.
                            locations.Insert(currentEndIndex + 1, interpolatedEndLocation);
                            currentEndLocation = interpolatedEndLocation;
                            ++currentEndIndex;
                        }
                    }
                    else
                    {
                        // End of map reached.
                        currentEndIndex = locations.Count - 1;
                        // Throws if locations is empty, as Last does on an empty sequence.
                        currentEndLocation = locations.Last();
                    }

                    MapModel.MapModelSegmentType type;
                    // Datum Corner segments become Left and Straight segments stay Straight; any
                    // other value throws UnexpectedEnumValueException.
                    switch (datumSegment.Type)
                    {
                        case DordaVio.DataAnalysis.MapSegmentType.Corner:
                            type = MapModel.MapModelSegmentType.Left;
                            break;
                        case DordaVio.DataAnalysis.MapSegmentType.Straight:
                            type = MapModel.MapModelSegmentType.Straight;
                            break;
                        default:
                            throw new UnexpectedEnumValueException("segment.Type", (int)datumSegment.Type, typeof(DordaVio.DataAnalysis.MapSegmentType));
                    }

                    // Each segment starts at the previous end's index, time and distance, so
                    // neighbouring segments share their boundary sample and leave no gaps.
                    modelSegments.Add(new MapModel.MapModelSegment(previousEndIndex, currentEndIndex, currentStart, currentEndLocation.Time, currentStartDistance, currentEndLocation.Distance, type));
                    previousEndIndex = currentEndIndex;
                    currentStart = currentEndLocation.Time;
                    currentStartDistance = currentEndLocation.Distance;
                }
            }
            else
            {
                modelSegments = base.GenerateSegments(locations, mapDistanceMinimumCornerLength);
            }

            return modelSegments;
        }

        /// <summary>
        /// When the corrected distance alias changes while the datum map is in use, the channel is
        /// hooked with the newly resolved item and the map is refreshed.
        /// </summary>
        protected override void OnChannelAliasesChanged(AliasChangedEventArgs<ChannelDisplayProperties> e)
        {
            base.OnChannelAliasesChanged(e);
            

            if (e.Alias == s_correctedDistanceChannelAlias
                && !TrackMapValid && DatumMapValid)
            {
                HookupChannel(m_datumDataSelection, e.Item, ref m_datumCorrectedDistance);
                InvokeUpdate(false);
            }
        }

        /// <summary>
        /// Dropping the corrected distance reference makes AllChannelsAvailable false again while
        /// the datum map is in use, so segment generation waits until the channel is hooked again.
        /// </summary>
        protected override void OnChannelTerminating(object sender, EventArgs e)
        {
            base.OnChannelTerminating(sender, e);
            if (sender == m_datumCorrectedDistance)
            {
                CleanupChannel(ref m_datumCorrectedDistance);
            }
        }

        /// <summary>
        /// The empty body replaces the base handling, so nothing extra runs after segment
        /// generation for this model.
        /// </summary>
        protected override void OnGeneratedSegments(IEnumerable<MapLocationModel> locations)
        {
        }

        /// <summary>
        /// Calls to this method are compiled only when the GENERATEPOINTMATCHES symbol is defined.
        /// The method pairs each current location with a datum location at the datum time the task
        /// source matches, and it collects runs of matched locations into Matches segments in
        /// PointMatches.
        /// </summary>
        [Conditional("GENERATEPOINTMATCHES")]
        private void GeneratePointMatches(IEnumerable<MapLocationModel> locations)
        {
            PointMatches.Clear();

            if (locations == null || !locations.Any())
                return; // All done.

            // We will remember locatons to the datum map that are in proximity to the current map.
            // This will be recorded for convenient colouring/selection etc.
            // In this section we create a map segment out of these points.
            LocationCollection locationCollectionTemp = null;
            List<MapSegmentModel> matches = new List<MapSegmentModel>();
            List<MapLocationModel> datumLocations = m_datumMap.Locations.ToList();

            IComparisonTaskSource taskSource = TaskSource;
            long currentStartTime = DataSelection.StartTime;
            long datumStartTime = taskSource.DatumDataSelection.StartTime;
            foreach (var currentLocation in locations)
            {
                // Map current location to datum location space.
                double datumTime = taskSource.GetDatumCursorTimeMatchingDistanceAtCurrentCursorTime(currentLocation.Time - currentStartTime);
                datumTime += datumStartTime; // Adjust this time to an absolute value.

                // Find the first datum point in time.
                // We use this to interpolate a point in distance so that the datum and current maps are in distance space.
                MapLocationModel firstDatumLocation = datumLocations.LastOrDefault(loc => loc.Time <= datumTime);
                if (firstDatumLocation != null)
                {
                    // A datum sample exactly at the mapped time is used as it is; one before that
                    // time is interpolated by time toward the next sample, unless it is the last
                    // sample.
                    if (firstDatumLocation.Time < datumTime)
                    {
                        var firstDatumLocationIndex = datumLocations.IndexOf(firstDatumLocation);
                        if (firstDatumLocationIndex < datumLocations.Count - 1)
                        {
                            var secondDatumLocation = datumLocations[firstDatumLocationIndex + 1];
                            double secondDatumLocationDistance = secondDatumLocation.Time;

                            // Interpolate the datum point to a time equivalent to the current distance, 
                            double proportion = (datumTime - firstDatumLocation.Time) / (secondDatumLocationDistance - firstDatumLocation.Time);
                            MapLocationModel interpolation = MapLocationModel.Interpolate(firstDatumLocation, secondDatumLocation, proportion);
                            firstDatumLocation = interpolation;
                        }
                    }

                    // Each match adds current, datum, current, so the polyline runs out to the
                    // datum point and back before moving on to the next current location.
                    if (locationCollectionTemp == null)
                        locationCollectionTemp = new LocationCollection();
                    locationCollectionTemp.Add(currentLocation);
                    locationCollectionTemp.Add(firstDatumLocation);
                    locationCollectionTemp.Add(currentLocation);
                }
                else if (locationCollectionTemp != null)
                {
                    // A current location with no datum sample at or before its mapped time ends
                    // the run, so unmatched stretches split the matches into separate segments.
                    matches.Add(new MapSegmentModel(this, DordaVio.DataAnalysis.MapSegmentType.Straight, "Matches", locationCollectionTemp));
                    locationCollectionTemp = null;
                }
            }

            if (locationCollectionTemp != null)
            {
                // Part of map is not overlapping.
                matches.Add(new MapSegmentModel(this, DordaVio.DataAnalysis.MapSegmentType.Straight, "Matches", locationCollectionTemp));
                locationCollectionTemp = null;
            }

            foreach (var mapSegmentModel in matches)
            {
                PointMatches.Add(mapSegmentModel);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Used both to resolve the channel and to recognise its alias in change events.
        /// </summary>
        private readonly string s_correctedDistanceChannelAlias = "Corrected Distance";
        private IMapModel m_datumMap;
        private DataSelection m_datumDataSelection;
        /// <summary>
        /// Null whenever the channel is not hooked; while the datum map is in use, its presence
        /// gates AllChannelsAvailable.
        /// </summary>
        private Channel m_datumCorrectedDistance;

        #endregion
    }
}
