using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
	/// <summary>
	/// Memebrs from the time region model that need to be visible to others.
	/// </summary>
	public interface ITimeRegionsModel : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// The collection of time regions affected by the selection model.
		/// </summary>
		ObservableCollection<Qualefen.Toolbox.Infrastructure.ITimeRegion> TimeRegions { get; }

		/// <summary>
		/// Raised when the collection of time regions is changed.
		/// </summary>
		event EventHandler TimeRegionsChanged;

		/// <summary>
		/// The selected time region.
		/// </summary>
		TimeRegion SelectedTimeRegion { get; }

		/// <summary>
		/// Raised when a different time region is selected.
		/// </summary>
		event EventHandler SelectedTimeRegionChanged;
	}
}
