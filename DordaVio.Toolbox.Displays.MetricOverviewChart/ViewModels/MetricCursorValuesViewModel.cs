/*
 * Holds one cursor-region entry: a required name, the chart it belongs to, and the metrics sharing
 * that name, which CursorRegionViewModel adds and removes as the chart changes.
 */
using System;
using System.Collections.ObjectModel;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	public class MetricCursorValuesViewModel
	{
		public string Name { get; }

		public ObservableCollection<MetricViewModel> MetricViewModels { get; } =
			new ObservableCollection<MetricViewModel>();

		public ChartViewModel ChartViewModel { get; }

		public MetricCursorValuesViewModel(string name, ChartViewModel chartViewModel)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (chartViewModel == null)
			{
				throw new ArgumentNullException("chartViewModel");
			}
			
			Name = name;
			ChartViewModel = chartViewModel;
		}
	}
}
