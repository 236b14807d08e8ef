using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

// Blob and status-channel bit-field interfaces of the native host that no file of this project
// declared, written from their callers (TbxBlob, TbxBitFieldDefinition and its entries in
// Proxies.cs). The IIDs are not known here: they come from the native type library, and the zero
// placeholders must be replaced by those.
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// A named block of bytes stored with an outing.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxBlob
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Guid([MarshalAs(UnmanagedType.BStr)] out string strGuid);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Data([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] out byte[] data);
    }

    /// <summary>
    /// Queried from a blob for its availability.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxBlob2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_AvailabilityState(out DataAvailability availability);
    }

    /// <summary>
    /// One bit field of a status channel definition; entries are indexed from 1.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxBitFieldDefinition
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AbbreviatedName([MarshalAs(UnmanagedType.BStr)] out string strAbbreviatedName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_BitMask([MarshalAs(UnmanagedType.I4)] out int nBitMask);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DefaultText([MarshalAs(UnmanagedType.BStr)] out string strDefaultText);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DefaultColour([MarshalAs(UnmanagedType.I4)] out int nColour);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_BitFieldDefinitionEntry([In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.Interface)] out ITbxBitFieldDefinitionEntry entry);
    }

    /// <summary>
    /// One value of a bit field with its text and colour.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxBitFieldDefinitionEntry
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Text([MarshalAs(UnmanagedType.BStr)] out string strText);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Value([MarshalAs(UnmanagedType.I4)] out int nValue);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Colour([MarshalAs(UnmanagedType.I4)] out int nColour);
    }
}
