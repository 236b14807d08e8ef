/*
 * The two name sources the resource chooser can filter on.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.Controls.Definitions
{
    [EnumResourceManagerForLabels(typeof(DefinitionsResources))]
    public enum SourceType
    {
        Channel,
        BitFieldChannel,
    }
}
