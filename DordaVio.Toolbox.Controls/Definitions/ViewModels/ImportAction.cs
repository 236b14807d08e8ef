/*
 * Choices for an import that meets a name already in use.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    [EnumResourceManagerForLabels(typeof(DefinitionsResources))]
    public enum ImportAction
    {
        Rename,
        Overwrite,
    }
}
