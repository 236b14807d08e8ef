/*
 * Declares the vtable layout of a native clip-player COM object so managed code can call it
 * through a runtime wrapper. PreserveSig makes every method return its HRESULT as a raw uint
 * instead of throwing, so each return value must be checked by the caller. The methods must stay
 * in this order, because IUnknown-based interop maps them to native vtable slots by position and
 * not by name.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("F8BD08BC-C1B3-438c-BA54-01D9F1DB9D71")] 
    internal interface ITbxClipPlayer
    {
        /// <summary>
        /// S_OK comes back as 0, and a failing HRESULT has its high bit set, so as a uint it is at
        /// least 0x80000000 (2147483648); failure has to be detected by that bit, since a uint is
        /// never below zero.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Play();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Pause();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Step([MarshalAs(UnmanagedType.U4), In] System.UInt32 nFrames);

        /// <summary>
        /// The state is written to clipFilterState only through the out parameter, so it should be
        /// read only after the returned code shows success.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_State([MarshalAs(UnmanagedType.U4), In] System.UInt32 nTimeout, out ClipFilterState clipFilterState);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)] 
        // Need custom marshalling for the RateRanges but the marshaler doesn't support sequences of complex structs.
        uint get_SupportedRates([MarshalAs(UnmanagedType.Interface)] out ITbxPlaybackRates rates);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)] 
        uint put_Rate([In] PlaybackRate playbackRate);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SetTimelineRange([MarshalAs(UnmanagedType.I8), In] System.Int64 tStart, [MarshalAs(UnmanagedType.I8), In] System.Int64 tEnd);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ResetSlaveList(); 

        /// <summary>
        /// AddSlave and RemoveSlave take another ITbxClipPlayer, so a wrapper obtained through
        /// these interop types can be passed in directly and the runtime hands its interface
        /// pointer to the native side.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddSlave([MarshalAs(UnmanagedType.Interface), In] ITbxClipPlayer slave);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RemoveSlave([MarshalAs(UnmanagedType.Interface), In] ITbxClipPlayer slave);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)] 
        uint get_CurrentPosition([MarshalAs(UnmanagedType.I8)] out long tPosition );

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)] 
        uint put_CurrentPosition([MarshalAs(UnmanagedType.I8), In] long tPosition );
    }

}
