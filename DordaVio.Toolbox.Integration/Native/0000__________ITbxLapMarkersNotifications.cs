/*
 * Declares two IUnknown-based COM callback interfaces that report lap-marker changes: the marker
 * set changed, an outing's start and end times changed and, in the second interface only, the
 * channel-data time span changed. Every method returns its HRESULT as a UInt32 because of
 * PreserveSig, so a failure code goes back to the caller instead of being thrown. The second
 * interface repeats the first one's members in the same order so that its vtable slots match.
 */
using System;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("D14D9DFB-0C95-11d5-B560-00D0B7C9376F")]
	[ComVisible(true)]
	interface ITbxLapMarkersNotifications
	{
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 MarkersChanged();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 OutingTimesChanged(
                                        [In, MarshalAs(UnmanagedType.Interface)] 
                                        ITbxOuting caller,
									    [In, MarshalAs(UnmanagedType.I8)] 
									    Int64 nStart, 
									    [In, MarshalAs(UnmanagedType.I8)] 
									    Int64 nEnd
								 );
	}

    /// <summary>
    /// COM interop does not carry base-interface slots into a derived interface, so the two
    /// inherited methods are redeclared with new, first and in base order. ChannelDataTimesChanged
    /// then takes the next slot.
    /// </summary>
    [ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("60C8B955-D3B9-4B89-BA6B-4D28E77FCCDF")]
	[ComVisible(true)]
	interface ITbxLapMarkersNotifications2: ITbxLapMarkersNotifications
	{
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		new UInt32 MarkersChanged();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		new UInt32 OutingTimesChanged(
                                        [In, MarshalAs(UnmanagedType.Interface)] 
                                        ITbxOuting caller,
									    [In, MarshalAs(UnmanagedType.I8)] 
									    Int64 nStart, 
									    [In, MarshalAs(UnmanagedType.I8)] 
									    Int64 nEnd
								 );
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 ChannelDataTimesChanged(
                                        [In, MarshalAs(UnmanagedType.Interface)] 
                                        ITbxOuting caller,
									    [In, MarshalAs(UnmanagedType.I8)] 
									    Int64 nStart, 
									    [In, MarshalAs(UnmanagedType.I8)] 
									    Int64 nEnd
								 );
	}
}
