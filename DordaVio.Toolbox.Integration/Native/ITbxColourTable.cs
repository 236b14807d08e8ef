/*
 * Declares the COM interface for a native, index-addressed list of colours, each exchanged as a
 * 32-bit unsigned value. The declaration order defines the IUnknown vtable and must be kept. Each
 * method returns its HRESULT as a uint.
 */
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [Guid( "DAEB6932-471E-4f85-A77C-EF193D12ACB4" )]
    internal interface ITbxColourTable
    {
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_Count( [MarshalAs( UnmanagedType.I4 )] out int pcItems );

        /// <summary>
        /// Indices are signed 32-bit values and nothing here checks their range, so bound them with
        /// the count from get_Count.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint get_Item( [In, MarshalAs( UnmanagedType.I4 )] int lIndex, [MarshalAs( UnmanagedType.U4 )] out uint nColour );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Add( [In, MarshalAs( UnmanagedType.U4 )] uint newColour );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Remove( [In, MarshalAs( UnmanagedType.I4 )] int lIndex );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Modify( [In, MarshalAs( UnmanagedType.I4 )] int lIndex, [In, MarshalAs( UnmanagedType.U4 )] uint newColour );

        [PreserveSig]
        [return: MarshalAs( UnmanagedType.U4 )]
        uint Clear();
    }
}
