/*
 * Tracks a chosen ADM and one task within it, picked by index into that ADM's Tasks list, and
 * reports changes through SourceChanged, TaskChanged and TaskTerminating. Each setter unhooks the
 * Terminating event of the object it drops and hooks the one it takes, so termination of the ADM
 * or of the task flows back in and resets the selection. A TaskIndex of -1 means no task. Teardown
 * paths clear TaskIndex before Source, and the protected virtual On methods let a subclass act
 * around each event.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using System;
using System.Collections.Generic;

namespace DordaVio.Toolbox
{
    class DisplaySource : ITaskSource,
        IDisposable
    {
        private ADM m_source;
        /// <summary>
        /// -1 means no task is selected, and m_task is then null.
        /// </summary>
        private int m_taskIndex = -1;
        private Task m_task;

        private EventHandler m_sourceChanged;
        private EventHandler m_taskChanged;
        private EventHandler m_taskTerminating;

        public virtual event EventHandler SourceChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add
            {
                m_sourceChanged = (EventHandler)Delegate.Combine(m_sourceChanged, value);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            remove
            {
                m_sourceChanged = (EventHandler)Delegate.Remove(m_sourceChanged, value);
            }
        }

        private void raise_SourceChanged(object sender, EventArgs args)
        {
            if (m_sourceChanged != null)
                m_sourceChanged(sender, args);
        }

        public virtual event EventHandler TaskTerminating
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add
            {
                m_taskTerminating = (EventHandler)Delegate.Combine(m_taskTerminating, value);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            remove
            {
                m_taskTerminating = (EventHandler)Delegate.Remove(m_taskTerminating, value);
            }
        }

        private void raise_TaskTerminating(object sender, EventArgs args)
        {
            if (m_taskTerminating != null)
                m_taskTerminating(sender, args);
        }

        public virtual event EventHandler TaskChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add
            {
                m_taskChanged = (EventHandler)Delegate.Combine(m_taskChanged, value);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            remove
            {
                m_taskChanged = (EventHandler)Delegate.Remove(m_taskChanged, value);
            }
        }

        private void raise_TaskChanged(object sender, EventArgs args)
        {
            if (m_taskChanged != null)
                m_taskChanged(sender, args);
        }

        public DisplaySource()
        {
        }

        /// <summary>
        /// Runs when the current ADM terminates: the task is dropped first, while Source still
        /// points at the ADM, then Source is cleared, and each step raises its own change event.
        /// </summary>
        void ADMIsTerminating(object sender, EventArgs e)
        {
            TaskIndex = -1;
            Source = null;
        }

        /// <summary>
        /// TaskTerminating is raised before the index is reset, so its listeners can still read
        /// Task and TaskIndex for the task that is going away.
        /// </summary>
        void TaskIsTerminating(object sender, EventArgs e)
        {
            OnTaskTerminating(EventArgs.Empty);
            TaskIndex = -1;
        }

        private void CleanUpADM()
        {
            TaskIndex = -1;
            Source = null;
        }

        private void CleanUpTask()
        {
            TaskIndex = -1;
        }

        private void ReleaseAll()
        {
            TaskIndex = -1;
            Source = null;
        }

        protected virtual void OnTaskChanged(EventArgs e)
        {
            raise_TaskChanged(this, e);
        }

        protected virtual void OnSourceChanged(EventArgs e)
        {
            raise_SourceChanged(this, e);
        }

        protected virtual void OnTaskTerminating(EventArgs e)
        {
            raise_TaskTerminating(this, e);
        }

        public virtual ADM Source
        {
            get
            {
                return this.m_source;
            }
            set
            {
                var oldSource = this.m_source;
                if ((oldSource != value))
                {
                    if ((oldSource != null))
                    {
                        this.m_source.Terminating -= new EventHandler(this.ADMIsTerminating);
                    }
                    this.m_source = value;
                    if ((value != null))
                    {
                        this.m_source.Terminating += new EventHandler(this.ADMIsTerminating);
                    }
                    // Only Source is replaced here; TaskIndex and Task are left as they are, which
                    // is why the teardown paths reset TaskIndex themselves before clearing Source.
                    this.OnSourceChanged(EventArgs.Empty);
                }
            }
        }
        public int TaskIndex
        {
            get
            {
                return this.m_taskIndex;
            }
            set
            {
                // Changing the index from 2 to 3 unhooks Terminating on the task held for index 2,
                // clears m_task, then fetches Tasks[3] from the current Source and hooks its
                // Terminating; TaskChanged fires once at the end. Any value other than -1 needs
                // Source to be set and the index to be valid in Source.Tasks.
                var oldIndex = this.m_taskIndex;
                if ((oldIndex != value))
                {
                    if ((oldIndex != -1))
                    {
                        this.m_task.Terminating -= new EventHandler(this.TaskIsTerminating);
                        this.m_task = null;
                    }
                    this.m_taskIndex = value;
                    if ((value != -1))
                    {
                        this.m_task = this.m_source.Tasks[value];
                        this.m_task.Terminating += new EventHandler(this.TaskIsTerminating);
                    }
                    this.OnTaskChanged(EventArgs.Empty);
                }
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Task is released before Source, in the same order as ADMIsTerminating, so both
                // Terminating subscriptions are removed.
                this.TaskIndex = -1;
                this.Source = null;
            }
        }

        public virtual Task Task
        {
            get
            {
                return this.m_task;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
