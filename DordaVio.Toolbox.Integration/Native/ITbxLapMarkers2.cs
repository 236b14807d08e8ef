/*
 * Extends the lap-marker interface with a beacon type and a text label for each index. COM interop
 * does not inherit vtable slots from a base interface, so the nine base methods are redeclared
 * with new, in the same order, ahead of the two additions. BeaconType and Label then take the
 * tenth and eleventh slots after IUnknown. As in the base interface, each method returns its
 * HRESULT as a UInt32 and passes its result through an out parameter.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CE5DC9EB-75CA-47CA-999A-10954BE2528B")]
    [ComVisible(true)]
	interface ITbxLapMarkers2: ITbxLapMarkers
	{
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_Count([MarshalAs(UnmanagedType.I4)] out Int32 nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_Distance([MarshalAs(UnmanagedType.R8)] out Double dDistance);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 Time([In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I8)] 
                                                out Int64 nTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 LapNumber([In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I4)] 
												out Int32 nNumber);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 Type([In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I4)] 
												out LapMarkerType type);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_OutingStartTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nStartTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_OutingEndTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nEndTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_ChannelDataStartTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nStartTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_ChannelDataEndTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nEndTime);

        /// <summary>
        /// The beacon type comes back as a 32-bit integer that is read into the LapBeaconType enum.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 BeaconType([In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I4)] 
                                                out LapBeaconType type);

        /// <summary>
        /// The label arrives as a BSTR, which the marshaller copies into a managed string and then
        /// frees. Check the returned HRESULT before using the label.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Label([In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.BStr)] 
                                                out String strLabel);
    }
}
