/*
 * Plain pair of integer coordinates with no validation or change notification.
 */
using DordaVio.Toolbox.Displays.MetricOverviewChart.SyncfusionCustomEditors;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	internal class PreviewDataPointViewModel
	{
		public int X { get; set; }

		public int Y { get; set; }
    }
}
