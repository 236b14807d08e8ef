// Stand-in for the map controls of the Bing Maps WPF control (not served by the package feed):
// Map shows no imagery; it keeps its centre and zoom level and turns locations into viewport
// points with the spherical Mercator projection of 256-pixel map tiles, and back. It keeps its
// credentials and mode and sets its view to fit locations. Its children lie on a MapLayer, a
// panel that places each child with a position at that location's viewport point and lays the
// others over the whole map; MapPolyline is the line element that the trajectory lines draw
// themselves on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapEventArgs : EventArgs
    {
    }

    [ContentProperty("Children")]
    public class Map : Control
    {
        private Location m_center = new Location();
        private double m_zoomLevel = 1;
        private readonly MapLayer m_layer = new MapLayer();

        public Map()
        {
            AddVisualChild(m_layer);
        }

        /// <summary>
        /// The content shown over the map.
        /// </summary>
        public UIElementCollection Children
        {
            get { return m_layer.Children; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_layer;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_layer.Measure(constraint);
            return new Size();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            m_layer.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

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

        /// <summary>
        /// Every layer places its content again for the new view.
        /// </summary>
        private void OnViewChangeOnFrame()
        {
            InvalidateLayers(this);
            ViewChangeOnFrame?.Invoke(this, new MapEventArgs());
            ViewChangeEnd?.Invoke(this, new MapEventArgs());
        }

        private static void InvalidateLayers(DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                (child as MapLayer)?.InvalidateArrange();
                InvalidateLayers(child);
            }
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
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached("Position", typeof(Location), typeof(MapLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static Location GetPosition(DependencyObject element)
        {
            return (Location)element.GetValue(PositionProperty);
        }

        public static void SetPosition(DependencyObject element, Location value)
        {
            element.SetValue(PositionProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(availableSize);
            return new Size();
        }

        /// <summary>
        /// A child with a position is centred on its viewport point in the map that holds this
        /// layer; any other child covers the layer.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            DependencyObject map = this;
            while (map != null && !(map is Map))
                map = VisualTreeHelper.GetParent(map);

            foreach (UIElement child in InternalChildren)
            {
                Location position = GetPosition(child);
                if (position == null || map == null)
                    child.Arrange(new Rect(finalSize));
                else
                {
                    Point point = ((Map)map).LocationToViewportPoint(position);
                    child.Arrange(new Rect(new Point(point.X - child.DesiredSize.Width / 2, point.Y - child.DesiredSize.Height / 2), child.DesiredSize));
                }
            }
            return finalSize;
        }
    }

    public class MapPolyline : Control
    {
        public static readonly DependencyProperty LocationsProperty =
            DependencyProperty.Register("Locations", typeof(LocationCollection), typeof(MapPolyline), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public LocationCollection Locations
        {
            get { return (LocationCollection)GetValue(LocationsProperty); }
            set { SetValue(LocationsProperty, value); }
        }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }
}
