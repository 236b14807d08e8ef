using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Wraps the ADM's native task collection and caches one TbxTask per native task, so the same
    /// native task always yields the same Task instance. The native collection is 1-based.
    /// </summary>
    internal sealed class TbxTasks : Tasks
    {
        ITbxTasks m_nativeTasks;
        Dictionary<ITbxTask, TbxTask> m_tasks = new Dictionary<ITbxTask, TbxTask>();

        internal TbxTasks(ITbxTasks nativeTasks)
        {
            m_nativeTasks = nativeTasks;
        }

        ~TbxTasks()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The task wrappers are disposed only when disposing; the native collection is released on
        /// both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    foreach (TbxTask task in m_tasks.Values)
                    {
                        task.Dispose();
                    }
                    m_tasks.Clear();
                }

                if (m_nativeTasks != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (Marshal.IsComObject(m_nativeTasks))
                        {
                            Marshal.ReleaseComObject(m_nativeTasks);
                        }
                    }
                    m_nativeTasks = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override int Count
        {
            get
            {
                int count = 0;
                if (m_nativeTasks != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTasks.get_Count(out count);
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Index is 0-based; an index at or above Count yields null.
        /// </summary>
        public override DordaVio.DataAnalysis.Task this[int index]
        {
            get
            {
                TbxTask task = null;
                if (index >= 0 && this.Count > index)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxTask nativeTask;
                        if (m_nativeTasks.Item(index + 1, out nativeTask) == HResults.S_OK)
                        {
                            task = GetWrapper(nativeTask);
                        }
                    }
                }
                return task;
            }
        }

        /// <summary>
        /// Returns null when the host refuses a new task (see QueryAddNew / QueryMaxTasks).
        /// </summary>
        public override DordaVio.DataAnalysis.Task AddNew()
        {
            TbxTask task = null;
            if (m_nativeTasks != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxTask nativeTask;
                    if (HResults.Succeeded(m_nativeTasks.AddNew(out nativeTask)) && nativeTask != null)
                    {
                        task = GetWrapper(nativeTask);
                    }
                }
            }
            return task;
        }

        private TbxTask GetWrapper(ITbxTask nativeTask)
        {
            TbxTask task;
            if (!m_tasks.TryGetValue(nativeTask, out task))
            {
                task = new TbxTask(nativeTask);
                m_tasks.Add(nativeTask, task);
            }
            return task;
        }
    }
}
