/*
 * Builds and keeps managed wrappers for the extensions a native task lists: each name is turned
 * into a native extension through the task's extension factory and offered to the registered
 * creator delegates in registration order. The constructor reads the whole name list once;
 * ExtensionAdded and ExtensionRemoved then keep the wrappers in step by name, and Dispose disposes
 * every wrapper. The creator list is static and shared by all tasks, while each instance owns its
 * own wrapper list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// The extensions of a native task (the task is its own ITbxTaskExtensionFactory). Each native
    /// extension is wrapped by the first registered creator that accepts it; creators register
    /// once per process (DordaVio.Toolbox's PdrStartFinishLineTaskExtension does so in its static
    /// constructor). Extensions no creator accepts are left out. The owning TbxTask forwards
    /// ExtensionAdded/ExtensionRemoved.
    /// </summary>
    internal sealed class TbxTaskExtensions : TaskExtensions
    {
        /// <summary>
        /// Shared by every task and guarded by locking the list itself, both when registering and
        /// when Add takes its snapshot.
        /// </summary>
        private static readonly List<Func<string, TbxTask, ITbxTaskExtension, TaskExtension>> s_creators =
            new List<Func<string, TbxTask, ITbxTaskExtension, TaskExtension>>();

        private TbxTask m_task;
        private readonly List<TaskExtension> m_extensions = new List<TaskExtension>();

        /// <summary>
        /// Adds a creator; it returns null for a native extension it does not wrap.
        /// </summary>
        internal static void RegisterExtension(Func<string, TbxTask, ITbxTaskExtension, TaskExtension> creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }
            lock (s_creators)
            {
                // An equal delegate registered twice is kept once, so repeated registration does
                // not make a creator run twice per extension.
                if (!s_creators.Contains(creator))
                {
                    s_creators.Add(creator);
                }
            }
        }

        internal TbxTaskExtensions(TbxTask task)
        {
            m_task = task;
            // A native task that does not implement the factory interface yields an empty
            // collection.
            ITbxTaskExtensionFactory factory = task.NativeTask as ITbxTaskExtensionFactory;
            if (factory != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxDataNames names;
                    int count;
                    // A failed get_Names or a null list also leaves the collection empty; a
                    // failing Item call skips only that one name.
                    if (HResults.Succeeded(factory.get_Names(out names)) && names != null)
                    {
                        if (HResults.Succeeded(names.get_Count(out count)))
                        {
                            // The names are 1-based.
                            for (int i = 1; i <= count; i++)
                            {
                                string name;
                                if (HResults.Succeeded(names.Item(i, out name)))
                                {
                                    Add(factory, name);
                                }
                            }
                        }
                        // Only the names are kept, so the native name list is released once they
                        // are read.
                        if (Marshal.IsComObject(names)) Marshal.ReleaseComObject(names);
                    }
                }
            }
        }

        ~TbxTaskExtensions()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed path disposes the wrappers; the finalizer passes false and
                // touches none of them.
                foreach (TaskExtension extension in m_extensions)
                {
                    extension.Dispose();
                }
                m_extensions.Clear();
                m_task = null;
            }
            base.Dispose(disposing);
        }

        public override int Count
        {
            get { return m_extensions.Count; }
        }

        public override TaskExtension this[int index]
        {
            get { return m_extensions[index]; }
        }

        internal void ExtensionAdded(ITbxTaskExtensionFactory factory, string name)
        {
            // Ignored after Dispose, when m_task is null, and for a name already present, so a
            // repeated notification adds no second wrapper.
            if (m_task != null && IndexOf(name) < 0)
            {
                using (new PreventReentrancy())
                {
                    Add(factory, name);
                }
            }
        }

        internal void ExtensionRemoved(ITbxTaskExtensionFactory factory, string name)
        {
            // Unknown names are ignored; a known wrapper leaves the list before it is disposed.
            int index = IndexOf(name);
            if (index >= 0)
            {
                TaskExtension extension = m_extensions[index];
                m_extensions.RemoveAt(index);
                extension.Dispose();
            }
        }

        private int IndexOf(string name)
        {
            // String == compares ordinally, and the first matching wrapper is returned.
            return m_extensions.FindIndex(e => e.Name == name);
        }

        /// <summary>
        /// Runs inside a PreventReentrancy scope. The native extension is released when no creator
        /// takes it.
        /// </summary>
        private void Add(ITbxTaskExtensionFactory factory, string name)
        {
            ITbxTaskExtension nativeExtension;
            if (HResults.Succeeded(factory.GetData(name, out nativeExtension)) && nativeExtension != null)
            {
                Func<string, TbxTask, ITbxTaskExtension, TaskExtension>[] creators;
                lock (s_creators)
                {
                    // The snapshot is taken under the lock so the creators run unlocked, and a
                    // registration made during the loop does not change this iteration.
                    creators = s_creators.ToArray();
                }

                TaskExtension extension = null;
                foreach (var creator in creators)
                {
                    // The first non-null result wins: with creators A and B, where A returns null
                    // and B returns a wrapper, B's wrapper is kept and any later creator is not
                    // asked.
                    extension = creator(name, m_task, nativeExtension);
                    if (extension != null)
                    {
                        break;
                    }
                }

                if (extension != null)
                {
                    m_extensions.Add(extension);
                }
                else if (Marshal.IsComObject(nativeExtension))
                {
                    // With no wrapper taking the native extension, its runtime callable wrapper is
                    // released here instead of waiting for finalization.
                    Marshal.ReleaseComObject(nativeExtension);
                }
            }
        }
    }
}
