/*
 * Checks how a track becomes a map and goes back again, and which video files are accepted as
 * holding car data. OpenTrack builds a 200 m open track in memory and gives it to a TrackMapModel,
 * whose Segments, Markers and Locations the tests then read. One test moves the boundary between
 * the two segments and turns the map back into TrackSegments. Box, Track and Mp4 write a small
 * tree of MP4 boxes to a temporary file, which PdrFileValidator then accepts or rejects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualefen.Toolbox;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Tracks;
using Xunit;
using MapSegmentType = DordaVio.DataAnalysis.MapSegmentType;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// The track library's map of a track (Qualefen.Toolbox.Tracks's Track): its segments and markers, moving a
    /// segment boundary in the track editor, and the track made back from the map.
    /// </summary>
    public class TrackTests
    {
        /// <summary>
        /// Adds count points numbered first to first + count - 1, each 10 m further on, so
        /// Segment(..., 10, 11) holds distances 100 to 200 m.
        /// </summary>
        private static TrackSegment Segment(string name, TrackSegmentType type, int first, int count)
        {
            var segment = new TrackSegment { Name = name, Type = type };
            for (int i = first; i < first + count; i++)
                segment.Points.Add(new TrackPoint { Latitude = 52 + i * 0.0001, Longitude = 1, Distance = i * 10 });
            return segment;
        }

        /// <summary>
        /// A 200 m open track: a straight of points 0..10 and a corner of points 10..20 (the
        /// boundary point is in both), with a start and a finish line.
        /// </summary>
        private static Track OpenTrack()
        {
            var start = new TrackMarker { Type = TrackMarkerType.Start, Start = new TrackPoint { Latitude = 52, Longitude = 0.999 }, End = new TrackPoint { Latitude = 52, Longitude = 1.001 } };
            var finish = new TrackMarker { Type = TrackMarkerType.Finish, Start = new TrackPoint { Latitude = 52.002, Longitude = 0.999 }, End = new TrackPoint { Latitude = 52.002, Longitude = 1.001 } };
            // The 200 m length matches the distance of the last point, 20 × 10.
            return new Track("Sprint", TrackType.Open, TrackDirection.Clockwise, 200, new[] { start, finish },
                new[] { Segment("Straight 1", TrackSegmentType.Straight, 0, 11), Segment("Corner 1", TrackSegmentType.Corner, 10, 11) });
        }

        [Fact]
        public void TrackMapHoldsTheSegmentsAndMarkersOfTheTrack()
        {
            // Setting Track fills the map's segments, markers and locations, which every test here
            // reads.
            var map = new TrackMapModel(null) { Track = OpenTrack() };

            Assert.False(map.IsClosed);
            Assert.Equal(new[] { MapSegmentType.Straight, MapSegmentType.Corner }, map.Segments.Select(s => s.Type).ToArray());
            Assert.Equal(2, map.Markers.Count);
            // Track distances are scaled so the whole track is the circuit map's length.
            Assert.Equal(GPSCircuitMap.MapLength, map.Locations.Last().Distance, 6);
        }

        [Fact]
        public void MovingTheSegmentEndGrowsOneSegmentAndShrinksTheNextAndTheTrackFollows()
        {
            Track track = OpenTrack();
            var map = new TrackMapModel(null) { Track = track };
            MapSegmentModel straight = map.Segments[0];
            MapSegmentModel corner = map.Segments[1];
            // The corner holds points 10 to 20, so index 4 is point 14, at 140 m.
            var newEnd = (MapLocationModel)corner.Locations[4];

            // UpdateSegmentEnd returns the location the end was moved to. The straight grows from
            // 11 to 15 locations (points 0 to 14). The corner shrinks from 11 to 7 (points 14 to
            // 20), and both still share the boundary location.
            Assert.Same(newEnd, map.UpdateSegmentEnd(straight, newEnd));
            Assert.Equal(15, straight.Locations.Count);
            Assert.Equal(7, corner.Locations.Count);
            Assert.Same(straight.Locations.Last(), corner.Locations.First());

            List<TrackSegment> segments = map.ToTrackSegments().ToList();
            // The map scales distances to the circuit map length, but ToTrackSegments gives back
            // track metres: point 14 is at 14 × 10 = 140 m.
            Assert.Equal(140, segments[0].Points.Last().Distance.Value, 6);
            Assert.Equal(TrackSegmentType.Corner, segments[1].Type);
        }

        [Fact]
        public void SegmentEndIsNotMovedWhereASegmentWouldBeTooShort()
        {
            var map = new TrackMapModel(null) { Track = OpenTrack() };
            MapSegmentModel straight = map.Segments[0];
            MapSegmentModel corner = map.Segments[1];

            // The corner keeps at least three locations, so its second last one moves back.
            MapLocationModel end = (MapLocationModel)corner.Locations[corner.Locations.Count - 1];
            // end goes in at index 10 and comes back at index 8 (Count - 3), which leaves the
            // corner indices 8 to 10.
            Assert.True(map.CanResizeSegment(straight, ref end));
            Assert.Same(corner.Locations[corner.Locations.Count - 3], end);

            // The last segment has no next one to give way.
            MapLocationModel last = (MapLocationModel)corner.Locations[5];
            // When the move is refused, the ref location is set to null, and UpdateSegmentEnd
            // returns null.
            Assert.False(map.CanResizeSegment(corner, ref last));
            Assert.Null(last);
            Assert.Null(map.UpdateSegmentEnd(corner, (MapLocationModel)corner.Locations[5]));
        }

        /// <summary>
        /// The size is a big-endian 32-bit count that includes the 8-byte header of size and
        /// four-letter type. For example, Box("tkhd", new byte[4]) is 12 bytes long and starts with
        /// 0, 0, 0, 12.
        /// </summary>
        private static byte[] Box(string type, params byte[][] contents)
        {
            byte[] body = contents.SelectMany(c => c).ToArray();
            int size = body.Length + 8;
            return new[] { (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size }
                .Concat(System.Text.Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        /// <summary>
        /// The 8 zero bytes place the four-letter handler type where an ISO base media hdlr box
        /// keeps it, after version, flags and pre_defined. The trak box nests tkhd and then mdia,
        /// which holds that hdlr.
        /// </summary>
        private static byte[] Track(string handler)
        {
            byte[] hdlr = Box("hdlr", new byte[8], System.Text.Encoding.ASCII.GetBytes(handler), new byte[12]);
            return Box("trak", Box("tkhd", new byte[4]), Box("mdia", hdlr));
        }

        private static string Mp4(params byte[][] tracks)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mp4");
            // An ftyp box with the isom brand, then a moov box that holds the given trak boxes.
            File.WriteAllBytes(path, Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom")).Concat(Box("moov", tracks)).ToArray());
            return path;
        }

        [Fact]
        public void VideoWithCarDataHasADataTrackBesideTheVideoAndSound()
        {
            // Only the file with a meta handler track is valid. A path with a random name that was
            // never written is rejected like the file without one.
            Assert.True(PdrFileValidator.IsValid(Mp4(Track("vide"), Track("soun"), Track("meta"))));
            Assert.False(PdrFileValidator.IsValid(Mp4(Track("vide"), Track("soun"))));
            Assert.False(PdrFileValidator.IsValid(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    }
}
