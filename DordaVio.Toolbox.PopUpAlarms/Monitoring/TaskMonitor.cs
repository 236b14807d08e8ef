using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Monitoring
{
    /// <summary>
    /// Monitors changes to a <see cref="Task"/>.
    /// </summary>
    internal class TaskMonitor
         : IDisposable
    {
        /// <summary>
        /// These collections are passed down to every data selection and outing monitor this task
        /// creates.
        /// </summary>
        private ObservableCollection<ChannelDefinition> m_channels;
        private ObservableCollection<OutingMonitor> m_outings;
        private AdmMonitor m_parent;
        /// <summary>
        /// Holds one monitor per data selection in the task, kept in step by HookupDataSelections.
        /// </summary>
        private List<DataSelectionMonitor> m_dataSelections = new List<DataSelectionMonitor>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskMonitor"/> class.
        /// </summary>
        /// <param name="channels">The channels provided by this instance.</param>
        /// <param name="outings">The outings provided by this instance.</param>
        /// <param name="parent">The parent <see cref="AdmMonitor"/>.</param>
        /// <param name="task">The task.</param>
        public TaskMonitor(ObservableCollection<ChannelDefinition> channels, ObservableCollection<OutingMonitor> outings, AdmMonitor parent, Task task)
        {
            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }
            if (outings == null)
            {
                throw new ArgumentNullException("outings");
            }
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            m_channels = channels;
            m_outings = outings;
            m_parent = parent;
            Task = task;
            Task.DataSelectionsChanged += new EventHandler(Task_DataSelectionsChanged);
            Task.Terminating += new EventHandler(Task_Terminating);
            // Creates monitors for data selections that already exist when the task is attached.
            HookupDataSelections();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This has no null guard, so a second Dispose runs again against the same task.
                Task.DataSelectionsChanged -= new EventHandler(Task_DataSelectionsChanged);
                Task.Terminating -= new EventHandler(Task_Terminating);
                foreach (var monitor in m_dataSelections)
                {
                    monitor.Dispose();
                }
                // Each child is disposed before the list is cleared, so each child detaches from
                // its own selection and outing.
                m_dataSelections.Clear();
            }
        }

        /// <summary>
        /// Gets the task.
        /// </summary>
        /// <value class="property-description">The task.</value>
        public Task Task { get; private set; }

        /// <summary>
        /// Handles the DataSelectionsChanged event of the Task.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Task_DataSelectionsChanged(object sender, EventArgs e)
        {
            HookupDataSelections();
        }

        /// <summary>
        /// Handles the Terminating event of the Task control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Task_Terminating(object sender, EventArgs e)
        {
            // The parent is expected to dispose this monitor in response.
            m_parent.RemoveTask(this);
        }

        /// <summary>
        /// Hooks up the data selection monitors.
        /// </summary>
        private void HookupDataSelections()
        {
            // ToList takes a snapshot, so items can be removed from m_dataSelections inside the
            // loop without invalidating the enumeration.
            foreach (var monitor in (from m in m_dataSelections where !Task.DataSelections.Contains(m.DataSelection) select m).ToList())
            {
                // The monitor is disposed before removal so its outing monitor leaves the shared
                // outings list.
                monitor.Dispose();
                m_dataSelections.Remove(monitor);
            }
            // Only selections with no monitor yet get one, so calling this repeatedly never
            // creates duplicate monitors for a selection.
            foreach (var selection in (from d in Task.DataSelections where !(from m in m_dataSelections select m.DataSelection).Contains(d) select d).ToList())
            {
                var monitor = new DataSelectionMonitor(m_channels, m_outings, this, selection);
                m_dataSelections.Add(monitor);
            }
        }

        /// <summary>
        /// Removes a data selection.
        /// </summary>
        /// <param name="dataSelection">The data selection.</param>
        internal void RemoveDataSelection(DataSelectionMonitor dataSelection)
        {
            // Reached from a child's Terminating handler; disposing first detaches the child from
            // the selection that is terminating.
            dataSelection.Dispose();
            m_dataSelections.Remove(dataSelection);
        }
    }
}
