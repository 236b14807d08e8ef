/*
 * Extension methods that turn an IMapModel into a Track. Markers and segments are copied into the
 * track's own types, closed maps become Closed tracks and the rest FlyingLap, and the direction is
 * converted with ToTrackDirection. Segment points are converted with the map length passed in, but
 * marker points are converted without it.
 */
using Qualefen.Toolbox.Tracks;
using DordaVio;
using System;
using System.Collections.Generic;
using Microsoft.Maps.MapControl.WPF;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.Models
{
    public static class IMapModelExtensions
    {
        public static Track ToTrack(this IMapModel mapModel, string name)
        {
            if (mapModel == null)
            {
                throw new ArgumentNullException("mapModel");
            }
            var markers = mapModel.ToTrackMarkers();
            var segments = mapModel.ToTrackSegments();
            var track = new Track(name, mapModel.IsClosed ? TrackType.Closed : TrackType.FlyingLap, mapModel.Direction.ToTrackDirection(), mapModel.Length, markers, segments);
            // Only Closed tracks get AutoClose; FlyingLap tracks are returned as built.
            if (track.Type == TrackType.Closed)
            {
                track.AutoClose();
            }
            return track;
        }

        public static IEnumerable<TrackMarker> ToTrackMarkers(this IMapModel mapModel)
        {
            var markers = new List<TrackMarker>();
            foreach (var marker in mapModel.Markers)
            {
                var trackMarker = new TrackMarker();
                trackMarker.Type = marker.Type.ToTrackMarkerType();
                trackMarker.Start = marker.Start.GetTrackPoint();
                trackMarker.End = marker.End.GetTrackPoint();
                markers.Add(trackMarker);
            }
            return markers;
        }

        public static IEnumerable<TrackSegment> ToTrackSegments(this IMapModel mapModel)
        {
            // The length is read once and passed to every point conversion in every segment.
            var trackLength = mapModel.Length;
            var segments = new List<TrackSegment>();
            foreach (var segment in mapModel.Segments)
            {
                var modelSegment = new TrackSegment();
                // Only Corner becomes a Corner; every other map segment type, whether known now
                // or added later, becomes a Straight.
                modelSegment.Type = segment.Type == DordaVio.DataAnalysis.MapSegmentType.Corner ? TrackSegmentType.Corner : TrackSegmentType.Straight;
                modelSegment.Name = segment.Name;
                // The explicit loop type casts each location, so an element that is not a
                // MapLocationModel throws InvalidCastException.
                foreach (MapLocationModel location in segment.Locations)
                {
                    modelSegment.Points.Add(location.GetTrackPoint(trackLength));
                }
                segments.Add(modelSegment);
            }
            return segments;
        }
    }
}
