// Stand-in for more of the Bing Maps WPF control (not served by the package feed): the members the
// Toolbox's map controls (Qualefen.Toolbox) call. Without the map service there is no imagery; the modes
// and credentials are kept, the view is set from locations, a map-items control lays its items
// on a MapLayer, and a pushpin is placed on its layer at its location.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF
{
    /// <summary>
    /// The rectangle of latitudes and longitudes that holds the given locations.
    /// </summary>
    public class LocationRect
    {
        public LocationRect(IEnumerable<Location> locations)
        {
            var list = locations.ToList();
            North = list.Max(l => l.Latitude);
            South = list.Min(l => l.Latitude);
            East = list.Max(l => l.Longitude);
            West = list.Min(l => l.Longitude);
        }

        public LocationRect(double north, double west, double south, double east)
        {
            North = north;
            West = west;
            South = south;
            East = east;
        }

        public double North { get; private set; }
        public double South { get; private set; }
        public double East { get; private set; }
        public double West { get; private set; }

        public double Width { get { return East - West; } }
        public double Height { get { return North - South; } }

        public Location Center { get { return new Location((North + South) / 2, (East + West) / 2, 0); } }

        public bool Intersects(LocationRect rect)
        {
            return rect.West <= East && rect.East >= West && rect.South <= North && rect.North >= South;
        }
    }

    public abstract class CredentialsProvider
    {
    }

    public class ApplicationIdCredentialsProvider : CredentialsProvider
    {
        public ApplicationIdCredentialsProvider(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; private set; }
    }

    public class CredentialsInvalidException : Exception
    {
    }

    public class LoadingErrorEventArgs : EventArgs
    {
        public LoadingErrorEventArgs(Exception loadingException)
        {
            LoadingException = loadingException;
        }

        public Exception LoadingException { get; private set; }
    }

    public abstract class MapMode
    {
    }

    public class MercatorMode : MapMode
    {
    }

    public class AerialMode : MercatorMode
    {
        public bool Labels { get; set; }
    }

    /// <summary>
    /// Content placed on the map.
    /// </summary>
    public class MapItemsControl : ItemsControl
    {
        static MapItemsControl()
        {
            var layer = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(MapLayer)));
            layer.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(MapItemsControl), new FrameworkPropertyMetadata(layer));
        }
    }

    /// <summary>
    /// A marker at a location.
    /// </summary>
    public class Pushpin : ContentControl
    {
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(Location), typeof(Pushpin), new FrameworkPropertyMetadata((d, e) => MapLayer.SetPosition(d, (Location)e.NewValue)));

        public Location Location
        {
            get { return (Location)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }
    }
}

namespace Microsoft.Maps.MapControl.WPF.Overlays
{
    public enum DistanceUnit
    {
        KilometersMeters,
        MilesFeet,
    }

    /// <summary>
    /// The map's scale bar.
    /// </summary>
    public class Scale : Control
    {
        public DistanceUnit DistanceUnit { get; set; }
    }
}
