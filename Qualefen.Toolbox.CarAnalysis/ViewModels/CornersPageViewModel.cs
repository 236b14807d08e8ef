using System;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using DordaVio;

namespace Qualefen.Toolbox.CarAnalysis.ViewModels
{
	///////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// ViewModel for UI page for analyzing corners
	/// </summary>
	///////////////////////////////////////////////////////////////////////////////
	public class CornersPageViewModel : NotificationObject, IDisposable
	{
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="taskSource">provides access to the data sources</param>
		/// <param name="mapSettings">object containing the current map settings</param>
		/// <param name="currentMap">object containing the current track map</param>
		/// <param name="datumMap">object containing the datum map</param>
		/// <param name="channelAliasResolver">used to resolve channel names</param>
		/// <param name="metricAliasResolver">used to resolve metric aliases</param>
		///////////////////////////////////////////////////////////////////////////
		public CornersPageViewModel(IComparisonTaskSource taskSource,
									IMapSettings mapSettings,
									ICurrentMapModel currentMap,
									IDatumMapModel datumMap,
									ChannelAliasResolver channelAliasResolver,
									MetricAliasResolver metricAliasResolver)
		{
			// Registers this instance in the shared Prism/Unity container, so later resolutions of
			// CornersPageViewModel return this object.
			PrismUnityContainer.Instance.RegisterInstance(this);

			DataSource = taskSource;
			MapSettings = mapSettings;
			CurrentMap = currentMap;
			DatumMap = datumMap;

			// Only the datum selection present at construction is observed. If it is null, no
			// events are hooked and IsDatumLoaded stays false for the life of this instance.
			m_datumDataSelection = taskSource.DatumDataSelection;

			if (m_datumDataSelection != null)
			{
				// Terminating unhooks both handlers and drops the reference, after which
				// IsDatumLoaded reports false.
				m_datumDataSelection.Terminating += m_datumDataSelection_Terminating;
				m_datumDataSelection.OutingChanged += m_datumDataSelection_OutingChanged;
			}

			ChannelAliasResolver = channelAliasResolver;
			MetricAliasResolver = metricAliasResolver;
			DisplayChannels = new DisplayGroupCollection();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object providing access to the data source
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IComparisonTaskSource DataSource { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object contain map settings, like track segment
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IMapSettings MapSettings { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object containing the current track map
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ICurrentMapModel CurrentMap { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object containing the track map from the comparison session
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IDatumMapModel DatumMap { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets a value indicating whether or not comparison data selection has been loaded
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public bool IsDatumLoaded
		{
			get
			{
				// True only while a datum selection is held and that selection currently has an
				// outing. OutingChanged re-raises this property; Terminating clears the selection.
				return m_datumDataSelection != null &&
						m_datumDataSelection.Outing != null;
			}
		}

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
		/// Gets the groups of channels to display in the view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public DisplayGroupCollection DisplayChannels { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Dispose of resources
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Dispose of resources
		/// </summary>
		/// <param name="disposing">true if resources should be disposed</param>
		///////////////////////////////////////////////////////////////////////////
		protected virtual void Dispose(Boolean disposing)
		{
			// With disposing false nothing is touched, because the event sources may no longer be
			// valid.
			if (disposing)
			{
				CleanUpDatumDataSelection();
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when comparison data selection is about to terminate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_datumDataSelection_Terminating(object sender, EventArgs e)
		{
			CleanUpDatumDataSelection();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the comparison data selection has a new outing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_datumDataSelection_OutingChanged(object sender, EventArgs e)
		{
			// A new or removed outing changes the IsDatumLoaded result, so bindings are told to
			// re-read it.
			RaisePropertyChanged(() => IsDatumLoaded);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Unhook from, and clear, the comparison data selection
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void CleanUpDatumDataSelection()
		{
			// Both Terminating and Dispose can reach this. The null check makes the second call do
			// nothing. Unsubscribing removes the selection's references to this view model.
			if (m_datumDataSelection != null)
			{
				m_datumDataSelection.Terminating -= m_datumDataSelection_Terminating;
				m_datumDataSelection.OutingChanged -= m_datumDataSelection_OutingChanged;
				m_datumDataSelection = null;
			}
		}

		private DataSelection m_datumDataSelection;
	}
}
