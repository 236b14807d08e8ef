using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.Assets;
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using System.Windows.Threading;

namespace Qualefen.Toolbox.Models
{
	/// <summary>
	/// A model for selecting which parts of an outing to review.
	/// </summary>
	public class TimeRegionsModel : NotificationObject, ITimeRegionsModel, ISelectableCollection<ITimeRegion>
	{
		/// <summary>
		/// Builds the time region model from the data selection, examing the signals for available time regions.
		/// </summary>
		/// <param name="dataSelection">The data selection.</param>
		/// <param name="taskSource">The comparison task source.</param>
		public TimeRegionsModel(DataSelection dataSelection, IComparisonTaskSource taskSource)
		{
			if (dataSelection == null) { throw new ArgumentNullException("dataSelection"); }
			if (taskSource == null) { throw new ArgumentNullException("taskSource"); }

			TimeRegions = new ObservableCollection<ITimeRegion>();
			this.m_dataSelection = dataSelection;
			TaskSource = taskSource;

			if (m_dataSelection != null)
			{
				m_timeRegions = m_dataSelection.TimeRegions;
				m_timeRegions.Terminating += new EventHandler(m_timeRegions_Terminating);
				m_timeRegions.Changed += new EventHandler(m_timeRegions_Changed);
				m_dataSelection.Terminating += new EventHandler(m_dataSelection_Terminating);
				m_dataSelection.OutingChanged += new EventHandler(m_dataSelection_OutingChanged);
				m_dataSelection.TimesChanged += new EventHandler(m_dataSelection_TimesChanged);
				m_selectedTimeRegion = m_dataSelection.TimeRegion;
			}

			PopulateTimeRegions();
		}

		#region IDisposable Members

		/// <summary>
		/// Called to dispose of the resources used by this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of any resources held by the view model.
		/// </summary>
		/// <param name="disposing">True if the view model is being disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				TimeRegions.Clear();
				TimeRegions = null;
				CleanupDataSelection();
			}
		}

		#endregion

		#region TimeRegions

		/// <summary>
		/// The collection of time regions.
		/// </summary>
		public ObservableCollection<ITimeRegion> TimeRegions { get; private set; }

		/// <summary>
		/// Raised when the collection of time regions changes.
		/// </summary>
		public event EventHandler TimeRegionsChanged;

		/// <summary>
		/// Called when the time regions are changed.
		/// </summary>
		protected virtual void OnTimeRegionsChanged()
		{
            if (TimeRegionsChanged != null) { TimeRegionsChanged(this, EventArgs.Empty); }
		}


		#endregion

		#region SelectedTimeRegion

		/// <summary>
		/// The selected time region.
		/// </summary>
		public TimeRegion SelectedTimeRegion
		{
			get { return m_selectedTimeRegion; }
			set
			{
				if (value != m_selectedTimeRegion)
				{
					m_selectedTimeRegion = value;
					SynchronizeSelectedTimeRegions();
					// The value is written to the shared selection only when it differs, so a
					// value that came from there is not written back.
					if (m_dataSelection != null && value != m_dataSelection.TimeRegion)
					{
						m_dataSelection.TimeRegion = value;
					}
					OnSelectedTimeRegionChanged();
				}
			}
		}

		/// <summary>
		/// Raised when the selected time region is changed.
		/// </summary>
		public event EventHandler SelectedTimeRegionChanged;

		/// <summary>
		/// Called when the selected time region has changed.
		/// </summary>
		protected virtual void OnSelectedTimeRegionChanged()
		{
			RaisePropertyChanged(() => SelectedTimeRegion);
			if (SelectedTimeRegionChanged != null) { SelectedTimeRegionChanged(this, EventArgs.Empty); }
		}

		#endregion

		#region Private

		#region Cleanup

		/// <summary>
		/// Cleans up all the data selection and time region model.
		/// </summary>
		private void CleanupDataSelection()
		{
			CleanupTimeRegions();
			if (m_dataSelection != null)
			{
				// A fresh delegate removes the handler because delegates compare equal by target
				// and method.
				m_dataSelection.Terminating -= new EventHandler(m_dataSelection_Terminating);
				m_dataSelection.OutingChanged -= new EventHandler(m_dataSelection_OutingChanged);
				m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
				m_dataSelection = null;
			}
		}

		/// <summary>
		/// Cleans up all the time regions.
		/// </summary>
		private void CleanupTimeRegions()
		{
			if (m_timeRegions != null)
			{
				m_timeRegions.Terminating -= new EventHandler(m_timeRegions_Terminating);
				m_timeRegions.Changed -= new EventHandler(m_timeRegions_Changed);
				m_timeRegions = null;
			}
		}

		/// <summary>
		/// Called when the data selection may have changed.
		/// </summary>
		/// <param name="sender">The originator of the event.</param>
		/// <param name="e">Empty event args.</param>
		private void m_dataSelection_OutingChanged(object sender, EventArgs e)
		{
			// Makes the next populate select the fastest region instead of matching the previous
			// selection.
			m_outingChanged = true;
			// Clearing the list is what makes DoUpdate repopulate. A times change alone leaves the
			// list alone and only refreshes the selected flags.
			TimeRegions.Clear();
			Update();
		}

		/// <summary>
		/// Called when the data selection may have changed.
		/// </summary>
		/// <param name="sender">The originator of the event.</param>
		/// <param name="e">Empty event args.</param>
		private void m_dataSelection_TimesChanged(object sender, EventArgs e)
		{
			Update();
		}

		private void Update()
		{
			if (!m_updating)
			{
				m_updating = true;
				// Snapshot taken so DoUpdate raises the change only if the selection really moved
				// while the refresh was pending.
				m_selectedTimeRegionAtStartOfUpdate = m_selectedTimeRegion;
				// Deferring to the dispatcher lets several events in a row, such as an outing
				// change followed by a times change, collapse into one refresh. m_updating stays
				// true until DoUpdate runs.
				Dispatcher.CurrentDispatcher.InvokeAsync(new Action(DoUpdate));
			}
			else
			{
				// While a refresh is pending, keep following the shared selection so DoUpdate
				// compares against its latest value.
				m_selectedTimeRegion = (m_dataSelection != null) ? m_dataSelection.TimeRegion : null;
			}
		}

		private void DoUpdate()
		{
			if (TimeRegions == null) { return; }
			m_selectedTimeRegion = (m_dataSelection != null) ? m_dataSelection.TimeRegion : null;
			if (!TimeRegions.Any())
			{
				PopulateTimeRegions();
			}
			SynchronizeSelectedTimeRegions();
			m_updating = false;
			if (m_selectedTimeRegionAtStartOfUpdate != m_selectedTimeRegion) { OnSelectedTimeRegionChanged(); }
		}

		/// <summary>
		/// Called when the data selection is terminating.
		/// </summary>
		/// <param name="sender">Data selection terminating.</param>
		/// <param name="e">Empty event args.</param>
		private void m_dataSelection_Terminating(object sender, EventArgs e)
		{
			CleanupDataSelection();
		}

		/// <summary>
		/// Called when the time regions are terminating.
		/// </summary>
		/// <param name="sender">The time regions.</param>
		/// <param name="e">Empty event args.</param>
		private void m_timeRegions_Terminating(object sender, EventArgs e)
		{
			CleanupTimeRegions();
		}

		/// <summary>
		/// Called when the time regions changed.
		/// </summary>
		/// <param name="sender">The time regions.</param>
		/// <param name="e">Empty event args.</param>
		private void m_timeRegions_Changed(object sender, EventArgs e)
		{
			TimeRegions.Clear();
			Update();
		}

		#endregion

		#region TimeRegions

		/// <summary>
		/// Populates the time regions.
		/// </summary>
		private void PopulateTimeRegions()
		{
            TimeRegions.Clear();

            if (m_dataSelection != null && m_timeRegions != null)
            {
                // Nothing is listed until a region is selected, so with no selection the list
                // stays empty.
                if ((m_selectedTimeRegion != null) && (m_dataSelection != null))
                {
                    // Out-lap and in-lap are the first and last of the visible regions, so hiding
                    // regions changes which laps get those labels.
                    IEnumerable<TimeRegion> regions = (m_dataSelection.ShowHiddenRegions) ? m_timeRegions : m_timeRegions.Where(region => !region.Hidden);

                    if (regions.Any())
                    {
                        bool isFastestLap = (TaskSource.StartFinishLineTaskExtension.TrackType == DordaVio.Toolbox.TrackType.Closed);

                        // On fastest-lap tracks the first and last regions are the out-lap and
                        // in-lap, so they are left out of the search and the shortest remaining
                        // range wins. With 5 regions, Skip(1).Take(3) searches only the middle
                        // three. With fewer than 3 regions nothing is searched and fastest is
                        // null.
                        TimeRegion fastest = (isFastestLap ? regions.Skip(1).Take(regions.Count() - 2).OrderBy(region => region.Range) : regions.OrderBy(region => region.Range)).FirstOrDefault();

                        if (m_outingChanged)
                        {
                            m_outingChanged = false;
                            // Falls back to the first region when there is no fastest, for example
                            // with fewer than 3 laps on a fastest-lap track.
                            m_selectedTimeRegion = fastest ?? regions.First();
                            m_dataSelection.TimeRegion = m_selectedTimeRegion;
                        }
                        else
                        {
                            // Picks the region that overlaps the old selection the most. With a
                            // selection of 10–20, a region of 15–30 overlaps by 5 and one of 0–12
                            // by 2, so 15–30 is chosen. Disjoint regions give negative values, so
                            // the nearest one still wins. On ties, the earlier region in the list
                            // is kept.
                            IEnumerable<TimeRegion> newRegions = regions.OrderByDescending(r => Math.Min(r.End, m_selectedTimeRegion.End) - Math.Max(r.Start, m_selectedTimeRegion.Start));
                            TimeRegion enclosing = newRegions.FirstOrDefault();

                            if (enclosing != m_selectedTimeRegion)
                            {
                                m_selectedTimeRegion = enclosing;
                                m_dataSelection.TimeRegion = enclosing;
                            }
                        }

                        foreach (TimeRegion region in regions)
                        {
                            // Selection is by overlap, so a range built by SelectRange marks every
                            // lap it touches.
                            bool selected = m_selectedTimeRegion.Intersects(region);
                            bool isFastest = region == fastest;
                            // False only for the out-lap and in-lap on fastest-lap tracks.
                            bool other = !isFastestLap || ((region != regions.First()) && (region != regions.Last()));

                            TimeRegion regionToAdd = region;
                            if (isFastestLap && regions.Any())
                            {
                                if (region == regions.First())
                                {
                                    //First lap cannot be the fastest, is the out-lap.
                                    regionToAdd = new TimeRegion(region.Start, region.End, ToolboxAssets.Name_OutLap, region.Hidden);
                                }
                                else if (region == regions.Last())
                                {
                                    //Last lap cannot be the fastest, is the in-lap.
                                    regionToAdd = new TimeRegion(region.Start, region.End, ToolboxAssets.Name_InLap, region.Hidden);
                                }
                            }

                            TimeRegions.Add(new TimeRegionModel(regionToAdd, selected, isFastest, other));
                        }
                    }
                }
            }

            OnTimeRegionsChanged();
        }

		/// <summary>
		/// Called to synchronize which time regions are selected.
		/// </summary>
		private void SynchronizeSelectedTimeRegions()
		{
			// With no selection, each entry keeps its previous IsSelected flag.
			if (m_selectedTimeRegion != null)
			{
				foreach (TimeRegionModel trm in this.TimeRegions)
				{
					trm.IsSelected = m_selectedTimeRegion.Intersects(trm.Region);
				}
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The data selection.
		/// </summary>
		private DataSelection m_dataSelection;

		/// <summary>
		/// The time regions of the data selection.
		/// </summary>
		private DordaVio.DataAnalysis.TimeRegions m_timeRegions;

		/// <summary>
		/// The currenly selected time region.
		/// </summary>
		private TimeRegion m_selectedTimeRegion;

		/// <summary>
		/// True during updates.
		/// </summary>
		private bool m_updating = false;
		/// <summary>
		/// True when the outing has changed.
		/// </summary>
		private bool m_outingChanged = false;
		/// <summary>
		/// The selected time region at the start of updates.
		/// </summary>
		private TimeRegion m_selectedTimeRegionAtStartOfUpdate;
		#endregion

		#endregion
		public System.Collections.ObjectModel.ObservableCollection<ITimeRegion> Items
		{
			get { return TimeRegions; }
		}

		protected Qualefen.Toolbox.Infrastructure.IComparisonTaskSource TaskSource { get; private set; }


		/// <summary>
		/// Called to select a range of time regions.
		/// </summary>
		/// <param name="from">The first time region.</param>
		/// <param name="to">The second time region.</param>
		public void SelectRange(Qualefen.Toolbox.Infrastructure.ITimeRegion from, Qualefen.Toolbox.Infrastructure.ITimeRegion to)
		{
			// Spans from the start of from to the end of to. The order of the two is not checked,
			// so from should come first.
			SelectedTimeRegion = new TimeRegion(from.Region.Start, to.Region.End);
		}

		public void SelectDefault()
		{
			// Relies on the IsFastest flag set during population. Does nothing when the list is
			// empty or has no fastest region.
			var fastest = TimeRegions.FirstOrDefault(region => region.IsFastest);
			if (fastest != null)
			{
				SelectedTimeRegion = fastest.Region;
			}
		}
	}
}
