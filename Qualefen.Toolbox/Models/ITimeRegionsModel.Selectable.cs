using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using DordaVio.DataAnalysis;
using System;
using System.Collections.ObjectModel;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Describes what an analysis model must expose to be useful in the context of time regions.
    /// </summary>
    public interface ITimeRegionsModel : ISelectableCollection<ITimeRegion>
    {
        /// <summary>
        /// The collection of time regions.
        /// </summary>
        ObservableCollection<ITimeRegion> TimeRegions { get; }
        /// <summary>
        /// Raised when the time regions change.
        /// </summary>
        event EventHandler TimeRegionsChanged;
        /// <summary>
        /// The currently selected time region.
        /// </summary>
        /// <remarks>
        /// May be null if the user is able to see the whole session. Setting to
        /// a value that is not in the TimeRegions will throw, as a time region must
        /// be found in the TimeRegions.
        /// </remarks>
        new TimeRegion SelectedTimeRegion { get; set; }
        /// <summary>
        /// Raised when the selection changes.
        /// </summary>
        event EventHandler SelectedTimeRegionChanged;
    }
}
