/*
 * Base control that links a metric display to an ITaskSource and keeps a MetricPropertyFactory
 * built from the metric properties of that source's ADM. SetTaskSource moves the subscriptions to
 * the task source's TaskChanged and SourceChanged events, and to DataSelectionChanged when the
 * source has a single data selection. HookTaskEvents then subscribes to the current Task and calls
 * TaskDataSelectionsChanged once. The virtual handlers for task and data selection changes are
 * empty here and left for subclasses to override. Changes inside the factory invalidate the
 * control and are re-raised as a MetricPropertyFactory property change, and the factory is the
 * only state written and read during serialization.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Runtime.Serialization;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    internal class MetricControlHost : UserControl, INotifyPropertyChanged
    {
        private ITaskSource m_taskSource;
        private MetricPropertyFactory m_metricPropertyFactory;
        /// <summary>
        /// Handler delegates are created once in each constructor, so the same instances are added
        /// and removed.
        /// </summary>
        private readonly EventHandler m_admChangedHandler;
        private readonly EventHandler m_taskSourceChangedHandler;
        private EventHandler m_taskDataSelectionChangedHandler;
        private EventHandler m_taskSortOrderChangedHandler;
        private EventHandler m_taskDatumChangedHandler;
        private EventHandler m_taskTerminating;
        private EventHandler m_dataSelectionChangedHandler;

        private bool m_dirty = false;
        private Task m_task;

        /// <summary>
        /// Key under which GetObjectData writes the factory and the serialization constructor reads
        /// it back.
        /// </summary>
        const string m_metricPropertyFactoryIdentifier = "MetricProperties";

        public event EventHandler ControlDirty;

        public MetricControlHost() : base()
        {
            m_admChangedHandler = new EventHandler(this.AdmChanged);
            m_taskSourceChangedHandler = new EventHandler(this.TaskSourceChanged);
            m_taskDataSelectionChangedHandler = new EventHandler(this.TaskDataSelectionsChanged);
            m_taskDatumChangedHandler = new EventHandler(this.TaskDatumChanged);
            m_taskSortOrderChangedHandler = new EventHandler(this.TaskSortOrderChanged);
            m_taskTerminating = new EventHandler(this.TaskTerminating);
            m_dataSelectionChangedHandler = new EventHandler(this.ConnectedDataSelectionChanged);
        }

        /// <summary>
        /// Restores the factory written by GetObjectData and subscribes to it again; the task
        /// source stays null until one is set.
        /// </summary>
        protected MetricControlHost(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            m_metricPropertyFactory = (MetricPropertyFactory)info.GetValue(m_metricPropertyFactoryIdentifier, typeof(MetricPropertyFactory));
            if (m_metricPropertyFactory != null)
            {
                m_metricPropertyFactory.Changed += this.PropertySetPropertiesChanged;
                m_metricPropertyFactory.PropertyChanged += new PropertyChangedEventHandler(m_metricPropertyFactory_PropertyChanged);
            }

            m_admChangedHandler = new EventHandler(this.AdmChanged);
            m_taskSourceChangedHandler = new EventHandler(this.TaskSourceChanged);
            m_taskDataSelectionChangedHandler = new EventHandler(this.TaskDataSelectionsChanged);
            m_taskDatumChangedHandler = new EventHandler(this.TaskDatumChanged);
            m_taskSortOrderChangedHandler = new EventHandler(this.TaskSortOrderChanged);
            m_taskTerminating = new EventHandler(this.TaskTerminating);
            m_dataSelectionChangedHandler = new EventHandler(this.ConnectedDataSelectionChanged);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Setting a null source removes every task source and task subscription.
            if (disposing)
                SetTaskSource(null);

            if (disposing && m_metricPropertyFactory != null)
            {
                m_metricPropertyFactory.Changed -= this.PropertySetPropertiesChanged;
                // A new delegate for the same target and method compares equal, so this removes
                // the handler added earlier.
                m_metricPropertyFactory.PropertyChanged -= new PropertyChangedEventHandler(m_metricPropertyFactory_PropertyChanged);
                m_metricPropertyFactory.Dispose();
                m_metricPropertyFactory = null;
            }
        }
        protected virtual void TaskDataSelectionsChanged(object sender, EventArgs e) { }
        protected virtual void TaskSortOrderChanged(object sender, EventArgs e) { }
        protected virtual void TaskDatumChanged(object sender, EventArgs e) { }
        /// <summary>
        /// Drops the task subscriptions when the task ends. The task source subscriptions remain,
        /// so a later TaskChanged can hook a new task.
        /// </summary>
        protected virtual void TaskTerminating(object sender, EventArgs e) { UnHookTaskEvents(); }

        /// <summary>
        /// Runs on the task source's SourceChanged, so m_taskSource is set when it fires. It
        /// re-initialises an existing factory with the new ADM's metric properties, or with null
        /// when there is no ADM, and never creates a factory.
        /// </summary>
        protected virtual void AdmChanged(object sender, EventArgs e)
        {
            if (m_metricPropertyFactory != null)
            {
                DataAnalysis.MetricPropertyFactory factory = null;

                if (m_taskSource.Source != null)
                {
                    factory = m_taskSource.Source.MetricProperties;
                }
                m_metricPropertyFactory.Initialise(factory);
            }
        }
        private void TaskSourceChanged(object sender, EventArgs e)
        {
            // Unhooking first stops the previous task's events from reaching this control.
            UnHookTaskEvents();
            HookTaskEvents();
        }
        protected virtual void ConnectedDataSelectionChanged(object sender, EventArgs e) { }

        public DataAnalysis.ADM ADM
        {
            get { return m_taskSource.Source; }
        }

        public ITaskSource TaskSource
        {
            get { return m_taskSource; }
            set { SetTaskSource(value); }
        }

        public MetricPropertyFactory MetricPropertyFactory
        {
            get { return m_metricPropertyFactory; }
        }

        /// <summary>
        /// Null unless the task source also implements ISingleDataSelectionSource.
        /// </summary>
        public DataAnalysis.DataSelection ConnectedDataSelection
        {
            get
            {
                DataAnalysis.DataSelection connectedDataSelection = null;

                ISingleDataSelectionSource singleDataSelectionSource = m_taskSource as ISingleDataSelectionSource;

                if (singleDataSelectionSource != null)
                {
                    connectedDataSelection = singleDataSelectionSource.DataSelection;
                }

                return connectedDataSelection;
            }
        }

        /// <summary>
        /// Connect runs before the window handle is created.
        /// </summary>
        protected override void CreateHandle()
        {
            Connect();
            base.CreateHandle();
        }

        private void UnHookTaskEvents()
        {
            if (this.m_task != null)
            {
                this.m_task.Terminating -= this.m_taskTerminating;
                this.m_task.DataSelectionsChanged -= this.m_taskDataSelectionChangedHandler;
                this.m_task.DatumChanged -= this.m_taskDatumChangedHandler;
                this.m_task.SortOrderChanged -= this.m_taskSortOrderChangedHandler;
                this.m_task = null;
            }
        }
        private void HookTaskEvents()
        {
            // The factory is emptied first, so it stays empty when there is no source or ADM.
            if (m_metricPropertyFactory != null)
            {
                m_metricPropertyFactory.Initialise(null);
            }

            if (this.m_taskSource != null && this.m_taskSource.Source != null)
            {
                // The factory is created on the first hook that finds an ADM and is reused after
                // that.
                if (m_metricPropertyFactory == null)
                {
                    m_metricPropertyFactory = new MetricPropertyFactory(this.m_taskSource.Source.MetricProperties);
                    m_metricPropertyFactory.Changed += this.PropertySetPropertiesChanged;
                    m_metricPropertyFactory.PropertyChanged += new PropertyChangedEventHandler(m_metricPropertyFactory_PropertyChanged);
                }
                else
                {
                    m_metricPropertyFactory.Initialise(this.m_taskSource.Source.MetricProperties);
                }

                m_task = this.m_taskSource.Task;

                if (m_task != null)
                {
                    m_task.Terminating += m_taskTerminating;
                    m_task.DataSelectionsChanged += m_taskDataSelectionChangedHandler;
                    m_task.DatumChanged += m_taskDatumChangedHandler;
                    m_task.SortOrderChanged += m_taskSortOrderChangedHandler;

                    // Called once straight away, so subclasses see the data selections already
                    // present and not only later changes.
                    TaskDataSelectionsChanged(this, EventArgs.Empty);
                }
            }
        }
        private void SetTaskSource(ITaskSource taskSource)
        {
            // Passing the source already held returns without changes, so Connect in this class
            // leaves existing subscriptions as they are.
            if (taskSource != this.m_taskSource)
            {
                // Old subscriptions are removed before the field changes, because unsubscribing
                // needs the previous source.
                if (m_taskSource != null)
                {
                    m_taskSource.TaskChanged -= m_taskSourceChangedHandler;
                    m_taskSource.SourceChanged -= m_admChangedHandler;

                    ISingleDataSelectionSource singleDataSelectionSource = m_taskSource as ISingleDataSelectionSource;

                    if (singleDataSelectionSource != null)
                    {
                        singleDataSelectionSource.DataSelectionChanged -= m_dataSelectionChangedHandler;
                    }

                    UnHookTaskEvents();
                }

                m_taskSource = taskSource;

                if (this.m_taskSource != null)
                {
                    this.m_taskSource.TaskChanged += this.m_taskSourceChangedHandler;
                    this.m_taskSource.SourceChanged += this.m_admChangedHandler;

                    ISingleDataSelectionSource singleDataSelectionSource = m_taskSource as ISingleDataSelectionSource;

                    if (singleDataSelectionSource != null)
                    {
                        singleDataSelectionSource.DataSelectionChanged += m_dataSelectionChangedHandler;
                    }

                    HookTaskEvents();
                }
            }
        }

        protected virtual void PropertySetPropertiesChanged(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            // Repaints after any item in the factory changes.
            this.Invalidate();
        }

        private void m_metricPropertyFactory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("MetricPropertyFactory"));
        }

        protected virtual void Connect()
        {
            SetTaskSource(TaskSource);
        }

        protected void SetDirty()
        {
            SetDirty(true);
        }

        /// <summary>
        /// Raises ControlDirty whether the flag is being set or cleared.
        /// </summary>
        protected void SetDirty(bool bDirty)
        {
            m_dirty = bDirty;
            if (ControlDirty != null)
            {
                ControlDirty(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes the factory, which may be null, under the key the serialization constructor
        /// reads.
        /// </summary>
        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue(m_metricPropertyFactoryIdentifier, m_metricPropertyFactory);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
