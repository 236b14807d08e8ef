/*
 * Writes a KML route into a fresh temp folder, runs Converter on it and checks the GPX map it
 * writes: the track name taken from the input file's name, each point's latitude, course,
 * elevation and name, a start/finish mark, and bounds widened past the points. The same lap is
 * also checked under a comma-decimal culture and when packed in a KMZ archive. A route that is too
 * short must yield TooFewLocations and no file. Each test instance owns its folder and deletes it
 * in Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Qualefen.Toolbox.KMLtoGPXConverter;
using Xunit;

namespace KmlToGpx.Tests
{
    // The converter writes "<folder>\.map.gpx"; the tests read that same path, which on Windows is a
    // file in the folder and under Mono a file beside it.
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// Every GPX element is looked up in this namespace; elements in any other namespace would
        /// not be found.
        /// </summary>
        private static readonly XNamespace s_gpx = "http://www.topografix.com/GPX/1/0";

        /// <summary>
        /// A new name for each instance keeps tests from sharing input or output.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ConverterTests-" + Guid.NewGuid().ToString("N"));

        public ConverterTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            File.Delete(m_folder + "\\.map.gpx");
        }

        // A square lap: east, north, west, then south back to the first point.
        private static string Kml(string coordinates)
        {
            return "<?xml version='1.0' encoding='UTF-8'?><kml xmlns='http://www.opengis.net/kml/2.2'><Document><Placemark><LineString><coordinates>" +
                   coordinates + "</coordinates></LineString></Placemark></Document></kml>";
        }

        /// <summary>
        /// Points are longitude,latitude,elevation; each leg is 0.001 degrees long and the last
        /// point repeats the first.
        /// </summary>
        private const string s_lap = "-1.0,51.0,10 -0.999,51.0,11 -0.999,51.001,12 -1.0,51.001,13 -1.0,51.0,10";

        private XElement ConvertAndLoad(string inputPath)
        {
            var converter = new Converter();
            converter.Import(inputPath);

            Assert.Equal(ConversionResult.Success, converter.Convert());

            return XDocument.Parse(File.ReadAllText(m_folder + "\\.map.gpx")).Root;
        }

        private static void AssertLap(XElement gpx, string name)
        {
            var trk = gpx.Element(s_gpx + "trk");
            Assert.Equal(name, trk.Element(s_gpx + "name").Value);
            var points = trk.Element(s_gpx + "trkseg").Elements(s_gpx + "trkpt").ToList();
            Assert.Equal(new[] { "51.000000000", "51.000000000", "51.001000000", "51.001000000", "51.000000000" }, points.Select(p => p.Attribute("lat").Value));
            // Each point's course is the bearing of the leg arriving at it: 90 after the east leg,
            // 0 north, 270 west, 180 south; the first point, the same place as the last, also
            // reads 180.
            Assert.Equal(new[] { "180.0", "90.0", "0.0", "270.0", "180.0" }, points.Select(p => p.Element(s_gpx + "course").Value));
            Assert.Equal(new[] { "10", "11", "12", "13", "10" }, points.Select(p => p.Element(s_gpx + "ele").Value));
            // Points are named by their 1-based position, so the fifth is "point 5".
            Assert.Equal("point 5", points.Last().Element(s_gpx + "name").Value);

            // The start/finish mark is the first point, heading into the lap.
            var cmt = trk.Element(s_gpx + "cmt");
            Assert.Equal("51.000000000", cmt.Attribute("marklatdegs").Value);
            Assert.Equal("-1.000000000", cmt.Attribute("marklondegs").Value);
            Assert.Equal("180.000000000", cmt.Attribute("markcourse").Value);
            Assert.Equal("5.000000000", cmt.Attribute("numpoints").Value);

            // The bounds reach 5% past the points.
            var bounds = gpx.Element(s_gpx + "bounds");
            // Latitudes span 51.0 to 51.001, a range of 0.001; 5% of that is 0.00005, so minlat is
            // 51.0 - 0.00005 = 50.99995, and maxlon is -0.999 + 0.00005 = -0.99895.
            Assert.Equal("50.999950000", bounds.Attribute("minlat").Value);
            Assert.Equal("-0.998950000", bounds.Attribute("maxlon").Value);
        }

        [Fact]
        public void AKmlRouteBecomesAGpxTrackMap()
        {
            string kmlPath = Path.Combine(m_folder, "Lap.kml");
            File.WriteAllText(kmlPath, Kml(s_lap));

            AssertLap(ConvertAndLoad(kmlPath), "Lap");
        }

        [Fact]
        public void ARouteIsReadAndWrittenWithDecimalPointsUnderACommaCulture()
        {
            string kmlPath = Path.Combine(m_folder, "Lap.kml");
            File.WriteAllText(kmlPath, Kml(s_lap));
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma; the expected text still uses points,
            // so reading and writing must not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                AssertLap(ConvertAndLoad(kmlPath), "Lap");
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests on
                // this thread in the German culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AKmzArchiveIsUnpackedAndConverted()
        {
            string kmzPath = Path.Combine(m_folder, "Packed.kmz");
            using (var archive = ZipFile.Open(kmzPath, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("doc.kml").Open()))
            {
                writer.Write(Kml(s_lap));
            }

            // The track is named after the archive file, not after the entry inside it.
            AssertLap(ConvertAndLoad(kmzPath), "Packed");
            // Unpacking must not leave the archive's doc.kml behind in the temp folder.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "doc.kml")));
        }

        [Fact]
        public void ARouteOfOnePointIsTooShortAndWritesNothing()
        {
            string kmlPath = Path.Combine(m_folder, "Point.kml");
            // Only the first coordinate carries an elevation; Convert is expected to return
            // TooFewLocations and to write no map file.
            File.WriteAllText(kmlPath, Kml("-1.0,51.0,10 -0.999,51.0"));
            var converter = new Converter();
            converter.Import(kmlPath);

            Assert.Equal(ConversionResult.TooFewLocations, converter.Convert());
            Assert.False(File.Exists(m_folder + "\\.map.gpx"));
        }
    }
}
