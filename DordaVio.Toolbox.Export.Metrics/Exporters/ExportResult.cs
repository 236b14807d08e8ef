/*
 * Five states, Loading, Active, Succeeded, Failed and Cancelled, whose labels the attribute takes
 * from the project Resources.
 */
using Qualefen.UI.Converters;

using DordaVio.Toolbox.Export.Metrics.Properties;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
	[EnumResourceManagerForLabels(typeof(Resources))]
	public enum ExportResult
	{
		Loading,
		Active,
		Succeeded,
		Failed,
		Cancelled
	}
}
