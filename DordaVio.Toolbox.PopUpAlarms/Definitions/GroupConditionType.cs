/*
 * Enumerates group modes All and Any, with labels from the attribute's resources type.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
    [EnumResourceManagerForLabels(typeof(DefinitionsResources))]
    public enum GroupConditionType
    {
        All,
        Any
    }
}
