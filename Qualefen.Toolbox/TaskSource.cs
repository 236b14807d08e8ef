/*
 * Serves as a base model for a view over one outing task, forwarding distance-mode and
 * comparison-mode state and change events from shared managers. Assigning Task moves the
 * DataSelectionsChanged and DatumChanged subscriptions to the new task, raises TaskChanged and
 * then calls OnDataSelectionsChanged, so derived classes refresh through the virtual hooks. Source
 * is a plain property that raises SourceChanged when it changes. Dispose detaches every
 * subscription so that the task and managers stop calling into this instance.
 */
using System;
using System.Linq;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.Infrastructure;
using DordaVio.Toolbox;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Provides the model for an outing task. Classes that inherit from this class represent a view over an Outing that is stored in the .adm file
    /// </summary>
    public abstract class TaskSource : IDistanceModeManager, IComparisonModeManager, IDisposable
    {
        /// <summary>
        /// Both managers must be non-null, because their events are subscribed here. Because Task
        /// is assigned through its setter, OnTaskChanged and any derived OnDataSelectionsChanged
        /// override run before the derived class's constructor body.
        /// </summary>
        public TaskSource(Task task, ADM source, IDistanceModeManager distanceModeManager, IComparisonModeManager comparisonModeManager, StartFinishLineMode defaultStartFinishLineMode)
        {
            this.Task = task;
            this.Source = source;

            m_distanceModeManager = distanceModeManager;
            m_distanceModeManager.IsDistanceModeChanged += m_distanceModeManager_IsDistanceModeChanged;

            m_comparisonModeManager = comparisonModeManager;
            m_comparisonModeManager.ComparisonModeChanged += m_comparisonModeManager_ComparisonModeChanged;

            // SingleOrDefault throws if the task carries more than one start/finish line
            // extension; if it carries none, no mode is applied.
            StartFinishLineTaskExtension = task.Extensions.OfType<PdrStartFinishLineTaskExtension>().SingleOrDefault();
            if (StartFinishLineTaskExtension != null)
                StartFinishLineTaskExtension.Mode = defaultStartFinishLineMode;
        }

        ~TaskSource()
        {
            // With disposing false nothing is released, because event subscriptions are only
            // removed on explicit disposal.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (m_distanceModeManager != null)
                {
                    m_distanceModeManager.IsDistanceModeChanged -= m_distanceModeManager_IsDistanceModeChanged;
                    // Clearing the manager reference makes the IsDistanceMode getter fall back to
                    // false after disposal.
                    m_distanceModeManager = null;
                }

                if (m_comparisonModeManager != null)
                {
                    m_comparisonModeManager.ComparisonModeChanged -= m_comparisonModeManager_ComparisonModeChanged;
                    // After disposal the ComparisonMode getter returns SameLap.
                    m_comparisonModeManager = null;
                }

                if (m_task != null)
                {
                    // The task reference is kept, but its handlers are detached so that later task
                    // events no longer reach this instance.
                    m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                    m_task.DatumChanged -= m_task_DatumChanged;
                }
            }
        }

        public PdrStartFinishLineTaskExtension StartFinishLineTaskExtension { get; private set; }

        public Boolean IsDistanceMode
        {
            get { return m_distanceModeManager == null ? false : m_distanceModeManager.IsDistanceMode; }
            set { m_distanceModeManager.IsDistanceMode = value; }
        }
        public event EventHandler IsDistanceModeChanged;
        /// <summary>
        /// Re-raises the manager's event with this instance as the sender.
        /// </summary>
        private void m_distanceModeManager_IsDistanceModeChanged(Object sender, EventArgs e)
        {
            if (this.IsDistanceModeChanged != null)
                this.IsDistanceModeChanged(this, e);
        }

        public ComparisonMode ComparisonMode
        {
            get { return m_comparisonModeManager == null ? ComparisonMode.SameLap : m_comparisonModeManager.ComparisonMode; }
            set { m_comparisonModeManager.ComparisonMode = value; }
        }
        public event EventHandler ComparisonModeChanged;
        private void m_comparisonModeManager_ComparisonModeChanged(Object sender, EventArgs e)
        {
            if (this.ComparisonModeChanged != null)
                this.ComparisonModeChanged(this, e);
        }

        /// <summary>
        /// Encapsulates functions that interogate and modify an Outing within an ADM.
        /// </summary>
        public Task Task
        {
            get
            {
                return m_task;
            }
            set
            {
                // Assigning the same task is a no-op, so no handlers are duplicated and no change
                // notifications are raised.
                if (value != m_task)
                {
                    if (m_task != null)
                    {
                        m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                        m_task.DatumChanged -= m_task_DatumChanged;
                    }

                    m_task = value;

                    if (m_task != null)
                    {
                        m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                        m_task.DatumChanged += m_task_DatumChanged;
                    }

                    // OnTaskChanged also calls OnDataSelectionsChanged, so a new task always
                    // triggers a data refresh in derived classes.
                    OnTaskChanged();
                }
            }
        }
        private void m_task_DataSelectionsChanged(Object sender, EventArgs e)
        {
            OnDataSelectionsChanged();
        }
        protected virtual void OnDataSelectionsChanged()
        {
        }
        private void m_task_DatumChanged(Object sender, EventArgs e)
        {
            OnDatumChanged();
        }
        protected virtual void OnDatumChanged()
        {
        }
        public event EventHandler TaskChanged;
        protected virtual void OnTaskChanged()
        {
            if (this.TaskChanged != null)
                this.TaskChanged(this, EventArgs.Empty);

            OnDataSelectionsChanged();
        }

        /// <summary>
        /// The ADM within which the task exists
        /// </summary>
        public ADM Source
        {
            get
            {
                return m_source;
            }
            set
            {
                // Raised only on an actual reference change; during construction there are no
                // subscribers yet.
                if (value != m_source)
                {
                    m_source = value;
                    OnSourceChanged();
                }
            }
        }
        public event EventHandler SourceChanged;
        private void OnSourceChanged()
        {
            if (this.SourceChanged != null)
                this.SourceChanged(this, EventArgs.Empty);
        }

        private ADM m_source;
        private Task m_task;

        private IDistanceModeManager m_distanceModeManager;
        private IComparisonModeManager m_comparisonModeManager;
    }
}
