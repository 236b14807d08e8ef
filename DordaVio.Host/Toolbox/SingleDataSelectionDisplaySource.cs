/*
 * Extends DisplaySource with one selected DataSelection taken from the current task's
 * DataSelections list, reported through DataSelectionChanged and DataSelectionTerminating. When
 * the task changes, OnTaskChanged moves its subscription to the new task's DataSelectionsChanged
 * and picks the entry at the task's DatumIndex, or clears the selection when there is no task.
 * Later edits to that list keep the current selection if it is still present and otherwise fall
 * back to the DatumIndex entry. The DataSelection setter moves the Terminating subscription the
 * same way the base class does for ADM and task.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using System;
using System.Collections.Generic;

namespace DordaVio.Toolbox
{
    sealed class SingleDataSelectionDisplaySource : DisplaySource,
        ISingleDataSelectionSource
    {
        private DataSelection m_dataSelection;

        private EventHandler m_dataSelectionChanged;
        private EventHandler m_dataSelectionTerminating;

        /// <summary>
        /// The task whose DataSelectionsChanged this object is subscribed to; kept apart from the
        /// base Task because by the time OnTaskChanged runs the base has already switched to the
        /// new task, and the old one is still needed to unsubscribe.
        /// </summary>
        private Task m_task;

        public SingleDataSelectionDisplaySource()
        {
        }

        public event EventHandler DataSelectionChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add
            {
                m_dataSelectionChanged = (EventHandler)Delegate.Combine(m_dataSelectionChanged, value);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            remove
            {
                m_dataSelectionChanged = (EventHandler)Delegate.Remove(m_dataSelectionChanged, value);
            }
        }

        private void raise_DataSelectionChanged(object sender, EventArgs args)
        {
            if (m_dataSelectionChanged != null)
                m_dataSelectionChanged(sender, args);
        }

        public event EventHandler DataSelectionTerminating
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add
            {
                m_dataSelectionTerminating = (EventHandler)Delegate.Combine(m_dataSelectionTerminating, value);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            remove
            {
                m_dataSelectionTerminating = (EventHandler)Delegate.Remove(m_dataSelectionTerminating, value);
            }
        }

        private void raise_DataSelectionTerminating(object sender, EventArgs args)
        {
            if (m_dataSelectionTerminating != null)
                m_dataSelectionTerminating(sender, args);
        }

        protected sealed override void OnTaskChanged(EventArgs e)
        {
            if (m_task != null)
            {
                m_task.DataSelectionsChanged -= this.TaskDataSelectionsChanged;
                m_task = null;
            }
            // TaskChanged listeners are notified here, before DataSelection is updated for the new
            // task.
            base.OnTaskChanged(e);
            if (this.Task == null)
            {
                DataSelection = null;
                return;
            }
            this.SetDataSelectionToDatum();
            m_task = this.Task;
            m_task.DataSelectionsChanged += this.TaskDataSelectionsChanged;
        }

        private void OnDataSelectionChanged(EventArgs e)
        {
            this.raise_DataSelectionChanged(this, e);
        }

        private void OnDataSelectionTerminating(EventArgs e)
        {
            raise_DataSelectionTerminating(this, e);
        }
        void DataSelectionIsTerminating(object sender, EventArgs e)
        {
            // DataSelectionTerminating fires while DataSelection still refers to the terminating
            // selection; clearing it afterwards raises DataSelectionChanged.
            OnDataSelectionTerminating(EventArgs.Empty);
            DataSelection = null;
        }

        private void TaskDataSelectionsChanged(object sender, EventArgs e)
        {
            // With DataSelections [A, B, C], DatumIndex 0 and B selected, removing B means the
            // scan no longer finds it, so the selection falls back to A; if B is still in the list
            // nothing changes and no event is raised.
            if ((this.DataSelection == null))
            {
                this.SetDataSelectionToDatum();
            }
            else
            {
                int count = this.Task.DataSelections.Count;
                for (int i = 0; i < count; i++)
                {
                    if ((this.Task.DataSelections[i] == this.DataSelection))
                    {
                        return;
                    }
                }
                this.SetDataSelectionToDatum();
            }
        }

        private void SetDataSelectionToDatum()
        {
            var dataSelections = this.Task.DataSelections;
            var task = this.Task;
            // A null or empty list clears the selection; otherwise DatumIndex must be a valid
            // index into the list.
            if (dataSelections != null && dataSelections.Count > 0)
                this.DataSelection = dataSelections[task.DatumIndex];
            else
                this.DataSelection = null;
        }

        private void CleanUpDataSelection()
        {
            DataSelection = null;
        }

        private void ReleaseDataSelection()
        {
            this.DataSelection = null;
        }

        public DataSelection DataSelection
        {
            get
            {
                return this.m_dataSelection;
            }
            set
            {
                DataSelection oldSelection = this.m_dataSelection;
                if ((oldSelection != value))
                {
                    if ((oldSelection != null))
                    {
                        m_dataSelection.Terminating -= this.DataSelectionIsTerminating;
                        m_dataSelection = null;
                    }
                    this.m_dataSelection = value;
                    if ((value != null))
                    {
                        this.m_dataSelection.Terminating += this.DataSelectionIsTerminating;
                    }
                    this.OnDataSelectionChanged(EventArgs.Empty);
                }
            }
        }
        protected sealed override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block makes sure the base class still releases its task and ADM
                // subscriptions even if a DataSelectionChanged handler throws while the selection
                // is cleared.
                try
                {
                    this.DataSelection = null;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
