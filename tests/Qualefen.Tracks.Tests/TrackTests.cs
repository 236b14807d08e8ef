/*
 * Tests the track geometry of a loop parsed from the shared GPX text through GpxTrackTests.Parse.
 * They cover finding where a line crosses the track, splitting and merging segments, cutting the
 * track at a start crossing, and reversing its direction. Each test parses a fresh track, so the
 * changes one test makes to segments, distances or markers never reach another.
 */
using System;
using System.Linq;
using Qualefen.Toolbox.Tracks;
using Xunit;

namespace Qualefen.Tracks.Tests
{
    public class TrackTests
    {
        [Fact]
        public void TheStartFinishLineCrossesTheStraightOnce()
        {
            Track track = GpxTrackTests.Parse(GpxTrackTests.LoopGpx);
            var marker = track.Markers.Single();

            // The marker's start and end form the line. The test expects the crossing on the first
            // segment, after its point 0, at 51.0, -0.9995. Its distance is half of point 1's
            // distance, so the crossing sits halfway along that first step.
            var crossing = TrackIntersectionPoint.CalculateIntersection(track.Segments, marker.Start.Latitude, marker.Start.Longitude, marker.End.Latitude, marker.End.Longitude);

            Assert.Same(track.Segments.First(), crossing.Segment);
            Assert.Equal(0, crossing.IndexOfPointBeforeIntersectionInSegment);
            Assert.Equal(51.0, crossing.Latitude, 6);
            Assert.Equal(-0.9995, crossing.Longitude, 6);
            var firstStep = track.Segments.First().Points[1].Distance.Value;
            Assert.Equal(firstStep / 2, crossing.Distance.Value, 3);
        }

        [Fact]
        public void ALineCrossingTheTrackTwiceGivesNoIntersection()
        {
            Track track = GpxTrackTests.Parse(GpxTrackTests.LoopGpx);

            // This line, from 50.9995 to 51.0015 along longitude -0.9995, is expected to give null
            // rather than one of its crossings.
            Assert.Null(TrackIntersectionPoint.CalculateIntersection(track.Segments, 50.9995, -0.9995, 51.0015, -0.9995));
        }

        [Fact]
        public void SplitThenMergeGivesBackTheSegment()
        {
            Track track = GpxTrackTests.Parse(GpxTrackTests.LoopGpx);
            TrackSegment corner = track.Segments.Last();
            // The coordinates are copied into tuples before the split because the split changes
            // corner's Points, and the original sequence is needed for the later comparisons.
            var points = corner.Points.Select(p => Tuple.Create(p.Latitude, p.Longitude)).ToList();

            // A new segment named "Corner 1" goes in before corner, holding points 0 to 2, and
            // corner keeps points 2 onward. The point at the split index is shared by both, as the
            // Take(3) and Skip(2) checks show.
            track.SplitSegmentAt(corner, 2);

            Assert.Equal(3, track.Segments.Count());
            TrackSegment first = track.Segments.ElementAt(1);
            Assert.Equal("Corner 1", first.Name);
            Assert.Equal(points.Take(3), first.Points.Select(p => Tuple.Create(p.Latitude, p.Longitude)));
            Assert.Equal(points.Skip(2), corner.Points.Select(p => Tuple.Create(p.Latitude, p.Longitude)));

            // Joining segment 1 with the one after it gives back the original points with the
            // shared point only once. The repeat call throws because index 1 is now the last
            // segment, with nothing after it to join.
            track.MergeSegments(1, 1);

            Assert.Equal(2, track.Segments.Count());
            Assert.Equal(points, track.Segments.Last().Points.Select(p => Tuple.Create(p.Latitude, p.Longitude)));
            Assert.Throws<ArgumentOutOfRangeException>(() => track.MergeSegments(1, 1));
        }

        [Fact]
        public void MergingTwoFollowingSegmentsGivesBackTheSegment()
        {
            Track track = GpxTrackTests.Parse(GpxTrackTests.LoopGpx);
            TrackSegment corner = track.Segments.Last();
            var points = corner.Points.Select(p => Tuple.Create(p.Latitude, p.Longitude)).ToList();
            track.SplitSegmentAt(corner, 2);
            // Splitting corner again at 1 cuts off corner's points 0 and 1 (originally 2 and 3),
            // giving four segments. MergeSegments(1, 2) then joins segment 1 with the two after
            // it.
            track.SplitSegmentAt(corner, 1);
            Assert.Equal(4, track.Segments.Count());

            track.MergeSegments(1, 2);

            Assert.Equal(2, track.Segments.Count());
            Assert.Equal(points, track.Segments.Last().Points.Select(p => Tuple.Create(p.Latitude, p.Longitude)));
        }

        [Fact]
        public void SplittingAtAStartLineDropsWhatWentBeforeAndRestartsTheDistance()
        {
            Track track = GpxTrackTests.Parse(GpxTrackTests.LoopGpx);
            // This line is expected to cut the last segment. Splitting there as a Start marker
            // leaves a single segment whose first point is the crossing itself, at 51.001,
            // -0.9985, with its distance reset to 0.
            var crossing = TrackIntersectionPoint.CalculateIntersection(track.Segments, 51.0005, -0.9985, 51.0015, -0.9985);
            Assert.Same(track.Segments.Last(), crossing.Segment);

            track.SplitTrackAtMarker(TrackMarkerType.Start, crossing);

            var first = track.Segments.First().Points.First();
            Assert.Equal(0.0, first.Distance);
            Assert.Equal(51.001, first.Latitude, 6);
            Assert.Equal(-0.9985, first.Longitude, 6);
            Assert.Single(track.Segments);
        }

        [Fact]
        public void ReverseRunsTheTrackTheOtherWay()
        {
            Track track = GpxTrackTests.Parse(GpxTrackTests.LoopGpx);
            // The point object and its distance and heading are kept from before Reverse. Index 3
            // of the last segment is expected to land at index 1 of the new first segment, which
            // implies that segment holds five points.
            var lastBefore = track.Segments.Last().Points[3];
            double distanceBefore = lastBefore.Distance.Value;
            double headingBefore = lastBefore.Heading.Value;
            var marker = track.Markers.Single();
            var markerStart = marker.Start;

            // After reversal, a point at distance d is expected at Length - d, its heading turns
            // by 180 degrees, and the first point reads 0. The marker's old Start object becomes
            // its End.
            track.Reverse();

            Assert.Equal(TrackDirection.Clockwise, track.Direction);
            Assert.Equal("Corner 1", track.Segments.First().Name);
            Assert.Same(lastBefore, track.Segments.First().Points[1]);
            Assert.Equal(track.Length - distanceBefore, lastBefore.Distance.Value, 6);
            Assert.Equal(180.0, Math.Abs(headingBefore - lastBefore.Heading.Value), 6);
            Assert.Equal(0.0, track.Segments.First().Points.First().Distance.Value, 6);
            Assert.Same(markerStart, marker.End);
        }
    }
}
