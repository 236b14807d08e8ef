/*
 * Lets .NET code call a native selection object through a COM vtable holding the ITbxDataSelection
 * slots, then a getter and setter for a hidden flag. Every method keeps PreserveSig, so it returns
 * the raw HRESULT as a uint instead of throwing, and callers must test that value before trusting
 * any out parameter. Times cross as 64-bit integers, the colour as an unsigned 32-bit value and
 * text as BSTRs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The interface does not inherit ITbxDataSelection because interop builds an IUnknown
    /// interface's vtable only from the members it declares itself, so slot position follows
    /// declaration order. Moving or deleting one method shifts every later call onto a different
    /// native method. Casting a COM object to this type asks QueryInterface for this Guid and
    /// throws InvalidCastException if the object lacks it.
    /// </summary>
    [ComImport]
    [Guid("D4086B45-9F6B-4f72-93B4-A626BA357F7E")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxDataSelection2
    {
        // Repeats the members of 'interface ITbxDataSelection' in vtable order...

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_RealTime([MarshalAs(UnmanagedType.VariantBool)]out bool bRealTime);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Caption([MarshalAs(UnmanagedType.BStr)]out string strCaption);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Colour([MarshalAs(UnmanagedType.U4)]out uint nColour);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_EndTime([MarshalAs(UnmanagedType.I8)]out Int64 nEndTime);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Navigator([MarshalAs(UnmanagedType.Interface)]out ITbxTimeRegionNavigator navigator);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Outing([MarshalAs(UnmanagedType.Interface)]out ITbxOuting outing);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartTime([MarshalAs(UnmanagedType.I8)]out Int64 nStartTime);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Task([MarshalAs(UnmanagedType.Interface)]out ITbxTask task);

	    /// <summary>
	    /// The out offset holds a usable value only when the returned HRESULT signals success.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeOffset([MarshalAs(UnmanagedType.I8)]out Int64 nTimeOffset);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeOffset([In, MarshalAs(UnmanagedType.I8)]Int64 nTimeOffset);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeRegionDescription([MarshalAs(UnmanagedType.BStr)]out string strDescription);

	    /// <summary>
	    /// This getter marshals a 4-byte Win32 BOOL, while get_RealTime and get_Hidden use a 2-byte
	    /// VARIANT_BOOL; the marshaling type decides how many bytes are read from the out pointer.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_NavigateHiddenRegions([MarshalAs(UnmanagedType.Bool)]out bool bNavigate);

	    /// <summary>
	    /// The whole setup arrives in one call: flags as a 32-bit integer, outing, navigator,
	    /// colour, start and end times as Int64, and the show-hidden switch as VARIANT_BOOL.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Configure([In, MarshalAs(UnmanagedType.I4)]DSConfigureFlags flags, [In, MarshalAs(UnmanagedType.Interface)]ITbxOuting outing,
                       [In, MarshalAs(UnmanagedType.Interface)]ITbxTimeRegionNavigator navigator, [In, MarshalAs(UnmanagedType.U4)]uint nColour,
                       [In, MarshalAs(UnmanagedType.I8)]Int64 nStartTime, [In, MarshalAs(UnmanagedType.I8)]Int64 nEndTime,
                       [In, MarshalAs(UnmanagedType.VariantBool)]bool bShowHiddenRegions);

        //Extends it to also have hidden properties

        /// <summary>
        /// Gets the whole hidden flag on this selection.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Hidden([MarshalAs(UnmanagedType.VariantBool)]out bool bHidden);

        /// <summary>
        /// Sets the whole hidden flag on this selection.
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Hidden([MarshalAs(UnmanagedType.VariantBool), In]bool bHidden);
    }
}
