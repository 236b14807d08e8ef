/*
 * Declares a time-regions model that is also a selectable collection of regions, and can report
 * and signal changes to whether several regions may be selected.
 */
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using System;

namespace Qualefen.Toolbox.Models
{
    #region Interfaces

    public interface ICurrentTimeRegionsModel
        : ITimeRegionsModel, ISelectableCollection<ITimeRegion>
    {
        bool AllowMultiSelect { get; }

        event EventHandler AllowMultiSelectChanged;
    }

    #endregion
}
