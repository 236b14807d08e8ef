/*
 * Names the two ways something can be triggered, manually or automatically; the attribute ties the
 * enum to the project's resource class.
 */
using Qualefen.UI.Converters;
using PropertyResources = DordaVio.Toolbox.Export.Metrics.Properties.Resources;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    [EnumResourceManagerForLabels(typeof(PropertyResources))]
    public enum TriggerType
    {
        Manual,
        
        Automatic
    }
}
