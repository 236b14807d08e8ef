/*
 * Three ways to draw a series: as lines, points or bars.
 */
namespace DordaVio.Toolbox.Displays.MetricOverviewChart
{
	public enum SeriesStyle
	{
		Lines,
		Points,
		Bars,
	}
}
