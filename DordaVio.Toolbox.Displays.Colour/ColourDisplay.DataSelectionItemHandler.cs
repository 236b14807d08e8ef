/*
 * Keeps one DataSelectionItem for each data selection of the task supplied by a task source, in
 * the task's sort order, and publishes a new list of view models whenever that set is rebuilt.
 * Setting TaskSource hooks the source's events and its current task. Hooking a task builds a
 * ChannelPropertyFactory from the source's channel properties, mirrors the inverse of the task's
 * AutoMove as IsPaused, and runs the same synchronisation that the data-selection and sort-order
 * events trigger. Synchronisation reuses items whose selection is still present, creates items for
 * new selections and disposes those left over. Each item is handed this handler so it can follow
 * the shared pause state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Colour.ViewModels;

namespace DordaVio.Toolbox.Displays.Colour
{
    public class DataSelectionItemHandler : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The handler owns these items: each is disposed when it is dropped by synchronisation,
        /// when the task terminates, or on Dispose.
        /// </summary>
        private List<DataSelectionItem> m_dataSelectionItems = new List<DataSelectionItem>();
        private bool m_isDisplayVisible = false;
        private bool m_isPaused = false;
        /// <summary>
        /// Replaced wholesale rather than changed in place, so the setter's reference check raises
        /// PropertyChanged on every rebuild.
        /// </summary>
        private IEnumerable<DataSelectionItemViewModel> m_dataSelectionItemViewModels = new List<DataSelectionItemViewModel>();
        /// <summary>
        /// Cleared at the start of each synchronisation and reloaded from the task on the next read
        /// of TaskSortOrder.
        /// </summary>
        private ReadOnlyCollection<int> m_taskSortOrder;
        private DordaVio.DataAnalysis.Task m_task;
        private ITaskSource m_taskSource;
        private ChannelPropertyFactory m_channelPropertyFactory;

        public DataSelectionItemHandler()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The factory and every item are disposed before the handler detaches from the source and
        /// the task. The item list is cleared after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_channelPropertyFactory != null)
                {
                    m_channelPropertyFactory.Dispose();
                    m_channelPropertyFactory = null;
                }

                if (m_dataSelectionItems != null)
                {
                    foreach (DataSelectionItem dataSelectionItem in m_dataSelectionItems)
                    {
                        dataSelectionItem.Dispose();
                    }
                    m_dataSelectionItems.Clear();
                }

                if (m_taskSource != null)
                {
                    m_taskSource.SourceChanged -= m_taskSource_SourceChanged;
                    m_taskSource.TaskChanged -= m_taskSource_TaskChanged;
                }
                UnhookTask();
            }
        }

        public IEnumerable<DataSelectionItemViewModel> DataSelectionItemViewModels
        {
            get { return m_dataSelectionItemViewModels; }
            private set
            {
                if (m_dataSelectionItemViewModels != value)
                {
                    m_dataSelectionItemViewModels = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Loaded only while the source has a Source; otherwise it stays null and is retried on the
        /// next read. Entry i gives the index into the task's DataSelections of the selection shown
        /// at position i.
        /// </summary>
        private ReadOnlyCollection<int> TaskSortOrder
        {
            get
            {
                if (m_taskSortOrder == null)
                {
                    if (TaskSource?.Source != null)
                    {
                        m_taskSortOrder = TaskSource.Task?.SortOrder;
                    }
                }
                return m_taskSortOrder;
            }
        }

        public ITaskSource TaskSource
        {
            get
            {
                return m_taskSource;
            }
            // Switching sources detaches the old source and its task before the new source is
            // hooked, and the new task is hooked and synchronised at once. PropertyChanged is
            // raised even when the same source is assigned again.
            set
            {
                if (m_taskSource != value)
                {
                    if (m_taskSource != null)
                    {
                        m_taskSource.SourceChanged -= m_taskSource_SourceChanged;
                        m_taskSource.TaskChanged -= m_taskSource_TaskChanged;
                        UnhookTask();
                    }
                    m_taskSource = value;
                    if (m_taskSource != null)
                    {
                        m_taskSource.SourceChanged += m_taskSource_SourceChanged;
                        m_taskSource.TaskChanged += m_taskSource_TaskChanged;
                        HookupTask();
                    }
                }
                OnPropertyChanged();
            }
        }

        public ChannelPropertyFactory ChannelPropertyFactory
        {
            get { return m_channelPropertyFactory; }
            private set
            {
                if (m_channelPropertyFactory != value)
                {
                    m_channelPropertyFactory = value;
                    OnPropertyChanged();
                }
            }
        }

        public event EventHandler IsPausedChanged;
        /// <summary>
        /// Holds the inverse of the task's AutoMove; each DataSelectionItem listens to
        /// IsPausedChanged and copies the value.
        /// </summary>
        public bool IsPaused
        {
            get { return m_isPaused; }
            private set
            {
                if (m_isPaused != value)
                {
                    m_isPaused = value;
                    IsPausedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsDisplayVisible
        {
            get { return m_isDisplayVisible; }
            set
            {
                if (m_isDisplayVisible != value)
                {
                    m_isDisplayVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// HookupTask also calls this directly to run the first synchronisation.
        /// </summary>
        public void m_task_DataSelectionsChanged(object sender, EventArgs e)
        {
            ConnectToDataSelections();
        }

        /// <summary>
        /// A sort-order change rebuilds the list, because ConnectToDataSelections drops the cached
        /// order before anything reads it.
        /// </summary>
        public void m_task_SortOrderChanged(object sender, EventArgs e)
        {
            ConnectToDataSelections();
        }

        /// <summary>
        /// Items are disposed and cleared first, so none stays subscribed to a terminating task.
        /// The view models are then rebuilt from the emptied list, and the task's own events are
        /// detached last.
        /// </summary>
        public void m_task_Terminating(object sender, EventArgs e)
        {
            if (m_dataSelectionItems != null)
            {
                foreach (DataSelectionItem dataSelectionItem in m_dataSelectionItems)
                {
                    dataSelectionItem.Dispose();
                }
                m_dataSelectionItems.Clear();
            }
            CreateDataSelectionItemViewModels();
            UnhookTask();
        }

        /// <summary>
        /// AutoMove true means not paused; the setter raises IsPausedChanged only when the value
        /// actually flips.
        /// </summary>
        void m_task_AutoMoveChanged(object sender, EventArgs e)
        {
            IsPaused = !m_task.AutoMove;
        }        

        /// <summary>
        /// The task was replaced on the same source, so the old task's events are removed before
        /// the new task is hooked and synchronised.
        /// </summary>
        void m_taskSource_TaskChanged(object sender, EventArgs e)
        {
            UnhookTask();
            HookupTask();
        }

        /// <summary>
        /// Resynchronises against TaskSource.Task without hooking the task again or rebuilding the
        /// factory.
        /// </summary>
        void m_taskSource_SourceChanged(object sender, EventArgs e)
        {
            ConnectToDataSelections();
        }

        /// <summary>
        /// The old factory is disposed and its field cleared directly, so no PropertyChanged is
        /// raised for the removal. A new factory is assigned through the property only when both a
        /// Source and a Task exist.
        /// </summary>
        private void HookupTask()
        {
            if (m_channelPropertyFactory != null)
            {
                m_channelPropertyFactory.Dispose();
                m_channelPropertyFactory = null;
            }

            if (m_taskSource?.Source != null)
            {
                m_task = m_taskSource.Task;
                if (m_task != null)
                {
                    ChannelPropertyFactory = new ChannelPropertyFactory(m_taskSource.Source.ChannelProperties);
                    m_task.Terminating += m_task_Terminating;
                    m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                    m_task.SortOrderChanged += m_task_SortOrderChanged;
                    m_task.AutoMoveChanged += m_task_AutoMoveChanged;
                    IsPaused = !m_task.AutoMove;

                    // Runs only after all of the task's events are hooked, so items are built for
                    // the selections the task holds now.
                    m_task_DataSelectionsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Clears m_task, so a repeated call does nothing.
        /// </summary>
        private void UnhookTask()
        {
            if (m_task != null)
            {
                m_task.Terminating -= m_task_Terminating;
                m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                m_task.SortOrderChanged -= m_task_SortOrderChanged;
                m_task.AutoMoveChanged -= m_task_AutoMoveChanged;
                m_task = null;
            }
        }        

        /// <summary>
        /// Synchronise our internal list of data selections with those held by the task.
        /// </summary>
        private void ConnectToDataSelections()
        {
            //invalidate the cached sort order
            m_taskSortOrder = null;

            if (TaskSource?.Source != null)
            {
                if (TaskSource?.Task != null)
                {
                    DataSelections dataSelections = TaskSource.Task.DataSelections;
                    if (dataSelections != null)
                    {
                        //Copy the list of items, so we can quickly find data selection items if required
                        List<DataSelectionItem> prevDataSelectionItems = m_dataSelectionItems;
                        // The old list is swapped out rather than cleared, so matching items can
                        // be taken from it while the new list is built in sort order.
                        m_dataSelectionItems = new List<DataSelectionItem>();
                        int count = dataSelections.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // With sort order [2, 0, 1], position 0 takes selection 2, so the new
                            // list follows display order rather than storage order.
                            DataSelection dataSelection = dataSelections[TaskSortOrder[i]];
                            DataSelectionItem dataSelectionItem = null;
                            if (prevDataSelectionItems != null)
                            {
                                // Each matched item is removed so it escapes the disposal below.
                                // The break leaves the loop straight after the removal, so the
                                // enumerator never moves on over the changed list.
                                foreach (DataSelectionItem existingItem in prevDataSelectionItems)
                                {
                                    if (existingItem.DataSelection == dataSelection)
                                    {
                                        dataSelectionItem = existingItem;
                                        prevDataSelectionItems.Remove(existingItem);
                                        break;
                                    }
                                }
                            }
                            if (dataSelectionItem == null)
                            {
                                // A new item subscribes to its selection and to this handler's
                                // pause event in its own constructor.
                                dataSelectionItem = new DataSelectionItem(dataSelection, this);
                            }
                            m_dataSelectionItems.Add(dataSelectionItem);
                        }

                        //anything left in the previous list is not used anymore and should be discarded.
                        if (prevDataSelectionItems != null)
                        {
                            // If selections A, B become B, C, then B is reused, C is created, and
                            // A, still left in the old list, is disposed here.
                            foreach (DataSelectionItem dataSelectionItem in prevDataSelectionItems)
                            {
                                dataSelectionItem.Dispose();
                            }
                        }
                    }
                }
            }

            // Runs even when there is no source, task or selection list, and republishes view
            // models for whatever items the list still holds.
            CreateDataSelectionItemViewModels();
        }

        /// <summary>
        /// Wraps the items one to one in their current order and assigns a new list, so
        /// PropertyChanged for DataSelectionItemViewModels is raised on every call.
        /// </summary>
        private void CreateDataSelectionItemViewModels()
        {
            List<DataSelectionItemViewModel> dataSelectionItemViewModels = new List<DataSelectionItemViewModel>();
            foreach (DataSelectionItem dataSelectionItem in m_dataSelectionItems)
            {
                dataSelectionItemViewModels.Add(new DataSelectionItemViewModel(dataSelectionItem));
            }
            DataSelectionItemViewModels = dataSelectionItemViewModels;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
