/*
 * Forces a MapLayer to run measure, arrange and render again by bumping an attached int property
 * whose metadata flags all three. A null layer is ignored.
 */
using Microsoft.Maps.MapControl.WPF;
using System.Windows;

namespace DordaVio.Toolbox.Displays.AerialMap.Controls
{
    public static class MapLayerExtensions
    {
        public static void ForceMeasure(this MapLayer mapLayer)
        {
            if (mapLayer != null)
            {
                // Incrementing rather than storing a fixed value makes every call a real change,
                // so the Affects flags fire each time; from the default 0 the first call stores 1,
                // the next 2.
                SetForceMeasure(mapLayer, GetForceMeasure(mapLayer) + 1);
            }
        }

        static int GetForceMeasure(DependencyObject mapLayer)
        {
            return (int)mapLayer.GetValue(ForceMeasureProperty);
        }

        static void SetForceMeasure(DependencyObject mapLayer, int value)
        {
            mapLayer.SetValue(ForceMeasureProperty, value);
        }

        // Using a DependencyProperty as the backing store for ForceMeasure.  This enables animation, styling, binding, etc...
        static DependencyProperty ForceMeasureProperty = DependencyProperty.RegisterAttached("ForceMeasure", typeof(int), typeof(MapLayerExtensions), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
    }
}
