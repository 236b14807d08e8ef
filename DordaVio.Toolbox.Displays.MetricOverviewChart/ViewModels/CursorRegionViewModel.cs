/*
 * Keeps MetricCursorValuesViewModels as one entry per distinct metric name. Each entry collects
 * every MetricViewModel with that QuantifiedName.Name from any of the chart's inner metric
 * collections. The chart's MetricViewModels is a collection of collections, so CollectionChanged
 * is handled at two levels: outer changes add or drop whole inner collections with their
 * subscriptions, and inner changes add or drop single metrics. Both levels go through
 * AddCursorValuesViewModels and RemoveCursorValuesViewModels. These create an entry when the first
 * metric of a name arrives and drop it when the last one leaves. Dispose detaches the handlers
 * from the chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	public class CursorRegionViewModel : IDisposable
	{
		public ObservableCollection<MetricCursorValuesViewModel> MetricCursorValuesViewModels { get; } =
			new ObservableCollection<MetricCursorValuesViewModel>();

		public CursorRegionViewModel(ChartViewModel chartViewModel)
		{
			if (chartViewModel == null)
			{
				throw new ArgumentNullException("chartViewModel");
			}

			m_chartViewModel = chartViewModel;
			// Subscribes to the outer collection and to each inner one, and groups the metrics the
			// chart already holds. The inner collections are remembered so Dispose and Reset can
			// unsubscribe from them after they have left the chart.
			m_chartViewModel.MetricViewModels.CollectionChanged += m_chartViewModel_MetricViewModels_CollectionChanged;
			foreach (var metricViewModels in m_chartViewModel.MetricViewModels)
			{
				metricViewModels.CollectionChanged += metricViewModels_CollectionChanged;
				m_subscribedMetricViewModelCollections.Add(metricViewModels);

				AddCursorValuesViewModels(metricViewModels);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Unsubscribes from the outer collection and from every remembered inner one, then
		/// releases the chart reference; the entries in MetricCursorValuesViewModels are left as
		/// they are.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_chartViewModel.MetricViewModels.CollectionChanged -= m_chartViewModel_MetricViewModels_CollectionChanged;
				foreach (var metricViewModels in m_subscribedMetricViewModelCollections)
				{
					metricViewModels.CollectionChanged -= metricViewModels_CollectionChanged;
				}
				m_subscribedMetricViewModelCollections.Clear();
				m_chartViewModel = null;
			}
		}

		#endregion

		/// <summary>
		/// Old inner collections are processed before new ones, so a Replace first ungroups and
		/// unsubscribes the outgoing collection's metrics and then groups the incoming one.
		/// </summary>
		private void m_chartViewModel_MetricViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					if (e.OldItems != null)
					{
						foreach (ObservableCollection<MetricViewModel> metricViewModels in e.OldItems)
						{
							metricViewModels.CollectionChanged -= metricViewModels_CollectionChanged;
							m_subscribedMetricViewModelCollections.Remove(metricViewModels);

							RemoveCursorValuesViewModels(metricViewModels);
						}
					}
					if (e.NewItems != null)
					{
						foreach (ObservableCollection<MetricViewModel> metricViewModels in e.NewItems)
						{
							metricViewModels.CollectionChanged += metricViewModels_CollectionChanged;
							m_subscribedMetricViewModelCollections.Add(metricViewModels);

							AddCursorValuesViewModels(metricViewModels);
						}
					}
					break;
				// Applies the outer collection's starting indices to the cursor-value entries, one
				// Move per moved item; moving two items from index 0 to 3 calls Move(0, 3) and
				// then Move(1, 4).
				case NotifyCollectionChangedAction.Move:
					{
						var newIndex = e.NewStartingIndex;
						var oldIndex = e.OldStartingIndex;
						for (int i = 0; i < e.NewItems.Count; i++)
						{
							MetricCursorValuesViewModels.Move(oldIndex, newIndex);
							++newIndex;
							++oldIndex;
						}
					}
					break;
				// Reset supplies no OldItems, so every subscription is dropped through the
				// remembered list and the grouping is rebuilt from what the chart now holds.
				case NotifyCollectionChangedAction.Reset:
					{
						MetricCursorValuesViewModels.Clear();
						foreach (var metricViewModels in m_subscribedMetricViewModelCollections)
						{
							metricViewModels.CollectionChanged -= metricViewModels_CollectionChanged;
						}
						m_subscribedMetricViewModelCollections.Clear();

						foreach (var metricViewModels in m_chartViewModel.MetricViewModels)
						{
							metricViewModels.CollectionChanged += metricViewModels_CollectionChanged;
							m_subscribedMetricViewModelCollections.Add(metricViewModels);

							AddCursorValuesViewModels(metricViewModels);
						}
					}
					break;
				default:
					throw new UnexpectedEnumValueException("e.Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
			}
		}

		/// <summary>
		/// Handles single-metric changes inside one inner collection; subscriptions stay as they
		/// are because the collection itself remains in the chart.
		/// </summary>
		private void metricViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					if (e.OldItems != null)
					{
						RemoveCursorValuesViewModels(e.OldItems.Cast<MetricViewModel>());
					}
					if (e.NewItems != null)
					{
						AddCursorValuesViewModels(e.NewItems.Cast<MetricViewModel>());
					}
					break;
				case NotifyCollectionChangedAction.Move:
					{
						// Reorders entries to follow m_chartViewModel.MetricNames: the entry for
						// the name at position i is moved to index i, so with names B, A and
						// entries A, B the first pass moves B from 1 to 0.
						var index = 0;
						foreach (var name in m_chartViewModel.MetricNames)
						{
							// Get the corresponding ViewModel to move
							var oldIndex = MetricCursorValuesViewModels.IndexOf(
								MetricCursorValuesViewModels.FirstOrDefault(c => c.Name.Equals(name.Name)));

							MetricCursorValuesViewModels.Move(oldIndex, index);
							++index;
						}
					}
					break;
				// Rebuilds from every inner collection, not only the sender, because the Clear
				// also empties entries that other collections fill.
				case NotifyCollectionChangedAction.Reset:
					{
						MetricCursorValuesViewModels.Clear();
						foreach (var metricViewModels in m_chartViewModel.MetricViewModels)
						{
							AddCursorValuesViewModels(metricViewModels);
						}
					}
					break;
				default:
					throw new UnexpectedEnumValueException("e.Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
			}
		}

		/// <summary>
		/// An entry for a new name is appended at the end; the Contains check keeps a metric from
		/// appearing twice in its entry if it arrives more than once.
		/// </summary>
		private void AddCursorValuesViewModels(IEnumerable<MetricViewModel> metrics)
		{
			foreach (var metric in metrics)
			{
				var cursorValues = MetricCursorValuesViewModels
					.Where(c => c.Name.Equals(metric.QuantifiedName.Name))
					.FirstOrDefault();
				if (cursorValues == null)
				{
					cursorValues = new MetricCursorValuesViewModel(metric.QuantifiedName.Name, m_chartViewModel);
					MetricCursorValuesViewModels.Add(cursorValues);
				}

				if (!cursorValues.MetricViewModels.Contains(metric))
				{
					cursorValues.MetricViewModels.Add(metric);
				}
			}
		}

		/// <summary>
		/// Metrics whose name has no entry are ignored; an entry is removed once its last metric is
		/// taken out, so no empty entries remain.
		/// </summary>
		private void RemoveCursorValuesViewModels(IEnumerable<MetricViewModel> metrics)
		{
			foreach (var metric in metrics)
			{
				var cursorValues = MetricCursorValuesViewModels.FirstOrDefault(c => c.Name.Equals(metric.QuantifiedName.Name));
				if (cursorValues != null)
				{
					cursorValues.MetricViewModels.Remove(metric);
					if (!cursorValues.MetricViewModels.Any())
					{
						MetricCursorValuesViewModels.Remove(cursorValues);
					}
				}
			}
		}

		private ChartViewModel m_chartViewModel;
		private readonly ObservableCollection<ObservableCollection<MetricViewModel>> m_subscribedMetricViewModelCollections =
			new ObservableCollection<ObservableCollection<MetricViewModel>>();
	}

}
