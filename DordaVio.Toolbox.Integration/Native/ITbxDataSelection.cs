using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Base selection contract, bound to native code by its Guid and declared IUnknown-based. Slots
    /// are assigned in declaration order, so moving, adding or removing a member shifts every later
    /// slot and makes calls land on the wrong native method. Every member keeps the HRESULT as a
    /// uint because of PreserveSig, so callers must check it themselves. The out values are only
    /// meaningful when that result reports success.
    /// </summary>
    [ComImport]
    [Guid("EB8B350E-9138-4a9d-B057-FFB04A0EC5EE")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxDataSelection
    {
        /// <summary>
        /// Real-time traces have a stable axis. The traces grow from left to right (as rotating 
	    /// traces do), but the time axis is only failr from the left bounds(either +duration
	    /// or -duration). Useful for drawing time synchronised "oscilloscope" style displays.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_RealTime([MarshalAs(UnmanagedType.VariantBool)]out bool bRealTime);

        /// <summary>
        /// Utility property. Returns the Caption property of the parent task.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Caption([MarshalAs(UnmanagedType.BStr)]out string strCaption);

        /// <summary>
        /// Utility property. Returns the Colour property of the parent outing.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Colour([MarshalAs(UnmanagedType.U4)]out uint nColour);

        /// <summary>
        /// Utility property. Returns the EndTime property of the time region naviagtor.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_EndTime([MarshalAs(UnmanagedType.I8)]out Int64 nEndTime);

        /// <summary>
        /// Retrieves the ITbxTimeRegionNavigator interface for the naviagtor object
        /// that is actually used in data exploration.
        /// The original navigator supplied in the call to Configure is stored internally.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Navigator([MarshalAs(UnmanagedType.Interface)]out ITbxTimeRegionNavigator navigator);

        /// <summary>
        /// Retrieves the ITbxOuting interface for the outing object corresponding to
        /// the related data object.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Outing([MarshalAs(UnmanagedType.Interface)]out ITbxOuting outing);

        /// <summary>
        /// Utility property. Returns the StartTime property of the parent
        /// time region naviagtor.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartTime([MarshalAs(UnmanagedType.I8)]out Int64 nStartTime);

        /// <summary>
        /// Retrieves the ITbxTask interface for the task object corresponding to
        /// the related data object.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Task([MarshalAs(UnmanagedType.Interface)]out ITbxTask task);

        /// <summary>
        /// Returns the time offset from the data object.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeOffset([MarshalAs(UnmanagedType.I8)]out  Int64 nTimeOffset);

        /// <summary>
        /// Sets the time offset on the data object
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeOffset([In, MarshalAs(UnmanagedType.I8)]Int64 nTimeOffset);

        /// <summary>
        /// Utility property. Returns the Description property of the time region naviagtor.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeRegionDescription([MarshalAs(UnmanagedType.BStr)]out string strDescription);

        /// <summary>
        /// Utility property. Returns the NavigateHiddenRegion property of the time region naviagtor.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_NavigateHiddenRegions([MarshalAs(UnmanagedType.Bool)]out bool bNavigate);

        /// <summary>
        /// Provides all objects required to create supplies service to
        /// create a range set of data objects. 
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Configure([In, MarshalAs(UnmanagedType.I4)]DSConfigureFlags flags, [In, MarshalAs(UnmanagedType.Interface)]ITbxOuting outing,
                       [In, MarshalAs(UnmanagedType.Interface)]ITbxTimeRegionNavigator navigator, [In, MarshalAs(UnmanagedType.U4)]uint nColour,
                       [In, MarshalAs(UnmanagedType.I8)]Int64 nStartTime, [In, MarshalAs(UnmanagedType.I8)]Int64 nEndTime,
                       [In, MarshalAs(UnmanagedType.VariantBool)]bool bShowHiddenRegions);
    }
}
