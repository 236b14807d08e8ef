/*
 * Keeps one TaskMonitor for each task of a single ADM, creating and disposing them as the ADM's
 * task list changes. The task monitors fill the shared DataSelections collection exposed here.
 * CleanUp removes the subscriptions made in the constructor; it runs on Dispose or when the ADM
 * raises Terminating, and afterwards ADM is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DordaVio.Toolbox.Export.Metrics.Monitoring
{
    /// <summary>
    /// Monitor for an ADM.
    /// </summary>
    public sealed class AdmMonitor
        : IDisposable
    {
        /// <summary>
        /// Instantiates a new AdmMonitor
        /// </summary>
        /// <param name="adm">The ADM to monitor.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="adm"/> is null.
        /// </exception>
        internal AdmMonitor(DordaVio.DataAnalysis.ADM adm)
        {
            if (ReferenceEquals(adm, null))
            {
                throw new ArgumentNullException(nameof(adm));
            }
            ADM = adm;

            // These are subscribed before the existing tasks are wrapped, and CleanUp is the only
            // place they are removed.
            ADM.TasksChanged += ADM_TasksChanged;
            ADM.Terminating += ADM_Terminating;

            foreach (var task in ADM.Tasks)
            {
                m_tasks.Add(new TaskMonitor(this, task));
            }
        }

        #region ADM

        /// <summary>
        /// Gets the ADM being monitored.
        /// </summary>
        public DordaVio.DataAnalysis.ADM ADM { get; private set; }

        #endregion

        #region Tasks

        /// <summary>
        /// Gets the data selections belonging to the tasks in
        /// the ADM being monitored.
        /// </summary>
        public ObservableCollection<DataSelectionMonitor> DataSelections { get; } =
            new ObservableCollection<DataSelectionMonitor>();

        /// <summary>
        /// Holds one monitor per watched task and is kept in step with ADM.Tasks by
        /// ADM_TasksChanged.
        /// </summary>
        private readonly List<TaskMonitor> m_tasks = new List<TaskMonitor>();

        #endregion

        #region IDisposable

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        private void CleanUp()
        {
            // Disposing each task monitor also takes its data selection monitors out of
            // DataSelections.
            foreach (var task in m_tasks)
            {
                task.Dispose();
            }
            m_tasks.Clear();

            // The null check lets CleanUp run a second time, for example Terminating followed by
            // Dispose, without touching an ADM that is already cleared.
            if (!ReferenceEquals(ADM, null))
            {
                ADM.TasksChanged -= ADM_TasksChanged;
                ADM.Terminating -= ADM_Terminating;

                ADM = null;
            }
        }

        #endregion

        #region Event Handling

        private void ADM_Terminating(object sender, EventArgs e)
        {
            CleanUp();
        }

        /// <summary>
        /// Compares the monitors with ADM.Tasks. Monitors whose task has disappeared are disposed
        /// and dropped first, then a monitor is created for each task not yet watched. Both queries
        /// are copied with ToList so that m_tasks can change inside the loops.
        /// </summary>
        private void ADM_TasksChanged(object sender, EventArgs e)
        {
            // Remove any missing tasks.
            foreach (var taskMonitor in
                m_tasks
                .Where(m => !ADM.Tasks.Contains(m.Task))
                .ToList())
            {
                RemoveTask(taskMonitor);
            }

            // Add any new tasks.
            foreach (var task in
                ADM.Tasks
                .Where(t => !m_tasks.Select(m => m.Task).Contains(t))
                .ToList())
            {
                m_tasks.Add(new TaskMonitor(this, task));
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// A TaskMonitor also calls this when its task terminates. The monitor is disposed before
        /// it is taken out of the list.
        /// </summary>
        internal void RemoveTask(TaskMonitor task)
        {
            task.Dispose();
            m_tasks.Remove(task);
        }

        #endregion
    }
}
