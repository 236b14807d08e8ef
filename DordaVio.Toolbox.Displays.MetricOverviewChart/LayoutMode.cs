/*
 * Two layout choices for the chart's series: Overlaid or Tiled.
 */
namespace DordaVio.Toolbox.Displays.MetricOverviewChart
{
	public enum LayoutMode
	{
		Overlaid,
		Tiled,
	}
}
