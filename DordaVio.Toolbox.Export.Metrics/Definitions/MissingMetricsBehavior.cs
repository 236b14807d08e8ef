/*
 * Three choices, Cancel, Ignore or Prompt, with fixed numeric values and labels taken from
 * DefinitionsResources.
 */
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
	[EnumResourceManagerForLabels(typeof(DefinitionsResources))]
	public enum MissingMetricsBehavior
	{
		Cancel = 0,
		Ignore = 1,
		Prompt = 2
	}
}
