using Qualefen.Toolbox;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// A map that takes no user input, for showing locations only.
    /// </summary>
    public class StaticMapControl : MapControl
    {
        /// <summary>
        /// Passed to MarginProportion so locations are inset from the viewport edge.
        /// </summary>
        private const double DefaultStaticMarginProportion = 0.3;


        /// <summary>
        /// Initializes static members of the <see cref="StaticMapControl"/> class.
        /// </summary>
        static StaticMapControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(StaticMapControl), new FrameworkPropertyMetadata(typeof(StaticMapControl)));
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="StaticMapControl"/> class.
        /// </summary>
        public StaticMapControl()
        {
            // Make this control non-interactive, i.e. a static map.
            this.IsEnabled = false;

            // Set various properties to emulate pin/viewport behaviour expected for static maps.
            this.MarginProportion = DefaultStaticMarginProportion;
            // The viewport is not refitted when the selected locations change.
            this.ZoomFollowsSelectedLocations = false;
            // The map zoom follows the control size both when it grows and when it shrinks.
            this.ZoomOnResizeMode = MapZoomOnResizeMode.ZoomInAndOut;
            this.ShowLabels = true;
        }
    }
}
