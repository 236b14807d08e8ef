using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The ADM's 1-based list of favourite links (ITbxADM6.get_Favourites), written from TbxADM,
    /// its only caller. The IID is not known here: it comes from the native type library, and the
    /// zero placeholder must be replaced by it.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxFavorites
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Item([In, MarshalAs(UnmanagedType.I4)] int nIndex, out TbxFavorite favorite);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Add([In] TbxFavorite favorite);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Modify([In, MarshalAs(UnmanagedType.I4)] int nIndex, [In] TbxFavorite favorite);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In, MarshalAs(UnmanagedType.I4)] int nIndex);
    }
}
