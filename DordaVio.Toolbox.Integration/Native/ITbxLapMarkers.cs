/*
 * Declares a read-only COM view of a list of lap markers. It provides a marker count and a
 * distance, the time, lap number and marker type for each index, and the start and end times of
 * both the outing and the channel data. Every method returns its HRESULT as a UInt32 and passes
 * its result back through an out parameter, so callers test the code before reading the value.
 * Times are 64-bit integers and indices are 32-bit.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Member order is the vtable order after IUnknown, and ITbxLapMarkers2 repeats it. Inserting
    /// or moving a member here breaks the binding of both interfaces.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DA32D3AE-0744-11d5-B55B-00D0B7C9376F")]
    [ComVisible(true)]
    interface ITbxLapMarkers
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Count([MarshalAs(UnmanagedType.I4)] out Int32 nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Distance([MarshalAs(UnmanagedType.R8)] out Double dDistance);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Time(
                                                [In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I8)] 
                                                out Int64 nTime
                                               );

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 LapNumber(
                                                [In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I4)] 
												out Int32 nNumber
                                               );

        /// <summary>
        /// The marker type is marshalled as a 32-bit integer into the LapMarkerType enum, so the
        /// enum values must line up with the native values.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Type(	
                                                [In, MarshalAs(UnmanagedType.I4)] 
                                                 Int32 nIndex,
											    [MarshalAs(UnmanagedType.I4)] 
													out LapMarkerType type
											);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_OutingStartTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nStartTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_OutingEndTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nEndTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_ChannelDataStartTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nStartTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_ChannelDataEndTime([MarshalAs(UnmanagedType.I8)] 
											 out Int64 nEndTime);
    }
}
