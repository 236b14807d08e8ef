#region Using Directives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
#endregion
namespace Qualefen.Toolbox.Tracks
{
	/// <summary>
	/// Provides access to serialize and deserialize C3 track objects to and from GPX format.
	/// </summary>
	public sealed class GpxTrack
	{
		#region Constructors
		/// <summary>
		/// Private constructor to prevent object instantiation.
		/// </summary>
		private GpxTrack()
		{
		}
		#endregion
		#region Public Functions
		/// <summary>
		/// Parses a track from a stream containing GPX data.
		/// </summary>
		/// <param name="name">The name of the track file.</param>
		/// <param name="stream">The stream to be parsed.</param>
		/// <returns>The parsed track object.</returns>
		/// <exception cref="IOException">Cannot parse the stream contents as valid GPX data.</exception>
		public static Track Parse(string name, Stream stream)
		{
			Track track = Parse(stream);
			// The supplied file name replaces any name read from the metadata, including the
			// default name.
			track.Name = name;
			return track;
		}
		/// <summary>
		/// Parses a track from a stream containing GPX data.
		/// </summary>
		/// <param name="stream">The stream to be parsed.</param>
		/// <returns>The parsed track object.</returns>
		/// <exception cref="IOException">Cannot parse the stream contents as valid GPX data.</exception>
		public static Track Parse(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			Track track = new Track();
			try
			{
				XDocument xmlDocument = XDocument.Load(stream, LoadOptions.SetLineInfo);
				XElement gpxElement = xmlDocument.Element(s_gpxElementName);
				if (gpxElement == null)
				{
					throw new IOException(TracksResources.Error_NoGpxData);
				}
				IEnumerable<XElement> trackElements = gpxElement.Elements(s_trackElementName);
				if (!trackElements.Any())
				{
					throw new IOException(TracksResources.Error_NoTrack);
				}
				// Count re-enumerates the elements, but this check only runs after Any has
				// confirmed there is at least one.
				if (trackElements.Count() > 1)
				{
					throw new IOException(TracksResources.Error_MultipleTracks);
				}
				XElement trackElement = trackElements.First();
				XElement metadataElement = gpxElement.Element(s_metadataElementName);
				ParseName(track, metadataElement);
				ParseType(track, metadataElement);
				ParseMarkers(track, gpxElement);
				ParseSegments(track, trackElement);
				// Bounds are parsed after the segments, whose setter drops any bounds already set.
				ParseBounds(track, gpxElement);
				// Direction must be parsed after the segments, because when no direction keyword
				// is present it is derived from the segment points.
				ParseDirection(track, metadataElement);
				// Post-process to check the track type, markers and segments all match up.
				if (track.Type == TrackType.Open)
				{
					if (track.Markers.Any(m => m.Type == TrackMarkerType.StartFinish))
					{
						throw new IOException(TracksResources.Error_OpenTracksCannotDefineStartFinishMarker);
					}
				}
				else
				{
					if (track.Markers.Any(m => m.Type == TrackMarkerType.Start))
					{
						throw new IOException(TracksResources.Error_ClosedTracksCannotDefineStartMarker);
					}
					if (track.Markers.Any(m => m.Type == TrackMarkerType.Finish))
					{
						throw new IOException(TracksResources.Error_ClosedTracksCannotDefineFinishMarker);
					}
				}
			}
			catch (XmlException ex)
			{
				throw new IOException(string.Format(CultureInfo.CurrentCulture, TracksResources.Error_InvalidXml, ex.Message));
			}
			catch (FormatException ex)
			{
				throw new IOException(ex.Message, ex);
			}
			return track;
		}
		/// <summary>
		/// Saves a track as GPX data to a stream.
		/// </summary>
		/// <param name="track">The track object to be saved.</param>
		/// <param name="stream">The stream to receive the saved data.</param>
		public static void Save(Track track, Stream stream)
		{
			if (track == null)
			{
				throw new ArgumentNullException("track");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			XElement gpxElement = new XElement(s_gpxElementName, new XAttribute("version", "1.1"));
			// Metadata
			XElement metadataElement = new XElement(s_metadataElementName);
			FormatName(track, metadataElement);
			FormatTypeAndDirection(track, metadataElement);
			gpxElement.Add(metadataElement);
			FormatBounds(track, gpxElement);
			FormatMarkers(track, gpxElement);
			FormatSegments(track, gpxElement);
			XDocument xmlDocument = new XDocument(gpxElement);
			// XDocument.Save(Stream) leaves the stream open. The caller owns both the stream and
			// its position.
			xmlDocument.Save(stream);
		}
		/// <summary>
		/// Saves a track as GPX data to a stream, but only the parts necessary for a Marlin trackmap.xml file
		/// </summary>
		/// <param name="track">The track object to be saved.</param>
		/// <param name="stream">The stream to receive the saved data.</param>
		/// <remarks>
		/// This method only generates the trackmap, because we should not be uploading track markers to Marlin any more.
		/// </remarks>
		public static void SaveMarlinTrackMap(Track track, Stream stream)
		{
			if (track == null)
			{
				throw new ArgumentNullException("track");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			XElement gpxElement = new XElement(s_gpxElementName, new XAttribute("version", "1.1"));
			FormatBounds(track, gpxElement);
			FormatMarlinSegments(track, gpxElement);
			// CloseOutput is false, so disposing the writer flushes the output but leaves the
			// caller's stream open.
			using (XmlWriter xmlWriter = XmlWriter.Create(stream, s_xmlWriterSettings))
			{
				XDocument xmlDocument = new XDocument(gpxElement);
				xmlDocument.Save(xmlWriter);
				xmlWriter.Flush();
			}
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets the file filter to be used when opening track files.
		/// </summary>
		public static string FileFilter
		{
			get
			{
				return TracksResources.Filter_GpxFiles;
			}
		}
		#endregion
		#region Private Functions
		/// <summary>
		/// Parses the name for a track from GPX data.
		/// </summary>
		/// <param name="track">The track to have its name set.</param>
		/// <param name="metadataElement">The XML element containing the track metadata.</param>
		private static void ParseName(Track track, XElement metadataElement)
		{
			// See if the name element can be found.
			string name = string.Empty;
			if (metadataElement != null)
			{
				XElement nameElement = metadataElement.Element(s_nameElementName);
				if (nameElement != null)
				{
					name = nameElement.Value;
				}
			}
			// Provide a default if required.
			if (string.IsNullOrEmpty(name))
			{
				name = TracksResources.Name_DefaultTrack;
			}
			track.Name = name;
		}
		/// <summary>
		/// Formats the name for a track to XML.
		/// </summary>
		/// <param name="track">The track containing the name to be formatted.</param>
		/// <param name="metadataElement">The XML element which will contain the track metadata.</param>
		private static void FormatName(Track track, XElement metadataElement)
		{
			metadataElement.Add(new XElement(s_nameElementName, track.Name));
		}
		/// <summary>
		/// Formats the type and direction for a track to XML.
		/// </summary>
		/// <param name="track">The track being formatted.</param>
		/// <param name="metadataElement">The XML element which will contain the track metadata.</param>
		private static void FormatTypeAndDirection(Track track, XElement metadataElement)
		{
			// Type is written first and each direction flag follows, separated by ';'. ParseType
			// and ParseDirection split on the same separator.
			string keywords = track.Type.ToString();
			if (track.Direction.HasFlag(TrackDirection.Clockwise))
			{
				keywords += ";" + TrackDirection.Clockwise;
			}
			if (track.Direction.HasFlag(TrackDirection.Anticlockwise))
			{
				keywords += ";" + TrackDirection.Anticlockwise;
			}
			metadataElement.Add(new XElement(s_keywordsElementName, keywords));
		}
		/// <summary>
		/// Parses the type for a track from GPX data.
		/// </summary>
		/// <param name="track">The track to have its type set.</param>
		/// <param name="metadataElement">The XML element containing the track metadata.</param>
		private static void ParseType(Track track, XElement metadataElement)
		{
			// Try to find the value in a keywords element.
			TrackType? type = null;
			if (metadataElement != null)
			{
				XElement keywordsElement = metadataElement.Element(s_keywordsElementName);
				if (keywordsElement != null)
				{
					// Keywords are ';'-separated and matched case-sensitively. Any token that is
					// not a TrackType, such as a direction, is skipped. Note that Enum.TryParse
					// also accepts numeric strings.
					string[] keywords = keywordsElement.Value.Split(';');
					foreach (string keyword in keywords)
					{
						TrackType parsedType;
						if (Enum.TryParse<TrackType>(keyword, out parsedType))
						{
							// More than one type keyword is an error even when the repeats are
							// identical, for example "Open;Open".
							if (type != null)
							{
								throw new IOException(TracksResources.Error_MultipleTrackTypes);
							}
							type = parsedType;
						}
					}
				}
			}
			// Provide a default if required.
			if (type == null)
			{
				type = TrackType.Closed;
			}
			track.Type = type.Value;
		}
		/// <summary>
		/// Parses the direction for a track from GPX data.
		/// </summary>
		/// <param name="track">The track to have its direction set.</param>
		/// <param name="metadataElement">The XML element containing the track metadata.</param>
		private static void ParseDirection(Track track, XElement metadataElement)
		{
			TrackDirection direction = TrackDirection.Invalid;
			if (metadataElement != null)
			{
				XElement keywordsElement = metadataElement.Element(s_keywordsElementName);
				if (keywordsElement != null)
				{
					string[] keywords = keywordsElement.Value.Split(';');
					foreach (string keyword in keywords)
					{
						TrackDirection parsedDirection;
						if (Enum.TryParse<TrackDirection>(keyword, out parsedDirection))
						{
							// Direction values are OR-ed together, so a track can be both
							// clockwise and anticlockwise. This matches how FormatTypeAndDirection
							// writes each flag as its own keyword.
							direction |= parsedDirection;
						}
					}
				}
			}
			// Calculate the direction if not specified (for backwards compatibility with lap trace files posted to the SVN).
			if (direction == TrackDirection.Invalid)
			{
				if (track.Segments.Any())
				{
					// Use initial point as origin to avoid losing precision due to large numbers.
					double sum = 0.0;
					// The first point is the origin, so it maps to (0,0) and adds nothing to the
					// sum; previousPoint starts at (0,0) for the same reason. The polygon is never
					// explicitly closed, but the closing edge back to the origin also contributes
					// zero, so the sum is twice the signed area of the full loop.
					TrackPoint originPoint = track.Segments.First().Points.First();
					Point previousPoint = new Point();
					foreach (TrackSegment segment in track.Segments)
					{
						foreach (TrackPoint point in segment.Points)
						{
							Point currentPoint = originPoint.GetRelativePoint(point);
							sum += ((previousPoint.X * currentPoint.Y) - (currentPoint.X * previousPoint.Y));
							previousPoint = currentPoint;
						}
					}
					// A positive shoelace sum means anticlockwise winding in x/y space. For
					// example, (0,0), (1,0), (1,1), (0,1) gives a sum of 2, which is
					// anticlockwise. A zero sum, as from a degenerate or straight-line track, is
					// treated as clockwise.
					direction = (sum <= 0.0) ? TrackDirection.Clockwise : TrackDirection.Anticlockwise;
				}
				else
				{
					direction = TrackDirection.Clockwise;
				}
			}
			track.Direction = direction;
		}
		/// <summary>
		/// Parses the bounds for a track from GPX data.
		/// </summary>
		/// <param name="track">The track to have its bounds set.</param>
		/// <param name="gpxElement">The XML element containing the GPX data.</param>
		private static void ParseBounds(Track track, XElement gpxElement)
		{
			XElement boundsElement = gpxElement.Element(s_boundsElementName);
			// Bounds are optional. When the element is absent the track keeps whatever bounds the
			// Track constructor set, but when the element is present all four attributes are
			// required.
			if (boundsElement != null)
			{
				// Latitude
				XAttribute maxLat = boundsElement.Attribute("maxlat");
				if (maxLat == null)
				{
					throw new IOException(TracksResources.Error_BoundsMustDefineMaxLat);
				}
				// The null checks above have already thrown, so the conditional fallback to 0.0 is
				// never taken here and in the three assignments below.
				track.MaxLatitude = (maxLat != null) ? double.Parse(maxLat.Value, CultureInfo.InvariantCulture) : 0.0;
				// Longitude
				XAttribute minLon = boundsElement.Attribute("minlon");
				if (minLon == null)
				{
					throw new IOException(TracksResources.Error_BoundsMustContainMinLon);
				}
				track.MinLongitude = (minLon != null) ? double.Parse(minLon.Value, CultureInfo.InvariantCulture) : 0.0;
				XAttribute minLat = boundsElement.Attribute("minlat");
				if (minLat == null)
				{
					throw new IOException(TracksResources.Error_BoundsMustContainMinLat);
				}
				track.MinLatitude = (minLat != null) ? double.Parse(minLat.Value, CultureInfo.InvariantCulture) : 0.0;
				XAttribute maxLon = boundsElement.Attribute("maxlon");
				if (maxLon == null)
				{
					throw new IOException(TracksResources.Error_BoundsMustContainMaxLon);
				}
				track.MaxLongitude = (maxLon != null) ? double.Parse(maxLon.Value, CultureInfo.InvariantCulture) : 0.0;
			}
		}
		/// <summary>
		/// Formats the bounds for a track to XML.
		/// </summary>
		/// <param name="track">The track containing the bounds to be formatted.</param>
		/// <param name="gpxElement">The XML element which will contain the GPX data.</param>
		private static void FormatBounds(Track track, XElement gpxElement)
		{
			// G10 limits the bounds to 10 significant digits. Point coordinates in the full save
			// use round-trip default formatting instead.
			XElement boundsElement = new XElement(s_boundsElementName,
				new XAttribute("maxlat", track.MaxLatitude.ToString("G10", CultureInfo.InvariantCulture)),
				new XAttribute("minlon", track.MinLongitude.ToString("G10", CultureInfo.InvariantCulture)),
				new XAttribute("minlat", track.MinLatitude.ToString("G10", CultureInfo.InvariantCulture)),
				new XAttribute("maxlon", track.MaxLongitude.ToString("G10", CultureInfo.InvariantCulture)));
			gpxElement.Add(boundsElement);
		}
		/// <summary>
		/// Parses the markers for a track from GPX data.
		/// </summary>
		/// <param name="track">The track to have its markers set.</param>
		/// <param name="gpxElement">The XML element containing the GPX data.</param>
		private static void ParseMarkers(Track track, XElement gpxElement)
		{
			List<TrackMarker> markers = new List<TrackMarker>();
			foreach (XElement markerElement in gpxElement.Elements(s_routeElementName))
			{
				// Must contain two points.
				IEnumerable<XElement> pointElements = markerElement.Elements(s_routePointElementName);
				// A marker is a line between exactly two route points, its Start and End. Routes
				// with any other point count are rejected rather than truncated.
				if (pointElements.Count() != 2)
				{
					throw new IOException(TracksResources.Error_MarkersMustContainTwoPoints);
				}
				// Name is optional.
				XElement nameElement = markerElement.Element(s_nameElementName);
				// Type must be specified.
				XElement typeElement = markerElement.Element(s_typeElementName);
				if (typeElement == null)
				{
					throw new IOException(TracksResources.Error_MarkersMustDefineAType);
				}
				TrackMarker marker = new TrackMarker()
				{
					Name = (nameElement != null) ? nameElement.Value : string.Empty,
					Type = (typeElement != null) ? TypeToTrackMarkerType(typeElement.Value) : 0
				};
				// Provide a default name if required.
				if (string.IsNullOrEmpty(marker.Name))
				{
					switch (marker.Type)
					{
						// Sector markers keep an empty name at this point. Any default name for
						// them has to come from TrackMarker itself.
						case TrackMarkerType.Sector:
							// Already handled in main constructor.
							break;
						case TrackMarkerType.Start:
							marker.Name = TracksResources.Name_Start;
							break;
						case TrackMarkerType.Finish:
							marker.Name = TracksResources.Name_Finish;
							break;
						case TrackMarkerType.StartFinish:
							marker.Name = TracksResources.Name_StartFinish;
							break;
						default:
							throw new IOException(string.Format(TracksResources.Error_InvalidMarkerType, marker.Type));
					}
				}
				marker.Start = ParseTrackPoint(pointElements.First());
				marker.End = ParseTrackPoint(pointElements.Last());
				markers.Add(marker);
			}
			// Check for errors in marker configuration.
			int cStartFinishMarkers = markers.Count(m => m.Type == TrackMarkerType.StartFinish);
			int cStartMarkers = markers.Count(m => m.Type == TrackMarkerType.Start);
			int cFinishMarkers = markers.Count(m => m.Type == TrackMarkerType.Finish);
			// Allowed combinations are: no timing markers, exactly one start/finish, or exactly
			// one start paired with exactly one finish. Sector markers are not limited by these
			// checks.
			if (cStartFinishMarkers > 1)
			{
				throw new IOException(TracksResources.Error_MultipleStartFinishMarkers);
			}
			if (cStartMarkers > 0)
			{
				if (cStartMarkers > 1)
				{
					throw new IOException(TracksResources.Error_MultipleStartMarkers);
				}
				if (cStartFinishMarkers != 0)
				{
					throw new IOException(TracksResources.Error_CannotDefineBothStartFinishAndStartMarkers);
				}
				if (cFinishMarkers == 0)
				{
					throw new IOException(TracksResources.Error_StartMarkerWithNoFinishMarker);
				}
			}
			if (cFinishMarkers > 0)
			{
				if (cFinishMarkers > 1)
				{
					throw new IOException(TracksResources.Error_MultipleFinishMarkers);
				}
				if (cStartFinishMarkers != 0)
				{
					throw new IOException(TracksResources.Error_CannotDefineBothStartFinishAndFinishMarkers);
				}
				if (cStartMarkers == 0)
				{
					throw new IOException(TracksResources.Error_FinishMarkerWithNoStartMarker);
				}
			}
			track.Markers = markers;
		}
		/// <summary>
		/// Formats the markers for a track to XML.
		/// </summary>
		/// <param name="track">The track containing the markers to be formatted.</param>
		/// <param name="gpxElement">The XML element which will contain the GPX data.</param>
		private static void FormatMarkers(Track track, XElement gpxElement)
		{
			foreach (TrackMarker marker in track.Markers)
			{
				XElement markerElement = new XElement(s_routeElementName,
					new XElement(s_nameElementName, marker.Name),
					new XElement(s_typeElementName, marker.Type.ToString()),
					FormatTrackPoint(s_routePointElementName, marker.Start),
					FormatTrackPoint(s_routePointElementName, marker.End));
				gpxElement.Add(markerElement);
			}
		}
		/// <summary>
		/// Parses the segments for a track from GPX data.
		/// </summary>
		/// <param name="track">The track to have its segments set.</param>
		/// <param name="trackElement">The XML element containing the track data.</param>
		private static void ParseSegments(Track track, XElement trackElement)
		{
			// Parse the segments and points.
			List<TrackSegment> segments = new List<TrackSegment>();
			int cCorner = 1;
			TrackPoint previousPoint = null;
			double trackDistance = 0.0;
			bool explicitDistancesSupplied = false;
			IEnumerable<XElement> segmentElements = trackElement.Elements(s_trackSegmentElementName);
			foreach (XElement segmentElement in segmentElements)
			{
				// Name is optional.
				XAttribute nameAttribute = segmentElement.Attribute("name");
				// Type must be specified.
				XAttribute typeAttribute = segmentElement.Attribute("type");
				if (typeAttribute == null)
				{
					throw new IOException(TracksResources.Error_SegmentsMustDefineAType);
				}
				TrackSegment segment = new TrackSegment()
				{
					Name = (nameAttribute != null) ? nameAttribute.Value : string.Empty,
					Type = (typeAttribute != null) ? TypeToTrackSegmentType(typeAttribute.Value) : 0
				};
				// Provide a default name if required.
				if (string.IsNullOrEmpty(segment.Name))
				{
					if (segment.Type == TrackSegmentType.Corner)
					{
						segment.Name = string.Format(CultureInfo.CurrentCulture, TracksResources.Name_Corner, cCorner);
					}
					else
					{
						// cCorner counts the corners already passed, plus one. So a straight
						// before any corner runs from start/finish, and later straights run from
						// the previous corner number.
						string fromCornerName = (cCorner == 1) ? TracksResources.Name_StartFinish : (cCorner - 1).ToString(CultureInfo.CurrentCulture);
						// Only the last segment element in the file counts as the straight ending
						// at start/finish. Whether that last segment is actually a straight is not
						// checked.
						string toCornerName = (segmentElement == segmentElements.Last()) ? TracksResources.Name_StartFinish : cCorner.ToString(CultureInfo.CurrentCulture);
						segment.Name = string.Format(CultureInfo.CurrentCulture, TracksResources.Name_Straight, fromCornerName, toCornerName);
					}
				}
				// Parse each point in the segment.
				IEnumerable<XElement> pointElements = segmentElement.Elements(s_trackPointElementName);
				foreach (XElement pointElement in pointElements)
				{
					TrackPoint point = ParseTrackPoint(pointElement);
					CalculateDistance(point, previousPoint, ref trackDistance, ref explicitDistancesSupplied);
					CalculateHeading(point, previousPoint);
					segment.Points.Add(point);
					previousPoint = point;
				}
				// Each segment needs at least two points. The count check runs after the distances
				// and headings have already been accumulated, but any failure aborts the whole
				// parse anyway.
				if (segment.Points.Count < 2)
				{
					throw new IOException(string.Format(CultureInfo.CurrentCulture, TracksResources.Error_SegmentsMustContainAtLeastTwoPoints, segment.Name));
				}
				segments.Add(segment);
				// Only corners advance the counter, so corner numbers and straight names stay in
				// step across the file.
				if (segment.Type == TrackSegmentType.Corner)
				{
					++cCorner;
				}
			}
			if (!segments.Any())
			{
				throw new IOException(TracksResources.Error_NoSegments);
			}
			track.Segments = segments;
			track.Length = trackDistance;
		}
		/// <summary>
		/// Calculates the distance for a point within a track, if required.
		/// </summary>
		/// <param name="point">The point whose distance is to be calculated.</param>
		/// <param name="previousPoint">The previous point within the track.</param>
		/// <param name="trackDistance">The total track distance so far.</param>
		/// <param name="explicitDistancesSupplied">Whether explicit distances were supplied within the track.</param>
		private static void CalculateDistance(TrackPoint point, TrackPoint previousPoint, ref double trackDistance, ref bool explicitDistancesSupplied)
		{
			// Calculate the distance between the two points, if not already set.
			if (point.Distance == null)
			{
				if (previousPoint != null)
				{
					if (!explicitDistancesSupplied)
					{
						double deltaX, deltaY;
						WGS84.GetRelativeXY(
							previousPoint.Latitude * UnitConverter.DegreesToRadians,
							previousPoint.Longitude * UnitConverter.DegreesToRadians,
							point.Latitude * UnitConverter.DegreesToRadians,
							point.Longitude * UnitConverter.DegreesToRadians,
							out deltaX,
							out deltaY);
						double pointDistance = Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
						trackDistance += pointDistance;
					}
					else
					{
						throw new IOException(TracksResources.Error_EitherAllOrNoPointsMustSupplyDistance);
					}
				}
				// The first point of a computed track gets distance 0. Each later point gets the
				// running sum of flat x/y steps between consecutive points, so the final value
				// becomes the track length.
				point.Distance = trackDistance;
			}
			else
			{
				// Check that all points supply a distance, and that the distances are monotonically increasing throughout the track.
				if (previousPoint != null)
				{
					if (!explicitDistancesSupplied)
					{
						throw new IOException(TracksResources.Error_EitherAllOrNoPointsMustSupplyDistance);
					}
					// Equal distances are allowed, so consecutive points at the same distance
					// pass. Only a decrease is rejected.
					if (point.Distance < trackDistance)
					{
						throw new IOException(TracksResources.Error_DistancesMustBeMonotonicallyIncreasing);
					}
				}
				else
				{
					explicitDistancesSupplied = true;
				}
				// With explicit distances the track length is the last point's distance, not the
				// sum of the gaps. A track whose distances start at 100 and end at 1100 has a
				// length of 1100.
				trackDistance = point.Distance.Value;
			}
		}
		/// <summary>
		/// Calculates the heading for a point within a track, if required.
		/// </summary>
		/// <param name="point">The point whose heading is to be calculated.</param>
		/// <param name="previousPoint">The previous point within the track.</param>
		private static void CalculateHeading(TrackPoint point, TrackPoint previousPoint)
		{
			// Calculate the heading between the two points, if required.
			if ((point.Heading == null) && (previousPoint != null))
			{
				// Identical coordinates give no usable bearing from atan2, so such a point
				// inherits the previous heading. That inherited heading may itself still be null.
				if ((point.Latitude != previousPoint.Latitude) || (point.Longitude != previousPoint.Longitude))
				{
					// Calculate the bearing between the points and use it as the heading of both points.
					double point1Latitude = previousPoint.Latitude * UnitConverter.DegreesToRadians;
					double point2Latitude = point.Latitude * UnitConverter.DegreesToRadians;
					double point1Longitude = previousPoint.Longitude * UnitConverter.DegreesToRadians;
					double point2Longitude = point.Longitude * UnitConverter.DegreesToRadians;
					double y = Math.Sin(point2Longitude - point1Longitude) * Math.Cos(point2Latitude);
					double x = Math.Cos(point1Latitude) * Math.Sin(point2Latitude) - Math.Sin(point1Latitude) * Math.Cos(point2Latitude) * Math.Cos(point2Longitude - point1Longitude);
					// This is the initial great-circle bearing in degrees, within (-180, 180].
					// Headings west of north come out negative, for example -90 for due west,
					// rather than as 270.
					double heading = Math.Atan2(y, x) * UnitConverter.RadiansToDegrees;
					// Writing the heading back onto the previous point gives it a heading, even if
					// it is the first point. A later bearing will overwrite a heading that an
					// earlier pair computed, unless that heading was parsed from the file.
					previousPoint.Heading = heading;
					point.Heading = heading;
				}
				else
				{
					point.Heading = previousPoint.Heading;
				}
			}
		}
		/// <summary>
		/// Formats the segments for a track to XML.
		/// </summary>
		/// <param name="track">The track containing the segments to be formatted.</param>
		/// <param name="gpxElement">The XML element which will contain the GPX data.</param>
		private static void FormatSegments(Track track, XElement gpxElement)
		{
			// Only one trk element is written, because Parse rejects files with more than one.
			XElement trackElement = new XElement(s_trackElementName, new XElement(s_nameElementName, "Track"));
			XElement segmentElement;
			XElement pointElement;
			foreach (TrackSegment segment in track.Segments)
			{
				segmentElement = new XElement(s_trackSegmentElementName,
					new XAttribute("name", (segment.Name != null) ? segment.Name : string.Empty),
					new XAttribute("type", segment.Type.ToString()));
				foreach (TrackPoint point in segment.Points)
				{
					pointElement = FormatTrackPoint(s_trackPointElementName, point);
					segmentElement.Add(pointElement);
				}
				trackElement.Add(segmentElement);
			}
			gpxElement.Add(trackElement);
		}
		/// <summary>
		/// Formats the segments for a track to XML.
		/// </summary>
		/// <param name="track">The track containing the segments to be formatted.</param>
		/// <param name="gpxElement">The XML element which will contain the GPX data.</param>
		private static void FormatMarlinSegments(Track track, XElement gpxElement)
		{
			XElement trackElement = new XElement(s_trackElementName, new XElement(s_nameElementName, "Marlin Track Map"));
			XElement segmentElement = new XElement(s_trackSegmentElementName);
			// Distinct compares TrackPoint instances as the type defines equality. The first
			// remaining point is taken as start/finish.
			List<TrackPoint> trackPoints = track.Segments.SelectMany(s => s.Points).Distinct().ToList();
			if (trackPoints.Any())
			{
				// Marlin gets confused at the end of the track map, so add an additional point at the end
				// This is a bit hacky as it reinforces the assumption that track always starts at Start/Finish
				TrackPoint startFinishPoint = trackPoints.First();
				// The first point is appended again so that the exported map ends where it starts.
				// The numpoints count below is taken after this append, so it includes the
				// repeated point.
				trackPoints.Add(startFinishPoint);
				// this comment is darn useful to Marlin so it doesn't have to work out how to calculate the start finish point itself
				string comment = string.Format(CultureInfo.InvariantCulture, "marklatdegs=\"{0:G10}\" marklondegs=\"{1:G10}\" markcourse=\"{2:G10}\" numpoints=\"{3}\"",
					startFinishPoint.Latitude, startFinishPoint.Longitude, startFinishPoint.Heading, trackPoints.Count);
				trackElement.Add(new XElement(s_commentElementName, comment));
				// Handle the track points in the segment.
				int trackPointIndex = 1;
				foreach (TrackPoint point in trackPoints)
				{
					XElement pointElement = FormatMarlinTrackPoint(s_trackPointElementName, point, trackPointIndex);
					segmentElement.Add(pointElement);
					++trackPointIndex;
				}
			}
			trackElement.Add(segmentElement);
			gpxElement.Add(trackElement);
		}
		/// <summary>
		/// Converts from a string to a track marker type.
		/// </summary>
		/// <param name="type">The string containing the type, as is it encoded within the GPX data.</param>
		/// <returns>The track marker type that the string represents.</returns>
		/// <exception cref="IOException">The type does not represent a track marker type.</exception>
		private static TrackMarkerType TypeToTrackMarkerType(string type)
		{
			TrackMarkerType trackMarkerType;
			if (!Enum.TryParse<TrackMarkerType>(type, true, out trackMarkerType))
			{
				throw new IOException(string.Format(TracksResources.Error_InvalidMarkerType, type));
			}
			return trackMarkerType;
		}
		/// <summary>
		/// Converts from a string to a track segment type.
		/// </summary>
		/// <param name="type">The string containing the type, as is it encoded within the GPX data.</param>
		/// <returns>The track segment type that the string represents.</returns>
		/// <exception cref="IOException">The type does not represent a track segment type.</exception>
		private static TrackSegmentType TypeToTrackSegmentType(string type)
		{
			TrackSegmentType trackSegmentType;
			if (!Enum.TryParse<TrackSegmentType>(type, true, out trackSegmentType))
			{
				throw new IOException(string.Format(TracksResources.Error_InvalidSegmentType, type));
			}
			return trackSegmentType;
		}
		/// <summary>
		/// Parses the details for a track point from XML.
		/// </summary>
		/// <param name="pointElement">The track point element.</param>
		/// <returns>A track point containing the details from the XML.</returns>
		private static TrackPoint ParseTrackPoint(XElement pointElement)
		{
			XElement nameElement = pointElement.Element(s_nameElementName);
			XAttribute latitudeAttribute = pointElement.Attribute("lat");
			if (latitudeAttribute == null)
			{
				throw new IOException(TracksResources.Error_PointNoLatitude);
			}
			XAttribute longitudeAttribute = pointElement.Attribute("lon");
			if (longitudeAttribute == null)
			{
				throw new IOException(TracksResources.Error_PointNoLongitude);
			}
			XElement elevationElement = pointElement.Element(s_elevationElementName);
			XElement courseElement = pointElement.Element(s_courseElementName);
			XElement distanceElement = pointElement.Element(s_distanceElementName);
			return new TrackPoint()
			{
				Name = (nameElement != null) ? nameElement.Value : string.Empty,
				Latitude = double.Parse(latitudeAttribute.Value, CultureInfo.InvariantCulture),
				Longitude = double.Parse(longitudeAttribute.Value, CultureInfo.InvariantCulture),
				Altitude = (elevationElement != null) ? double.Parse(elevationElement.Value, CultureInfo.InvariantCulture) : default(double?),
				Heading = (courseElement != null) ? double.Parse(courseElement.Value, CultureInfo.InvariantCulture) : default(double?),
				Distance = (distanceElement != null) ? double.Parse(distanceElement.Value, CultureInfo.InvariantCulture) : default(double?),
			};
		}
		/// <summary>
		/// Converts a track point to XML.
		/// </summary>
		/// <param name="name">The XML name for the element.</param>
		/// <param name="point">The track to be converted.</param>
		/// <returns>The XML element version of the track.</returns>
		private static XElement FormatTrackPoint(XName name, TrackPoint point)
		{
			XElement pointElement = new XElement(name,
				new XAttribute("lat", point.Latitude.ToString(CultureInfo.InvariantCulture)),
				new XAttribute("lon", point.Longitude.ToString(CultureInfo.InvariantCulture)));
			if (point.Altitude != null)
			{
				pointElement.Add(new XElement(s_elevationElementName, point.Altitude.Value.ToString(CultureInfo.InvariantCulture)));
			}
			if (point.Heading != null)
			{
				pointElement.Add(new XElement(s_courseElementName, point.Heading.Value.ToString(CultureInfo.InvariantCulture)));
			}
			if (point.Distance != null)
			{
				pointElement.Add(new XElement(s_distanceElementName, point.Distance.Value.ToString(CultureInfo.InvariantCulture)));
			}
			return pointElement;
		}
		/// <summary>
		/// Converts a track point to XML.
		/// </summary>
		/// <param name="name">The XML name for the element.</param>
		/// <param name="point">The track to be converted.</param>
		/// <returns>The XML element version of the track.</returns>
		private static XElement FormatMarlinTrackPoint(XName name, TrackPoint point, int pointIndex)
		{
			XElement pointElement = new XElement(name,
				new XAttribute("lat", point.Latitude.ToString("F10", CultureInfo.InvariantCulture)),
				new XAttribute("lon", point.Longitude.ToString("F10", CultureInfo.InvariantCulture)));
			if (point.Altitude != null)
			{
				pointElement.Add(new XElement(s_elevationElementName, point.Altitude.Value.ToString("F6", CultureInfo.InvariantCulture)));
			}
			if (point.Heading != null)
			{
				pointElement.Add(new XElement(s_courseElementName, point.Heading.Value.ToString("F2", CultureInfo.InvariantCulture)));
			}
			// The index is written as the point's name, as required by the simplified map format.
			// The point's own name and distance are not exported.
			pointElement.Add(new XElement(s_nameElementName, pointIndex.ToString(CultureInfo.InvariantCulture)));
			return pointElement;
		}
		#endregion
		#region Private Fields
		private static readonly XNamespace s_gpxNamespace = "http://www.topografix.com/GPX/1/1";
		private static readonly XName s_gpxElementName = s_gpxNamespace + "gpx";
		private static readonly XName s_metadataElementName = s_gpxNamespace + "metadata";
		private static readonly XName s_nameElementName = s_gpxNamespace + "name";
		private static readonly XName s_commentElementName = s_gpxNamespace + "comment";
		private static readonly XName s_keywordsElementName = s_gpxNamespace + "keywords";
		private static readonly XName s_boundsElementName = s_gpxNamespace + "bounds";
		private static readonly XName s_typeElementName = s_gpxNamespace + "type";
		private static readonly XName s_routeElementName = s_gpxNamespace + "rte";
		private static readonly XName s_routePointElementName = s_gpxNamespace + "rtept";
		private static readonly XName s_trackElementName = s_gpxNamespace + "trk";
		private static readonly XName s_trackSegmentElementName = s_gpxNamespace + "trkseg";
		private static readonly XName s_trackPointElementName = s_gpxNamespace + "trkpt";
		private static readonly XName s_elevationElementName = s_gpxNamespace + "ele";
		private static readonly XName s_courseElementName = s_gpxNamespace + "course";
		private static readonly XName s_distanceElementName = s_gpxNamespace + "distance";
		private static readonly XmlWriterSettings s_xmlWriterSettings = new XmlWriterSettings()
		{
			Indent = true,
			OmitXmlDeclaration = true,
			CloseOutput = false,
		};
		#endregion
	}
}
