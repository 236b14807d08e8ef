using System;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.Models;
using Qualefen.UI;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.CarAnalysis.ViewModels
{
	///////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// ViewModel for the StatsPage
	/// </summary>
	///////////////////////////////////////////////////////////////////////////////
	public class StatsPageViewModel : NotificationObject, IDisposable
	{
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="taskSource">provides access to the data sources</param>
		/// <param name="timeRegions">model containing currently selected time regions</param>
		/// <param name="channelAliasResolver">
		/// used to resolve the names of the channels that will be displayed in the plots
		/// </param>
		/// <param name="metricAliasResolver">
		/// used to resolve the names of the metrics that will be displayed
		/// </param>
		///////////////////////////////////////////////////////////////////////////
		public StatsPageViewModel(IComparisonTaskSource taskSource,
			ICurrentTimeRegionsModel timeRegions,
			ChannelAliasResolver channelAliasResolver,
			MetricAliasResolver metricAliasResolver)
		{
			// Registers this instance in the shared Prism/Unity container, so later resolutions of
			// StatsPageViewModel return this object instead of building a new one. This happens
			// before any property below is assigned.
			PrismUnityContainer.Instance.RegisterInstance(this);

			DataSource = taskSource;
			TimeRegions = timeRegions;
			ChannelAliasResolver = channelAliasResolver;
			MetricAliasResolver = metricAliasResolver;
			// The four alias collections are created empty here and only here (the setters are
			// private), so views can bind to them once and see later additions.
			LapMetricAliases = new ObservableStringCollection();
			TireMetricAliases = new ObservableStringCollection();
			PerformanceMetricAliases = new ObservableStringCollection();
			VehicleHealthMetricAliases = new ObservableStringCollection();
		}


		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object providing access to the data sources
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IComparisonTaskSource DataSource { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object containing the current time-regions
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ICurrentTimeRegionsModel TimeRegions { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object used to resolve channel names
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ChannelAliasResolver ChannelAliasResolver { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object used to resolve metric names
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public MetricAliasResolver MetricAliasResolver { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the metrics to be displayed for each individual lap
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ObservableStringCollection LapMetricAliases { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the metrics related to tire configuration that will be displayed
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ObservableStringCollection TireMetricAliases { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the metrics related to performance that will be displayed
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ObservableStringCollection PerformanceMetricAliases { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the metrics related to vehicle health that will be displayed
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ObservableStringCollection VehicleHealthMetricAliases { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Dispose of resources
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public void Dispose()
		{
			// Dispose(bool) holds the release logic so that derived classes can extend it by
			// overriding. This class itself holds no subscriptions and has nothing to release.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Dispose of resources
		/// </summary>
		/// <param name="disposing">true if resources should be disposed</param>
		///////////////////////////////////////////////////////////////////////////
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
