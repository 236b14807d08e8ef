/*
 * Two-valued enum, Automatic or Prompt, whose display labels the attribute ties to
 * DefinitionsResources.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
	[EnumResourceManagerForLabels(typeof (DefinitionsResources))]
	public enum ManualExportFilePathMode
	{
        Automatic = 0,
        Prompt = 1
    }
}
