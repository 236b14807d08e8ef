/*
 * Wraps one DataSelection for the chart. It owns a Metrics collection: added MetricViewModels get
 * value view models built and their Y-axis colour set, and removed ones are disposed. Data,
 * metric-selection and colour changes from the base class become work on the chart. Data changes
 * are not applied at once: SetDirty records flags and changed region identifiers and posts a
 * single ProcessDirty to the dispatcher. That pass tries a per-region update or rebuilds every
 * value view model. Start time changes scroll the chart to the region that contains the new time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	

	public class DataSelectionViewModel : TimeRegionsDataSelectionItem
	{
		public ChartViewModel ChartViewModel { get; }

		public ObservableCollection<MetricViewModel> Metrics { get; } =
			new ObservableCollection<MetricViewModel>();

		/// <summary>
		/// Compared by reference, so a new brush of the same colour still counts as a change,
		/// raises BrushChanged and, with UseDataSelectionColor set, recolours every metric's Y
		/// axis.
		/// </summary>
		public SolidColorBrush Brush
		{
			get { return m_brush; }
			private set
			{
				if (!ReferenceEquals(value, m_brush))
				{
					m_brush = value;
					OnBrushChanged();

					if (UseDataSelectionColor)
					{
						foreach (var metricViewModel in Metrics)
						{
							metricViewModel.YAxis.Color = Brush;
						}
					}
				}
			}
		}
		public event EventHandler BrushChanged;
		private void OnBrushChanged()
		{
			if (BrushChanged != null) BrushChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Switching recolours all current metrics at once, either to the selection's brush or back
		/// to each metric's own brush; metrics added later get the same choice in HookupViewModels.
		/// </summary>
		public bool UseDataSelectionColor
		{
			get
			{
				return m_useDataSelectionColor;
			}
			set
			{
				if (value != m_useDataSelectionColor)
				{
					m_useDataSelectionColor = value;
					foreach (var metricViewModel in Metrics)
					{
						metricViewModel.YAxis.Color = m_useDataSelectionColor ? Brush : metricViewModel.Brush;
					}
				}
			}
		}

		internal DataSelectionViewModel(DataSelection dataSelection, ChartViewModel chartViewModel)
			: base(dataSelection, chartViewModel.Control)
		{
			if (dataSelection == null)
			{
				throw new ArgumentNullException("dataSelection");
			}

			if (chartViewModel == null)
			{
				throw new ArgumentNullException("chartViewModel");
			}

			ChartViewModel = chartViewModel;

			Metrics.CollectionChanged += Metrics_CollectionChanged;

			// The field is set directly, so construction raises no BrushChanged and touches no Y
			// axis.
			m_brush = Color.ToBrush();
			ScrollToSelectedTimeRegion();
		}

		protected override void Dispose(bool disposing)
		{
			m_isDisposed = true;
			if (disposing)
			{
				// Clearing while still subscribed raises Reset, so Metrics_CollectionChanged
				// disposes every hooked-up metric before the handler is removed.
				Metrics.Clear();

				Metrics.CollectionChanged -= Metrics_CollectionChanged;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets each value's Index to the Index of the chart series entry with the same AxisValue,
		/// or to -1 when the chart has none.
		/// </summary>
		public void RefreshValueIndices()
		{
			if (ChartViewModel != null)
			{
				var valueViewModels = ChartViewModel.OrderedChartSeries;

				foreach (var metricViewModel in Metrics)
				{
					foreach (var valueViewModel in metricViewModel.Values)
					{
						var matchingValue =
							valueViewModels
							.Where(v => v.AxisValue == valueViewModel.AxisValue)
							.FirstOrDefault();

						valueViewModel.Index = matchingValue == null ? -1 : matchingValue.Index;
					}
				}
			}
		}

		public void RefreshMetricProperties(QuantifiedName quantifiedName)
		{
			var metric = Metrics.Where(m => m.QuantifiedName.Name.Equals(quantifiedName.Name)).FirstOrDefault();
			if (metric != null)
			{
				metric.UpdateProperties();
			}
		}

		public void RefreshValueViewModels()
		{
			SetDirty(DirtyFlags.ValueViewModels);
		}

		protected override void OnDataChanged(DataSelectionItemDataChangedEventArgs e)
		{
			if (ChartViewModel != null)
			{
				if (e.ChangedRegions != null)
				{
					// The dictionary keys act as a set of pending region identifiers; Except skips
					// those already pending, so Add cannot hit a duplicate key: pending {2} plus
					// changed {2, 4} adds only 4.
					foreach (var changedRegion in e.ChangedRegions.Except(m_dirtyRegions.Keys))
					{
						m_dirtyRegions.Add(changedRegion, null);
					}
					SetDirty(DirtyFlags.Regions);
				}
				else
				{
					// Without a region list the extent of the change is unknown, so a full rebuild
					// is requested.
					SetDirty(DirtyFlags.ValueViewModels);
				}
			}

			base.OnDataChanged(e);
		}

		protected override void OnSelectedMetricsChanged()
		{
			SetDirty(DirtyFlags.ValueViewModels);

			base.OnSelectedMetricsChanged();
		}

		protected override void OnColorChanged()
		{
			Brush = Color.ToBrush();
		}

		protected override void OnStartTimeChanged()
		{
			ScrollToSelectedTimeRegion();

			base.OnStartTimeChanged();
		}

		protected override void OnIsRealTimeChanged()
		{
			if (ChartViewModel != null)
			{
				ChartViewModel.UpdateIsRealTime();
			}

			base.OnIsRealTimeChanged();
		}

		private void ScrollToSelectedTimeRegion()
		{
			if (ChartViewModel != null)
			{
				var time = StartTime;
				// Only the first region whose inclusive Start..End span holds the start time is
				// used; if the chart has no series entry for its identifier, nothing scrolls.
				foreach (var region in DataSelection.TimeRegions)
				{
					if (time >= region.Start && time <= region.End)
					{
						var valueViewModel = ChartViewModel.OrderedChartSeries
							.Where(v => v.AxisValue == region.Identifier)
							.FirstOrDefault();

						if (valueViewModel == null)
						{
							break;
						}

						ChartViewModel.Control.ScrollToIndex(valueViewModel.Index);
						break;
					}
				}
			}
		}

		private void Metrics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					if (e.OldItems != null)
					{
						UnhookViewModels(e.OldItems.Cast<MetricViewModel>());
					}
					if (e.NewItems != null)
					{
						HookupViewModels(e.NewItems.Cast<MetricViewModel>());
					}
					ChartViewModel.UpdateXAxis();
					break;

				case NotifyCollectionChangedAction.Reset:
					// The remembered list is copied first because UnhookViewModels removes from it
					// while iterating; whatever Metrics now holds is then hooked up again.
					UnhookViewModels(m_hookedUpViewModels.ToList());
					HookupViewModels(Metrics);
					break;

				case NotifyCollectionChangedAction.Move:
					break;

				default:
					throw new UnexpectedEnumValueException("Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
			}
		}

		private void HookupViewModels(IEnumerable<MetricViewModel> viewModels)
		{
			foreach (var viewModel in viewModels)
			{
				viewModel.CreateValueViewModels();
				viewModel.YAxis.Color = m_useDataSelectionColor ? Brush : viewModel.Brush;

				m_hookedUpViewModels.Add(viewModel);
			}
		}

		private void UnhookViewModels(IEnumerable<MetricViewModel> viewModels)
		{
			foreach (var viewModel in viewModels)
			{
				// Metrics are owned here and disposed as soon as they leave Metrics.
				m_hookedUpViewModels.Remove(viewModel);

				viewModel.Dispose();
			}
		}

		private enum DirtyFlags
		{
			None = 0,
			Regions = 1,
			ValueViewModels = 2,
		}

		/// <summary>
		/// Only the call that finds no flags set posts ProcessDirty to the current thread's
		/// dispatcher, and later calls before it runs just add flags. OnDataChanged with regions
		/// followed by OnSelectedMetricsChanged gives Regions|ValueViewModels and one pass.
		/// </summary>
		private void SetDirty(DirtyFlags flags)
		{
			var isDirty = m_dirty != DirtyFlags.None;
			m_dirty |= flags;
			if (!isDirty)
			{
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
				{
					ProcessDirty();
				}));
			}
		}

		private void ProcessDirty()
		{
			if (!m_isDisposed)
			{
				ChartViewModel.Control.DataSelectionDataChanged();

				if (ChartViewModel.AllowDataRefreshing)
				{
					// The per-region update is only tried when no full rebuild is pending and
					// region identifiers were collected.
					if (!m_dirty.HasFlag(DirtyFlags.ValueViewModels) && m_dirty.HasFlag(DirtyFlags.Regions) &&
						m_dirtyRegions.Any())
					{
						// Try to refresh regions, but if that fails, then we'll have to refresh ValueViewModels.
						foreach (var metric in Metrics)
						{
							if (!metric.UpdateRegions(m_dirtyRegions.Keys))
							{
								// Need to refresh the ValueViewModels.
								m_dirty |= DirtyFlags.ValueViewModels;
								break;
							}
						}
					}

					// Rebuild order: X axis first, then each metric's value view models, then
					// chart-wide indices and cursor values.
					if (m_dirty.HasFlag(DirtyFlags.ValueViewModels))
					{
						ChartViewModel.UpdateXAxis();

						foreach (var metric in Metrics)
						{
							metric.CreateValueViewModels();
						}
						ChartViewModel.RefreshValueIndices();
						ChartViewModel.Control.UpdateCursorValues();
					}
				}
				// Clearing both lets the next SetDirty schedule a new pass.
				m_dirtyRegions.Clear();
				m_dirty = DirtyFlags.None;
			}
		}

		private SolidColorBrush m_brush;

		private bool m_isDisposed;

		private bool m_useDataSelectionColor;

		// Hooked-up ViewModels - we need to remember this list so we can dispose them
		// when the Metrics collection is reset (since we won't be provided the removed items).
		private readonly List<MetricViewModel> m_hookedUpViewModels = new List<MetricViewModel>();

		private readonly Dictionary<int, object> m_dirtyRegions = new Dictionary<int, object>();

		private DirtyFlags m_dirty;
	}
}
