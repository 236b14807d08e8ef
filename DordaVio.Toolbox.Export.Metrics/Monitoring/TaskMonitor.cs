/*
 * Mirrors one task's data selections as DataSelectionMonitor objects and keeps its own list in
 * step with the owning AdmMonitor's shared DataSelections collection. HookupDataSelections
 * compares the task's current selections with the monitors; it runs at construction and on every
 * DataSelectionsChanged. Every removal path takes a monitor out of both collections and disposes
 * it. When the task terminates, this monitor asks its parent AdmMonitor to dispose and drop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.Toolbox.Export.Metrics.Monitoring
{
    /// <summary>
    /// Monitor for a task.
    /// </summary>
    public class TaskMonitor
        : IDisposable
    {
        /// <summary>
        /// Instantiates a new TaskMonitor instance.
        /// </summary>
        /// <param name="parent">
        /// The parent ADM monitor.
        /// </param>
        /// <param name="task">
        /// The task to monitor.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="task"/> is null.
        /// </exception>
        internal TaskMonitor(AdmMonitor parent, DordaVio.DataAnalysis.Task task)
        {
            if (ReferenceEquals(parent, null))
            {
                throw new ArgumentNullException(nameof(parent));
            }
            if (ReferenceEquals(task, null))
            {
                throw new ArgumentNullException(nameof(task));
            }

            m_parent = parent;
            Task = task;

            // These are subscribed before the first hookup, and Dispose removes both handlers.
            Task.DataSelectionsChanged += Task_DataSelectionsChanged;
            Task.Terminating += Task_Terminating;

            HookupDataSelections();
        }

        /// <summary>
        /// This is the owning AdmMonitor, used to update its shared DataSelections collection and
        /// to remove this monitor.
        /// </summary>
        private AdmMonitor m_parent;

        #region IDisposable

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The list is cleared only after the loop, because removing items from a List during a
        /// foreach over it throws.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Task.DataSelectionsChanged -= Task_DataSelectionsChanged;
                Task.Terminating -= Task_Terminating;

                foreach (var dataSelection in m_dataSelections)
                {
                    m_parent.DataSelections.Remove(dataSelection);
                    dataSelection.Dispose();
                }

                m_dataSelections.Clear();
            }
        }

        #endregion

        #region Task

        /// <summary>
        /// Gets the task being monitored.
        /// </summary>
        public DordaVio.DataAnalysis.Task Task { get; private set; }

        #endregion

        #region Event Handling

        private void Task_DataSelectionsChanged(object sender, EventArgs e)
        {
            HookupDataSelections();
        }

        /// <summary>
        /// AdmMonitor.RemoveTask disposes this monitor, which also clears its data selection
        /// monitors from the shared collection.
        /// </summary>
        private void Task_Terminating(object sender, EventArgs e)
        {
            m_parent.RemoveTask(this);
        }

        /// <summary>
        /// Holds one monitor for each data selection of Task.
        /// </summary>
        private List<DataSelectionMonitor> m_dataSelections = new List<DataSelectionMonitor>();

        /// <summary>
        /// Both queries are copied with ToList so the lists can change inside the loops. Stale
        /// monitors are removed before new ones are added, and each new monitor goes into the local
        /// list before the shared collection.
        /// </summary>
        private void HookupDataSelections()
        {
            // Remove any missing data selections.
            foreach (var dataSelectionMonitor in
                m_dataSelections
                .Where(d => !Task.DataSelections.Contains(d.DataSelection))
                .ToList())
            {
                m_parent.DataSelections.Remove(dataSelectionMonitor);
                m_dataSelections.Remove(dataSelectionMonitor);
                dataSelectionMonitor.Dispose();
            }

            // Add any new data selections.
            foreach (var dataSelection in
                Task.DataSelections
                .Where(d => !m_dataSelections.Select(m => m.DataSelection).Contains(d))
                .ToList())
            {
                var dataSelectionMonitor = new DataSelectionMonitor(this, dataSelection);
                m_dataSelections.Add(dataSelectionMonitor);
                m_parent.DataSelections.Add(dataSelectionMonitor);
            }
        }

        /// <summary>
        /// A DataSelectionMonitor calls this when its data selection terminates. It is removed from
        /// the shared collection first, then from the local list, and is disposed last.
        /// </summary>
        internal void RemoveDataSelection(DataSelectionMonitor dataSelection)
        {
            m_parent.DataSelections.Remove(dataSelection);
            m_dataSelections.Remove(dataSelection);
            dataSelection.Dispose();
        }

        #endregion
    }
}
