/*
 * Collects disposable objects and disposes them when the manager itself is disposed; registering
 * after that throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;

namespace Qualefen.Toolbox
{
    public class MemoryManager : Infrastructure.IMemoryManager, IDisposable
    {
        /// <summary>
        /// Being a set, registering the same object twice keeps one entry, so it is disposed once;
        /// null marks the manager as disposed.
        /// </summary>
        private HashSet<IDisposable> m_disposables;

        public MemoryManager()
        {
            m_disposables = new HashSet<IDisposable>();
        }

        public void RegisterForDisposal(IDisposable disposable)
        {
            if (disposable == null)
            {
                throw new ArgumentNullException("disposable");
            }

            if (m_disposables == null)
            {
                throw new ObjectDisposedException("");
            }

            m_disposables.Add(disposable);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposables != null)
            {
                // Registered objects are disposed only when disposing is true; when false, the set
                // is just dropped.
                if (disposing)
                {
                    foreach (IDisposable d in m_disposables)
                    {
                        d.Dispose();
                    }
                }

                // Clearing the field makes later Dispose calls do nothing.
                m_disposables = null;
            }
        }
    }
}
