/*
 * Converts a KML track, or the doc.kml inside a KMZ archive, into a GPX 1.0 file. Import stores
 * the input path, derives the track name and output path, and for .kmz extracts doc.kml into the
 * temp folder. Convert must come after Import, because it reads from the path Import stored.
 * Convert parses the first coordinates element into GpsLocation objects, computes each point's
 * course, then builds the GPX document through the Append helpers. Each helper returns the node
 * the next one nests under. The temp doc.kml is deleted after each conversion that completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Qualefen.Toolbox.KMLtoGPXConverter.Properties;
using DordaVio;

namespace Qualefen.Toolbox.KMLtoGPXConverter {

	public class Converter {

		#region Constructor and Interface Implementations

		/// <summary>
		/// Setting InputFileName raises InputFileNameChanged when the path differs. The track name
		/// is the input name without its extension. The output path is the input's folder plus the
		/// name .map.gpx, e.g. C:\Tracks\lap.kmz gives C:\Tracks\.map.gpx.
		/// </summary>
		public void Import( string fileName ) {
			InputFileName = fileName;
			m_kmlFileName = InputFileName;
			m_gpxFileName = Path.GetFileNameWithoutExtension(fileName);
			m_gpxFileLocation = Path.GetDirectoryName( InputFileName ) + "\\.map.gpx";
			if (Path.GetExtension(m_kmlFileName) == ".kmz") {
				m_kmlFileName = Path.Combine( m_tempLocation, s_doc );
				// Only doc.kml is extracted, overwriting any copy left from an earlier import.
				File.Delete(m_kmlFileName); // Just in case
				using (var archive = ZipFile.OpenRead(InputFileName)) {
					var entry = archive.GetEntry(s_doc);
					// When the archive has no doc.kml entry, nothing is written.
					if (entry != null) entry.ExtractToFile(m_kmlFileName, true);
					}
				}
			}

		#endregion

		#region Private Methods

		/// <summary>
		/// The file is read with DTD processing ignored and no resolver, so external entities are
		/// not fetched. Only the first coordinates element in the KML 2.2 namespace is used.
		/// </summary>
		private List<GpsLocation> ExtractLocations() {
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			XPathDocument xmlDoc;
			using (var reader = XmlReader.Create(m_kmlFileName, settings)) {
				xmlDoc = new XPathDocument(reader);
				}
			var nav = xmlDoc.CreateNavigator();
			var nsmgr = new XmlNamespaceManager(nav.NameTable);
			nsmgr.AddNamespace("ns", "http://www.opengis.net/kml/2.2");
			var node = nav.SelectSingleNode("//ns:coordinates", nsmgr);
			// A document with no such element gives an empty list, which Convert reports as
			// TooFewLocations.
			if (node == null) return new List<GpsLocation>();
			var innerXml = node.InnerXml;
			// Tuples are split on single spaces only, so repeated spaces produce empty strings,
			// which fail the three-part check below and are dropped.
			var locationStrings = innerXml.Trim().Split(' ').ToList();
			var locations = new List<GpsLocation>();
			foreach (var locationString in locationStrings) {
				var strings = locationString.Split(',').ToList();
				double longitude;
				double latitude;
				double altitude;
				// A tuple is kept only if it has exactly three parts that all parse invariantly.
				// For example, -1.25,51.5,30 gives longitude -1.25, latitude 51.5 and altitude 30,
				// while the two-part -1.25,51.5 is skipped. The constructor takes latitude first,
				// so the order is swapped here.
				if (strings.Count == 3 && double.TryParse(strings[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out longitude) && double.TryParse(strings[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out latitude) && double.TryParse(strings[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out altitude)) {
					locations.Add(new GpsLocation(latitude, longitude, altitude));
					}
				}
			return locations;
			}

		/// <summary>
		/// Sets each point's course to the initial great-circle bearing from its predecessor, in
		/// degrees. The first point's predecessor is the second-to-last location, so the track is
		/// treated as a loop whose last point repeats the first. This needs at least two locations,
		/// which Convert checks.
		/// </summary>
		private void CalculateCourse(List<GpsLocation> locations) {
			for (var i = 0; i < locations.Count; i++) {
				var previousLocation = i == 0 ? locations[locations.Count - 2] : locations[i - 1];
				var currentLocation = locations[i];
				var y = Math.Sin(currentLocation.LongitudeInRadians - previousLocation.LongitudeInRadians) * Math.Cos(currentLocation.LatitudeInRadians);
				var x = Math.Cos(previousLocation.LatitudeInRadians) * Math.Sin(currentLocation.LatitudeInRadians) -
				        Math.Sin(previousLocation.LatitudeInRadians) * Math.Cos(currentLocation.LatitudeInRadians) * Math.Cos(currentLocation.LongitudeInRadians - previousLocation.LongitudeInRadians);
				// Atan2 yields -180 to 180 degrees, and the Course setter maps that into 0 to 360,
				// e.g. -90 becomes 270.
				currentLocation.Course = Math.Atan2(y, x) * 180.0 / Math.PI;
				}
			}

		/// <summary>
		/// The call order fixes the nesting: gpx holds bounds and trk, trk holds name, cmt and
		/// trkseg, and trkseg holds the trkpt elements.
		/// </summary>
		private XmlDocument GenerateGPXFile(List<GpsLocation> locations) {
			var doc = new XmlDocument();
			var gpxNode = AppendGPXHeaderElements(doc);
			var trkNode = AppendGPXBoundaryAndNameElements(doc, gpxNode, locations);
			var trksegNode = AppendGPXStartFinishLineElement(locations, doc, trkNode);
			AppendTrackPointElements(locations, doc, trksegNode);
			return doc;
			}

		private static XmlNode AppendGPXHeaderElements(XmlDocument doc) {
			var declaration = doc.CreateXmlDeclaration("1.0", null, null);
			doc.AppendChild(declaration);
			var gpxNode = doc.CreateElement( "gpx" );
			doc.AppendChild( gpxNode );
			var att = doc.CreateAttribute( "version" );
			att.Value = "1.0";
			gpxNode.Attributes.Append( att );
			att = doc.CreateAttribute( "creator" );
			att.Value = "Marlin Track Mapper";
			gpxNode.Attributes.Append( att );
			att = doc.CreateAttribute( "xmlns" );
			att.Value = "http://www.topografix.com/GPX/1/0";
			gpxNode.Attributes.Append( att );
			att = doc.CreateAttribute( "xmlns:xsi" );
			att.Value = "http://www.w3.org/2001/XMLSchema-instance";
			gpxNode.Attributes.Append( att );
			att = doc.CreateAttribute( "xsi:schemaLocation" );
			att.Value = "http://www.topografix.com/GPX/1/0 http://www.topografix.com/GPX/1/0/gpx.xsd";
			gpxNode.Attributes.Append( att );
			return gpxNode;
			}

		/// <summary>
		/// The cmt attributes carry the first point's position and course plus the point count, all
		/// in invariant f9 format. The list must not be empty.
		/// </summary>
		private static XmlNode AppendGPXStartFinishLineElement(List<GpsLocation> locations, XmlDocument doc, XmlNode trkNode) {
			// Append start/finish point to map using first location as reference point.
			var refLocation = locations[0];
			var cmtNode = doc.CreateElement( "cmt" );
			var att = doc.CreateAttribute( "marklatdegs" );
			att.Value = refLocation.Latitude.ToString( "f9", CultureInfo.InvariantCulture );
			cmtNode.Attributes.Append( att );
			att = doc.CreateAttribute( "marklondegs" );
			att.Value = refLocation.Longitude.ToString( "f9", CultureInfo.InvariantCulture );
			cmtNode.Attributes.Append( att );
			att = doc.CreateAttribute( "markcourse" );
			att.Value = refLocation.Course.ToString( "f9", CultureInfo.InvariantCulture );
			cmtNode.Attributes.Append( att );
			att = doc.CreateAttribute( "numpoints" );
			att.Value = locations.Count.ToString( "f9", CultureInfo.InvariantCulture );
			cmtNode.Attributes.Append( att );
			trkNode.AppendChild( cmtNode );
			var trksegNode = doc.CreateElement( "trkseg" );
			trkNode.AppendChild( trksegNode );
			return trksegNode;
			}

		/// <summary>
		/// This is an instance method because the track name comes from m_gpxFileName, which Import
		/// sets.
		/// </summary>
		private XmlNode AppendGPXBoundaryAndNameElements(XmlDocument doc, XmlNode gpxNode, List<GpsLocation> locations) {
			// Add boundary co-ordinates, these need to be slightly larger than the extremes of the track points passed in.
			var maxLatitude = locations.Max( m => m.Latitude );
			var minLatitude = locations.Min( m => m.Latitude );
			var maxLongitude = locations.Max( m => m.Longitude );
			var minLongitude = locations.Min( m => m.Longitude );
			// Each axis is padded by 5% of its span. For example, latitudes 51.0 to 51.2 give
			// 0.01, so the bounds become 50.99 to 51.21. A single-valued axis gets no padding.
			var latitudeDiff = Math.Round( ( maxLatitude - minLatitude ) * 0.05, 9 );
			var longitudeDiff = Math.Round( ( maxLongitude - minLongitude ) * 0.05, 9 );
			minLatitude -= latitudeDiff;
			minLongitude -= longitudeDiff;
			maxLatitude += latitudeDiff;
			maxLongitude += longitudeDiff;
			var boundsNode = doc.CreateElement( "bounds" );
			var att = doc.CreateAttribute( "minlat" );
			att.Value = minLatitude.ToString( "f9", CultureInfo.InvariantCulture );
			boundsNode.Attributes.Append( att );
			att = doc.CreateAttribute( "minlon" );
			att.Value = minLongitude.ToString( "f9", CultureInfo.InvariantCulture );
			boundsNode.Attributes.Append( att );
			att = doc.CreateAttribute( "maxlat" );
			att.Value = maxLatitude.ToString( "f9", CultureInfo.InvariantCulture );
			boundsNode.Attributes.Append( att );
			att = doc.CreateAttribute( "maxlon" );
			att.Value = maxLongitude.ToString( "f9", CultureInfo.InvariantCulture );
			boundsNode.Attributes.Append( att );
			gpxNode.AppendChild( boundsNode );
			var trkNode = doc.CreateElement( "trk" );
			gpxNode.AppendChild( trkNode );
			var trackNameNode = doc.CreateElement( "name" );
			trackNameNode.InnerText = m_gpxFileName;
			trkNode.AppendChild( trackNameNode );
			return trkNode;
			}

		private static void AppendTrackPointElements(List<GpsLocation> locations, XmlDocument doc, XmlNode trksegNode) {
			// One UTC timestamp, taken once, is shared by every track point.
			var timestamp = DateTime.UtcNow.ToString(@"yyyy-MM-ddTHH\:mm\:ssZ");
			var waypointNumber = 1;
			foreach (var location in locations) {
				var trkptNode = doc.CreateElement( "trkpt" );
				var att = doc.CreateAttribute( "lat" );
				att.Value = location.Latitude.ToString( "f9", CultureInfo.InvariantCulture );
				trkptNode.Attributes.Append( att );
				att = doc.CreateAttribute( "lon" );
				att.Value = location.Longitude.ToString( "f9", CultureInfo.InvariantCulture );
				trkptNode.Attributes.Append( att );
				trksegNode.AppendChild( trkptNode );
				var courseNode = doc.CreateElement( "course" );
				// Course is written to one decimal and elevation rounded to whole units. Points
				// are named point 1, point 2 and so on in list order.
				courseNode.InnerText = location.Course.ToString( "f1", CultureInfo.InvariantCulture );
				trkptNode.AppendChild( courseNode );
				var elevNode = doc.CreateElement( "ele" );
				elevNode.InnerText = location.Altitude.ToString("f0", CultureInfo.InvariantCulture);
				trkptNode.AppendChild( elevNode );
				var timeNode = doc.CreateElement( "time" );
				timeNode.InnerText = timestamp;
				trkptNode.AppendChild( timeNode );
				var nameNode = doc.CreateElement( "name" );
				nameNode.InnerText = "point " + waypointNumber;
				trkptNode.AppendChild( nameNode );
				waypointNumber++;
				}
			}

		#endregion

		/// <summary>
		/// With fewer than two locations no file is written and TooFewLocations is returned. An
		/// exception from parsing or saving skips the temp-file deletion below.
		/// </summary>
		public ConversionResult Convert() {
			var result = ConversionResult.Success;
			var locations = ExtractLocations();
			if (locations.Count > 1) {
				CalculateCourse(locations);
				var doc = GenerateGPXFile(locations);
				doc.Save(m_gpxFileLocation);
				}
			else result = ConversionResult.TooFewLocations;
			File.Delete(Path.Combine(m_tempLocation, s_doc)); // Tidy up afterwards
			return result;
			}

		/// <summary>
		/// Folder that Import extracts doc.kml into and Convert clears afterwards.
		/// </summary>
		string m_tempLocation = Path.GetTempPath();

		#region Private Fields

		const string s_doc = "doc.kml";
		string m_kmlFileName;
		string m_inputFileName;
		string m_gpxFileName;
		string m_gpxFileLocation;

		#endregion

		#region Public Properties

		/// <summary>
		/// The setter raises InputFileNameChanged only when the value differs, so importing the
		/// same path again sends no notification.
		/// </summary>
		public string InputFileName {
			get {
				return m_inputFileName;
				}
			set // This property raises an event that must be handled to allow the UI to update appropriately.
			{
				if (m_inputFileName != value) {
					m_inputFileName = value;
					OnInputFileNameChanged( EventArgs.Empty );
					}
				}
			}

		#endregion

		public event EventHandler InputFileNameChanged;
		protected void OnInputFileNameChanged( EventArgs args ) {
			// Copying the delegate to a local keeps the null check and the call on the same
			// instance, even if a handler is removed in between.
			var handler = InputFileNameChanged;
			if (handler != null) handler( this, args );
			}

		}
	}
