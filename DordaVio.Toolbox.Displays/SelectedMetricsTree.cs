/*
 * A tree of the chosen metrics, built from the metric resources and the selected-metric
 * shared-state slot.
 */
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Properties;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
	sealed class SelectedMetricsTree : SelectedItemsTree<QuantifiedName>
	{
		public SelectedMetricsTree()
			: base(Resources.Metrics, StandardSharedState.SelectedMetric)
		{
		}
	}
}
