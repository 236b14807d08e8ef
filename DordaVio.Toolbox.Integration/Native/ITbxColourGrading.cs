/*
 * Declares the COM interface for a native colour grading scheme. PutScheme sets a mode and its
 * bands in one call, and get_Mode and get_Bands read them back. Bands cross as a SAFEARRAY that
 * the interop marshaler converts to and from a TbxColorBand array.
 */
using System.Runtime.InteropServices;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [Guid( "1DF6224A-DAC5-444F-81E8-4D80D77CA873" )]
    internal interface ITbxColourGrading
    {
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint PutScheme( [In] ColorGradingMode mode, [In, MarshalAs( UnmanagedType.SafeArray )] TbxColorBand[] aColourBands );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_Mode( out ColorGradingMode mode );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_Bands( [MarshalAs( UnmanagedType.SafeArray )] out TbxColorBand[] aColourBands );
    }
}
