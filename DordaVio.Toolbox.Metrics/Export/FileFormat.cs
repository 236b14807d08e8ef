/*
 * Export formats the exporters accept, labelled through the assembly's Resources class by the
 * attribute.
 */
using Qualefen.UI.Converters;
using DordaVio.Toolbox.Metrics.Properties;

namespace DordaVio.Toolbox.Metrics.Export
{
	[EnumResourceManagerForLabels(typeof(Resources))]
	public enum FileFormat
	{
		Excel,
		ExcelXls,
		Matlab,
		TabDelimitedAscii,
		Xml
	}
}
