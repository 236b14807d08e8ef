/*
 * Declares the COM interface through which six quantities are read and set as strings on a native
 * object: distance, corrected distance, lap distance, speed, corrected speed and lateral
 * acceleration. Each quantity has a get_ method with an out BSTR, followed by a put_ method that
 * takes one. That get-then-put order is part of the IUnknown vtable layout and must be kept when
 * entries are added. Every method returns its HRESULT as a uint.
 */
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{

    [ComImport]
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [Guid( "21DCF9C0-B5A7-45b6-A160-60962F9A187E" )]
    internal interface ITbxCommonChannels
    {
        /// <summary>
        /// The marshaler converts the returned BSTR into a managed string and frees the native
        /// BSTR, so callers hold no native memory afterwards.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_Distance( [MarshalAs( UnmanagedType.BStr )] out string strDistance );

        /// <summary>
        /// A temporary BSTR is built from the managed string for the length of the call, and a null
        /// string is passed as a null BSTR.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_Distance( [In, MarshalAs( UnmanagedType.BStr )] string strDistance );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_CorrectedDistance( [MarshalAs( UnmanagedType.BStr )] out string strCorrectedDistance );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_CorrectedDistance( [In, MarshalAs( UnmanagedType.BStr )] string strCorrectedDistance );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_LapDistance( [MarshalAs( UnmanagedType.BStr )] out string strLapDistance );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_LapDistance( [In, MarshalAs( UnmanagedType.BStr )] string strLapDistance );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_Speed( [MarshalAs( UnmanagedType.BStr )] out string strSpeed );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_Speed( [In, MarshalAs( UnmanagedType.BStr )] string strSpeed );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_CorrectedSpeed( [MarshalAs( UnmanagedType.BStr )] out string strCorrectedSpeed );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_CorrectedSpeed( [In, MarshalAs( UnmanagedType.BStr )] string strCorrectedSpeed );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_LateralAcceleration( [MarshalAs( UnmanagedType.BStr )] out string strLateralAcceleration );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint put_LateralAcceleration( [In, MarshalAs( UnmanagedType.BStr )] string strLateralAcceleration );
    }
}
