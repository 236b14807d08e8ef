using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Class to accumulate data and state that need to persist over the life of a TbxRequirements derived object.
    /// </summary>
    internal sealed class TbxADMSharedState : IDisposable
    {
        /// <summary>
        /// Single shared instance, created on first State read. Dispose clears it, so the next
        /// State read builds a fresh one.
        /// </summary>
        static private TbxADMSharedState m_sharedState;

        private TbxADMSharedState()
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forwarded from IDisposable.Dispose and the destructor.  Generally
        /// it should be the same as in the DataSetHost.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear up COM thunks, set caches to null, etc
                m_adms.Clear();
                m_sharedState = null;
            }
        }

        ~TbxADMSharedState()
        {
            this.Dispose(false);
        }

        #endregion

        /// <summary>
        /// Does this collection exist?
        /// </summary>
        static public bool Exists
        {
            get { return m_sharedState != null; }
        }

        /// <summary>
        /// Public mechanism for finding/creating the collection.
        /// </summary>
        static public TbxADMSharedState State
        {
            get
            {
                if (m_sharedState == null)
                {
                    m_sharedState = new TbxADMSharedState();
                }

                return m_sharedState;
            }
        }

        /// <summary>
        /// Passes the tool types to every registered ADM and to the selection cache. The types are
        /// then kept so that ADMs registered later get the same review. An ADM's ReviewTools must
        /// not register or unregister, since the keys are being enumerated.
        /// </summary>
        public void ReviewTools(IEnumerable<string> types)
        {
            foreach (TbxADM adm in m_adms.Keys)
            {
                adm.ReviewTools(types);
            }
            TbxDataSelection.ReviewToolsOnCache(types);
            m_types = types;
        }
        private IEnumerable<string> m_types;
        public void Register(TbxADM newAdm)
        {
            // Dictionary.Add throws ArgumentException if the same ADM is registered twice.
            m_adms.Add(newAdm, null);
            if (m_types != null)
            {
                newAdm.ReviewTools(m_types);
            }
        }
        public void UnRegister(TbxADM adm)
        {
            // Removing an ADM that was never registered does nothing.
            m_adms.Remove(adm);
        }
        /// <summary>
        /// Used as a set of registered ADMs; the value is always null.
        /// </summary>
        private Dictionary<TbxADM, object> m_adms = new Dictionary<TbxADM, object>();
    }
}
