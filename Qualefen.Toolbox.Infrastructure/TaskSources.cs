using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;

namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// A task over one outing.
    /// </summary>
    public interface ISingleTaskSource : ITaskSource, IDistanceModeManager, IComparisonModeManager
    {
        DataSelection DataSelection { get; }

        event EventHandler DataSelectionChanged;
    }

    /// <summary>
    /// A task comparing a current lap with a datum (reference) lap, with the cursors of both kept
    /// in step.
    /// </summary>
    public interface IComparisonTaskSource : ITaskSource, IDistanceModeManager, IComparisonModeManager
    {
        DataSelection CurrentDataSelection { get; }

        event EventHandler CurrentDataSelectionChanged;

        DataSelection DatumDataSelection { get; }

        event EventHandler DatumDataSelectionChanged;

        /// <summary>
        /// The task's start/finish line extension; null when the task has none.
        /// </summary>
        PdrStartFinishLineTaskExtension StartFinishLineTaskExtension { get; }

        long CurrentCursorTime { get; set; }

        long DatumCursorTime { get; set; }

        long GetCurrentCursorTime(long cursorTime);

        long GetDatumCursorTime(long cursorTime);

        long GetCurrentCursorTimeMatchingDistanceAtDatumCursorTime(long cursorTime);

        long GetDatumCursorTimeMatchingDistanceAtCurrentCursorTime(long cursorTime);
    }
}
