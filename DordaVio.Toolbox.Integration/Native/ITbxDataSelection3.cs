/*
 * Lets .NET code call a native selection object through a COM vtable that lists, in order, the
 * ITbxDataSelection slots, the get_Hidden and put_Hidden pair, then a BSTR name getter and setter.
 * Each method returns its HRESULT as a uint through PreserveSig, so failures arrive as values to
 * check rather than exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// This IID differs from those of ITbxDataSelection and ITbxDataSelection2, so a cast to this
    /// type succeeds only on objects that answer QueryInterface for it. Each of the three
    /// interfaces carries its own full slot list even though they share methods.
    /// </summary>
    [ComImport]
    [Guid("1E7CE47E-F3DB-4260-B3EF-6F6CE0D1268B")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxDataSelection3
    {
        // Repeats the members of 'interface ITbxDataSelection2' and 'interface ITbxDataSelection' in vtable order...

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_RealTime([MarshalAs(UnmanagedType.VariantBool)]out bool bRealTime);

	    /// <summary>
	    /// The marshaler turns the returned BSTR into a managed string and frees the native copy.
	    /// </summary>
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
	    /// The out offset is meaningful only when the returned HRESULT reports success;
	    /// put_TimeOffset passes the new value by value as a 64-bit integer.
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
	    /// As in ITbxDataSelection2, this getter marshals a 4-byte Win32 BOOL rather than a 2-byte
	    /// VARIANT_BOOL, which fixes how the native value is read.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_NavigateHiddenRegions([MarshalAs(UnmanagedType.Bool)]out bool bNavigate);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Configure([In, MarshalAs(UnmanagedType.I4)]DSConfigureFlags flags, [In, MarshalAs(UnmanagedType.Interface)]ITbxOuting outing,
                       [In, MarshalAs(UnmanagedType.Interface)]ITbxTimeRegionNavigator navigator, [In, MarshalAs(UnmanagedType.U4)]uint nColour,
                       [In, MarshalAs(UnmanagedType.I8)]Int64 nStartTime, [In, MarshalAs(UnmanagedType.I8)]Int64 nEndTime,
                       [In, MarshalAs(UnmanagedType.VariantBool)]bool bShowHiddenRegions);

	    /// <summary>
	    /// get_Hidden and put_Hidden sit directly after Configure, in the same slots they hold in
	    /// ITbxDataSelection2, so the name methods follow them. Inserting any member above would
	    /// move get_Name and put_Name onto other native methods.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Hidden([MarshalAs(UnmanagedType.VariantBool)]out bool bHidden);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Hidden([MarshalAs(UnmanagedType.VariantBool), In]bool bHidden);

        //Extends it to also have names...

        /// <summary>
        /// The name allows different named data streams to exist
        /// This is important as it differentiates Inputs and Outputs
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name([MarshalAs(UnmanagedType.BStr)]out string key);

        /// <summary>
        /// The name allows different named data streams to exist
        /// This is important as it differentiates Inputs and Outputs
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Name([In, MarshalAs(UnmanagedType.BStr)]string key);
    }
}
