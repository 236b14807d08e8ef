/*
 * Enumerations for import conflict choices, basic view kinds and tree node kinds; ImportAction
 * display labels come from the project resources.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.AdvancedMath
{
    [EnumResourceManagerForLabels(typeof(Properties.Resources))]
    public enum ImportAction
    {
        Overwrite,
        Rename,
        DoNotImport
    }

    public enum BasicViewType
    {
        Channels,
        Events,
        Metrics
    }

    public enum TreeNodeItemType
    {
        RootFolder,
        Folder,
        File
    }
}
