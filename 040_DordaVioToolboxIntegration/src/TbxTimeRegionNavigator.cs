using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Wraps the native time-region navigator of a data selection. The data selection drops and
    /// disposes it when the host reports TimeRegionNavigatorChanged, and makes a new one on the
    /// next read of Navigator.
    /// </summary>
    internal sealed class TbxTimeRegionNavigator : TimeRegionNavigator
    {
        private ITbxTimeRegionNavigator m_nativeNavigator;
        private DataSelection m_dataSelection;

        internal TbxTimeRegionNavigator(ITbxTimeRegionNavigator nativeNavigator, DataSelection dataSelection)
        {
            m_nativeNavigator = nativeNavigator;
            m_dataSelection = dataSelection;
        }

        ~TbxTimeRegionNavigator()
        {
            Dispose(false);
        }

        /// <summary>
        /// The native navigator is released on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_dataSelection = null;
            }
            if (m_nativeNavigator != null)
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(m_nativeNavigator))
                    {
                        Marshal.ReleaseComObject(m_nativeNavigator);
                    }
                }
                m_nativeNavigator = null;
            }
            base.Dispose(disposing);
        }
    }
}
