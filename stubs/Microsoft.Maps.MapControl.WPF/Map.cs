// Stand-in for the map controls of the Bing Maps WPF control (not served by the package feed):
// Map shows no imagery; it keeps its centre and zoom level and turns locations into viewport
// points with the spherical Mercator projection of 256-pixel map tiles. MapLayer is a panel of map
// content and MapPolyline the line element that 044's trajectory line draws itself on.
using System;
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

        private void OnViewChangeOnFrame()
        {
            ViewChangeOnFrame?.Invoke(this, new MapEventArgs());
        }

        public Point LocationToViewportPoint(Location location)
        {
            Point point = ToPixels(location);
            Point center = ToPixels(m_center);
            return new Point(point.X - center.X + ActualWidth / 2, point.Y - center.Y + ActualHeight / 2);
        }

        private Point ToPixels(Location location)
        {
            double size = 256 * Math.Pow(2, m_zoomLevel);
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
