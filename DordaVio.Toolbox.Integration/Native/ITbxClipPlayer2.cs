/*
 * Declares two COM interfaces for a native clip player, each bound by its GUID. The first is
 * called from managed code to drive playback, stepping, rate, timeline range, seeking, playback
 * mode and a list of attached players. The second has methods that receive timebase and
 * playback-mode changes. Both derive from IUnknown, so the declaration order here is the vtable
 * order and must not change. PreserveSig makes every method return its raw HRESULT as a uint
 * instead of throwing.
 */
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{

    [ComImport]
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [Guid( "A6B40597-4DC1-4649-85D3-6AF36096F7E7" )]
    internal interface ITbxClipPlayer2
    {
        /// <summary>
        /// Failures raise no exception, so callers must check the returned code. Zero is S_OK, and
        /// because the type is unsigned, failure codes read as 0x80000000 or more rather than as
        /// negative numbers.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Play();

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Pause();

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Step( [In, MarshalAs( UnmanagedType.U4 )] uint nFrames );

        /// <summary>
        /// The timeout goes to the native side unchanged. Read clipFilterState only after the
        /// returned code shows success.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_State( [In, MarshalAs( UnmanagedType.U4 )] uint nTimeout, out ClipFilterState clipFilterState );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_SupportedRates( [MarshalAs( UnmanagedType.Interface )] out ITbxPlaybackRates rates );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_Rate( [In] PlaybackRate playbackRate );

        /// <summary>
        /// Both bounds are signed 64-bit values marshalled as I8, the same type used by
        /// get_CurrentPosition and put_CurrentPosition.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint SetTimelineRange( [In, MarshalAs( UnmanagedType.I8 )] long tStart, [In, MarshalAs( UnmanagedType.I8 )] long tEnd );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint ResetSlaveList();

        /// <summary>
        /// Slaves are typed as ITbxClipPlayer rather than ITbxClipPlayer2, and RemoveSlave takes
        /// the same type.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint AddSlave( [In, MarshalAs( UnmanagedType.Interface )] ITbxClipPlayer slave );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint RemoveSlave( [In, MarshalAs( UnmanagedType.Interface )] ITbxClipPlayer slave );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_CurrentPosition( [MarshalAs( UnmanagedType.I8 )] out long tPosition );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_CurrentPosition( [In, MarshalAs( UnmanagedType.I8 )] long tPosition );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint UpdateVideoTimebase();

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_MediaChannel( [MarshalAs( UnmanagedType.Interface )] out ITbxMediaChannel mediaChannel );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_DataSelection( [MarshalAs( UnmanagedType.Interface )] out ITbxDataSelection dataSelection );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_PlaybackMode( out PlaybackMode mode );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_PlaybackMode( [In] PlaybackMode mode );
    }

    [ComImport]
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [Guid( "B8BC5F69-055B-4352-B019-15C7DFA8800E" )]
    internal interface ITbxClipPlayerNotifications
    {
        /// <summary>
        /// Each notification passes the ITbxClipPlayer2 that raised it, so one handler can serve
        /// several players and tell them apart.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint VideoTimebaseChanged( [In, MarshalAs( UnmanagedType.Interface )] ITbxClipPlayer2 punkCaller );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint PlaybackModeChanged( [In, MarshalAs( UnmanagedType.Interface )] ITbxClipPlayer2 punkCaller, [In] PlaybackMode mode );
    }
}
