/*
 * Tests how GpxTrack reads and writes GPX files as Track objects. LoopGpx is a closed
 * anticlockwise loop with a start/finish route and two segments; it is parsed, saved and parsed
 * again to check that name, type, direction, marker and points survive. It is also saved in the
 * Marlin map form to check its point list and comment, and variants of it check each rejection
 * message from TracksResources. Parse is shared with TrackManagerTests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Qualefen.Toolbox.Tracks;
using Xunit;

namespace Qualefen.Tracks.Tests
{
    public class GpxTrackTests
    {
        // A small anticlockwise loop: east along a straight, then a corner back round to the start,
        // with a start/finish line across the straight.
        internal const string LoopGpx =
            "<gpx xmlns='http://www.topografix.com/GPX/1/1' version='1.1'>" +
            "<metadata><name>Loop</name><keywords>Closed</keywords></metadata>" +
            "<rte><type>StartFinish</type><rtept lat='50.9995' lon='-0.9995'/><rtept lat='51.0005' lon='-0.9995'/></rte>" +
            "<trk><trkseg type='Straight'><trkpt lat='51.0000' lon='-1.0000'/><trkpt lat='51.0000' lon='-0.9990'/><trkpt lat='51.0000' lon='-0.9980'/></trkseg>" +
            "<trkseg type='Corner'><trkpt lat='51.0000' lon='-0.9980'/><trkpt lat='51.0010' lon='-0.9980'/><trkpt lat='51.0010' lon='-0.9990'/>" +
            "<trkpt lat='51.0010' lon='-1.0000'/><trkpt lat='51.0000' lon='-1.0000'/></trkseg></trk></gpx>";

        /// <summary>
        /// The text is encoded as UTF-8 bytes in a memory stream for the stream-based parser.
        /// </summary>
        internal static Track Parse(string gpx)
        {
            return GpxTrack.Parse(new MemoryStream(Encoding.UTF8.GetBytes(gpx)));
        }

        [Fact]
        public void ParseSaveAndParseAgainKeepsTheTrack()
        {
            Track track = Parse(LoopGpx);

            Assert.Equal("Loop", track.Name);
            Assert.Equal(TrackType.Closed, track.Type);
            Assert.Equal(TrackDirection.Anticlockwise, track.Direction);
            // Segment names come from the parse: the straight crossed by the start/finish route
            // becomes "Start/Finish..1" and the corner is numbered "Corner 1".
            Assert.Equal(new[] { "Start/Finish..1", "Corner 1" }, track.Segments.Select(s => s.Name));
            // The distance runs on across segments and ends as the track length: two 140 m sides, two 111 m.
            Assert.Equal(track.Length, track.Segments.Last().Points.Last().Distance);
            // At latitude 51, 0.002 degrees of longitude is about 111,320 × cos 51° × 0.002 ≈ 140
            // m and 0.001 degrees of latitude about 111 m, so 2 × 140 + 2 × 111 ≈ 502 m, inside
            // 480 to 520.
            Assert.InRange(track.Length, 480, 520);

            var stream = new MemoryStream();
            GpxTrack.Save(track, stream);
            stream.Position = 0;
            // The name passed here replaces the "Loop" read from the file's metadata.
            Track reloaded = GpxTrack.Parse("Reloaded", stream);

            Assert.Equal("Reloaded", reloaded.Name);
            Assert.Equal(track.Type, reloaded.Type);
            Assert.Equal(track.Direction, reloaded.Direction);
            // The start/finish route is saved as the one marker, with its two ends.
            var marker = reloaded.Markers.Single();
            Assert.Equal(TrackMarkerType.StartFinish, marker.Type);
            Assert.Equal(50.9995, marker.Start.Latitude);
            Assert.Equal(-0.9995, marker.End.Longitude);
            var before = track.Segments.SelectMany(s => s.Points).ToList();
            var after = reloaded.Segments.SelectMany(s => s.Points).ToList();
            // Points are written with 15 significant digits, so values come back to that precision.
            Func<TrackPoint, string> text = p => string.Format(CultureInfo.InvariantCulture, "{0:G12} {1:G12} {2:G12} {3:G12}", p.Latitude, p.Longitude, p.Heading, p.Distance);
            Assert.Equal(before.Select(text), after.Select(text));
        }

        [Fact]
        public void MarlinTrackMapRepeatsTheStartAndNamesItInTheComment()
        {
            Track track = Parse(LoopGpx);
            var stream = new MemoryStream();
            GpxTrack.SaveMarlinTrackMap(track, stream);
            stream.Position = 0;

            XNamespace ns = "http://www.topografix.com/GPX/1/1";
            var trk = XDocument.Load(stream).Root.Element(ns + "trk");
            var points = trk.Descendants(ns + "trkpt").ToList();
            // The two segments hold eight points in all; the map is expected to hold nine, the
            // last repeating the start and named "9".
            Assert.Equal(9, points.Count);
            Assert.Equal(points.First().Attribute("lat").Value, points.Last().Attribute("lat").Value);
            Assert.Equal("9", points.Last().Element(ns + "name").Value);
            // The mark is the start's whole degrees: latitude 51 and longitude -1.
            Assert.Contains("marklatdegs=\"51\" marklondegs=\"-1\"", trk.Element(ns + "comment").Value);
            Assert.Contains("numpoints=\"9\"", trk.Element(ns + "comment").Value);
        }

        /// <summary>
        /// Each case breaks one rule, and the expected message is looked up by its resource key.
        /// </summary>
        [Theory]
        [InlineData("<gpx/>", "Error_NoGpxData")]
        [InlineData("<gpx xmlns='http://www.topografix.com/GPX/1/1'><metadata><keywords>Open</keywords></metadata>" +
                    "<rte><type>StartFinish</type><rtept lat='1' lon='1'/><rtept lat='2' lon='1'/></rte>" +
                    "<trk><trkseg type='Straight'><trkpt lat='1' lon='0.5'/><trkpt lat='1' lon='1.5'/></trkseg></trk></gpx>",
                    "Error_OpenTracksCannotDefineStartFinishMarker")]
        [InlineData("<gpx xmlns='http://www.topografix.com/GPX/1/1'><rte><type>Start</type><rtept lat='1' lon='1'/><rtept lat='2' lon='1'/></rte>" +
                    "<trk><trkseg type='Straight'><trkpt lat='1' lon='0.5'/><trkpt lat='1' lon='1.5'/></trkseg></trk></gpx>",
                    "Error_StartMarkerWithNoFinishMarker")]
        [InlineData("<gpx xmlns='http://www.topografix.com/GPX/1/1'><trk><trkseg type='Straight'>" +
                    "<trkpt lat='1' lon='0.5'><distance>0</distance></trkpt><trkpt lat='1' lon='1.5'/></trkseg></trk></gpx>",
                    "Error_EitherAllOrNoPointsMustSupplyDistance")]
        [InlineData("<gpx xmlns='http://www.topografix.com/GPX/1/1'><trk><trkseg type='Hairpin'>" +
                    "<trkpt lat='1' lon='0.5'/><trkpt lat='1' lon='1.5'/></trkseg></trk></gpx>",
                    "Error_InvalidSegmentType")]
        public void InvalidTracksAreRejectedWithTheirReason(string gpx, string resourceKey)
        {
            var ex = Assert.Throws<IOException>(() => Parse(gpx));
            string expected = TracksResources.ResourceManager.GetString(resourceKey);
            // Replace fills a {0} placeholder with the segment type of the Hairpin case; a message
            // without one is left unchanged.
            Assert.Equal(expected.Replace("{0}", "Hairpin"), ex.Message);
        }

        [Fact]
        public void ASegmentOfOnePointIsRejectedByName()
        {
            var ex = Assert.Throws<IOException>(() => Parse(
                "<gpx xmlns='http://www.topografix.com/GPX/1/1'><trk><trkseg type='Straight' name='Pit'><trkpt lat='1' lon='1'/></trkseg></trk></gpx>"));
            // The segment's name attribute "Pit" is placed into the message.
            Assert.Equal(string.Format(TracksResources.Error_SegmentsMustContainAtLeastTwoPoints, "Pit"), ex.Message);
        }
    }
}
