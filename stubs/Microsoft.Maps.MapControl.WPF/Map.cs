// Stand-in for the map controls of the Bing Maps WPF control (not served by the package feed):
// Map shows no imagery; it keeps its centre and zoom level and turns locations into viewport
// points with the spherical Mercator projection of 256-pixel map tiles, and back. It keeps its
// credentials and mode and sets its view to fit locations. MapLayer is a panel of map
// content and MapPolyline the line element that 044's trajectory line draws itself on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapEventArgs : EventArgs
    {
    }

    public class Map : Control
    {
        private Location m_center = new Location();
        private double m_zoomLevel = 1;

        public Location Center
        {
            get { return m_center; }
            set { m_center = value; OnViewChangeOnFrame(); }
        }

        public double ZoomLevel
        {
            get { return m_zoomLevel; }
            set { m_zoomLevel = value; OnViewChangeOnFrame(); }
        }

        /// <summary>
        /// Raised on each change of the view.
        /// </summary>
        public event EventHandler<MapEventArgs> ViewChangeOnFrame;

        /// <summary>
        /// Raised when a change of the view has finished.
        /// </summary>
        public event EventHandler<MapEventArgs> ViewChangeEnd;

        /// <summary>
        /// Raised when the map cannot load; never here, as nothing is loaded.
        /// </summary>
        public event EventHandler<LoadingErrorEventArgs> LoadingError;

        public CredentialsProvider CredentialsProvider { get; set; }

        public MapMode Mode { get; set; }

        /// <summary>
        /// The view is set at once, so the target is the current view.
        /// </summary>
        public Location TargetCenter
        {
            get { return new Location(m_center.Latitude, m_center.Longitude, m_center.Altitude); }
        }

        public double TargetZoomLevel
        {
            get { return m_zoomLevel; }
        }

        /// <summary>
        /// The locations at the corners of the viewport.
        /// </summary>
        public LocationRect BoundingRectangle
        {
            get
            {
                Location northWest = ViewportPointToLocation(new Point(0, 0));
                Location southEast = ViewportPointToLocation(new Point(ActualWidth, ActualHeight));
                return new LocationRect(northWest.Latitude, northWest.Longitude, southEast.Latitude, southEast.Longitude);
            }
        }

        public void SetView(Location center, double zoomLevel)
        {
            SetView(center, zoomLevel, 0);
        }

        public void SetView(Location center, double zoomLevel, double heading)
        {
            m_center = center;
            m_zoomLevel = zoomLevel;
            OnViewChangeOnFrame();
        }

        /// <summary>
        /// Centres the locations and takes the greatest zoom level (at most maxZoomLevel) at which
        /// they fit inside the margin.
        /// </summary>
        public void SetView(IEnumerable<Location> locations, Thickness margin, double heading, double maxZoomLevel)
        {
            var rect = new LocationRect(locations);
            double width = Math.Max(1, ActualWidth - margin.Left - margin.Right);
            double height = Math.Max(1, ActualHeight - margin.Top - margin.Bottom);
            Point northWest = ToPixels(new Location(rect.North, rect.West), 0);
            Point southEast = ToPixels(new Location(rect.South, rect.East), 0);
            double spanX = Math.Max(southEast.X - northWest.X, 1e-9);
            double spanY = Math.Max(southEast.Y - northWest.Y, 1e-9);
            double zoomLevel = Math.Min(maxZoomLevel, Math.Log(Math.Min(width / spanX, height / spanY), 2));
            SetView(rect.Center, zoomLevel, heading);
        }

        public Location ViewportPointToLocation(Point viewportPoint)
        {
            double size = 256 * Math.Pow(2, m_zoomLevel);
            Point center = ToPixels(m_center);
            double x = (viewportPoint.X - ActualWidth / 2 + center.X) / size;
            double y = (viewportPoint.Y - ActualHeight / 2 + center.Y) / size;
            double latitude = 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
            return new Location(latitude, x * 360 - 180);
        }

        private void OnViewChangeOnFrame()
        {
            ViewChangeOnFrame?.Invoke(this, new MapEventArgs());
            ViewChangeEnd?.Invoke(this, new MapEventArgs());
        }

        public Point LocationToViewportPoint(Location location)
        {
            Point point = ToPixels(location);
            Point center = ToPixels(m_center);
            return new Point(point.X - center.X + ActualWidth / 2, point.Y - center.Y + ActualHeight / 2);
        }

        private Point ToPixels(Location location)
        {
            return ToPixels(location, m_zoomLevel);
        }

        private static Point ToPixels(Location location, double zoomLevel)
        {
            double size = 256 * Math.Pow(2, zoomLevel);
            double sinLatitude = Math.Sin(location.Latitude * Math.PI / 180);
            double x = (location.Longitude + 180) / 360;
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);
            return new Point(x * size, y * size);
        }
    }

    public class MapLayer : Panel
    {
    }

    public class MapPolyline : Control
    {
        public LocationCollection Locations { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }
}
