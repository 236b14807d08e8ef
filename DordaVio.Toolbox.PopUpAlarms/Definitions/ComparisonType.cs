/*
 * Enumerates the two comparison kinds, labelled through the resources type in the attribute.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
    [EnumResourceManagerForLabels(typeof(DefinitionsResources))]
    public enum ComparisonType
    {
        BitFieldComparison,
        ChannelComparison
    }
}
