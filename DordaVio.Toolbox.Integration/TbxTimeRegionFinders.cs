using System;
using Microsoft.Win32;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// The region finders of a native task. The host names the active finder by its class id
    /// (ITbxTask7.get_RegionFinder); the owning TbxTask receives RegionFinderChanged and sets
    /// ActiveGuid, which raises ActiveChanged. The native task belongs to the TbxTask, so it is not
    /// released here.
    /// </summary>
    internal sealed class TbxTimeRegionFinders : DordaVio.DataAnalysis.TimeRegionFinders
    {
        private ITbxTask7 m_nativeTask;
        private Guid m_activeGuid;

        internal TbxTimeRegionFinders(ITbxTask7 nativeTask)
        {
            m_nativeTask = nativeTask;
            using (new PreventReentrancy())
            {
                Guid guid;
                if (HResults.Succeeded(m_nativeTask.get_RegionFinder(out guid)))
                {
                    m_activeGuid = guid;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            m_nativeTask = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The class id of the finder in use; setting a different one raises ActiveChanged.
        /// </summary>
        internal Guid ActiveGuid
        {
            get { return m_activeGuid; }
            set
            {
                if (m_activeGuid != value)
                {
                    m_activeGuid = value;
                    OnActiveChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The registered name of the active finder's class, else its class id in braces; empty
        /// when no finder is set.
        /// </summary>
        public override string Active
        {
            get
            {
                if (m_activeGuid == Guid.Empty)
                {
                    return string.Empty;
                }

                string id = m_activeGuid.ToString("B");
                string name = null;
                try
                {
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + id))
                    {
                        if (key != null)
                        {
                            name = key.GetValue(null) as string;
                        }
                    }
                }
                catch (System.Security.SecurityException)
                {
                }
                return string.IsNullOrEmpty(name) ? id : name;
            }
        }
    }
}
