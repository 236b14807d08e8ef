/*
 * Wraps a task over a single outing as a task source whose start/finish line comes from the datum,
 * and exposes the task's first data selection. When the base class reports that the data
 * selections changed, it finishes the base handling first and then raises DataSelectionChanged.
 */
using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Provides a task source for a task over one outing, its first data selection.
    /// </summary>
    public sealed class SingleTaskSource : TaskSource, ISingleTaskSource
    {
        public SingleTaskSource(Task task, ADM source, IDistanceModeManager distanceModeManager, IComparisonModeManager comparisonModeManager)
            : base(task, source, distanceModeManager, comparisonModeManager, StartFinishLineMode.FromDatum)
        {
        }

        /// <summary>
        /// Implements ISingleTaskSource.DataSelection.
        /// </summary>
        public DataSelection DataSelection
        {
            // Gives null rather than throwing when there is no task or the task has no selections
            // yet.
            get { return Task == null || Task.DataSelections.Count == 0 ? null : Task.DataSelections[0]; }
        }

        public event EventHandler DataSelectionChanged;

        protected override void OnDataSelectionsChanged()
        {
            base.OnDataSelectionsChanged();

            if (DataSelectionChanged != null)
                DataSelectionChanged(this, EventArgs.Empty);
        }
    }
}
