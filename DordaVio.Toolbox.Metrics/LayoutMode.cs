/*
 * A horizontal or vertical table layout, labelled through the assembly's Resources class by the
 * attribute.
 */
using Qualefen.UI.Converters;
using DordaVio.Toolbox.Metrics.Properties;

namespace DordaVio.Toolbox.Metrics
{
	[EnumResourceManagerForLabels(typeof(Resources))]
	public enum LayoutMode
	{
		Horizontal,
		Vertical
	}
}
