/*
 * Wraps time regions for binding. The collection exposes its view models as an observable list and
 * forwards range and default selection to ITimeRegionsModel. Each item reads and writes its
 * selection state on its underlying ITimeRegion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.ViewModel;

using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;

namespace Qualefen.Toolbox.ViewModels
{
	public class TimeRegionViewModelCollection : NotificationObject, ISelectableCollection<TimeRegionViewModel>
	{
		#region constructors

		public TimeRegionViewModelCollection(IEnumerable<TimeRegionViewModel> timeRegions, ITimeRegionsModel model)
		{
			// The sequence is copied into a new list, so later changes to the source enumeration
			// do not show up in Items.
			Items = new ObservableCollection<TimeRegionViewModel>(timeRegions);
			m_model = model;
		}

		#endregion constructors

		#region properties

		public ObservableCollection<TimeRegionViewModel> Items
		{
			get;
			private set;
		}

		#endregion properties

		#region methods

		public void SelectRange(TimeRegionViewModel from, TimeRegionViewModel to)
		{
			// Passes the wrapped regions rather than the view models, so the model decides which
			// regions in the range become selected.
			m_model.SelectRange(from.TimeRegion, to.TimeRegion);
		}

		public void SelectDefault()
		{
			m_model.SelectDefault();
		}

		#endregion methods

		#region fields

		private ITimeRegionsModel m_model;

		#endregion fields
	}

	public class TimeRegionViewModel : NotificationObject, ISelectable
	{
		#region constructors

		public TimeRegionViewModel(ITimeRegion timeRegion)
		{
			TimeRegion = timeRegion;
		}

		#endregion constructors

		#region events

		public event EventHandler IsSelectedChanged;

		#endregion events

		#region properties

		public bool IsSelected
		{
			get
			{
				return TimeRegion.IsSelected;
			}
			// Writes through to the ITimeRegion and raises IsSelectedChanged, not PropertyChanged,
			// and only when the value actually differs.
			set
			{
				if(TimeRegion.IsSelected != value)
				{
					TimeRegion.IsSelected = value;
					OnIsSelectedChanged();
				}
			}
		}

		public ITimeRegion TimeRegion
		{
			get;
			private set;
		}

		public double ProportionOfOuting
		{
			get
			{
				return m_proportionOfOuting;
			}
			// Unlike IsSelected, this setter and the DesiredWidth setter raise PropertyChanged on
			// every assignment, even when the value is unchanged.
			set
			{
				m_proportionOfOuting = value;
				RaisePropertyChanged(() => ProportionOfOuting);
			}
		}

		public double DesiredWidth
		{
			get
			{
				return m_desiredWidth;
			}
			set
			{
				m_desiredWidth = value;
				RaisePropertyChanged(() => DesiredWidth);
			}
		}

		#endregion properties

		#region methods

		protected virtual void OnIsSelectedChanged()
		{
			if(IsSelectedChanged != null)
			{
				IsSelectedChanged(this, EventArgs.Empty);
			}
		}

		#endregion methods

		#region fields

		private double m_proportionOfOuting;
		private double m_desiredWidth;

		#endregion fields
	}
}
