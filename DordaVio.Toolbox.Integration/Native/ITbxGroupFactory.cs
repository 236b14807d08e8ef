using System;
using System.Runtime.InteropServices;

// The group interfaces of the native host that no file of this project declared, written from their
// callers (TbxGroupFactory, TbxGroup, TbxADM). The IIDs are not known here: they come from the native
// type library, and the zero placeholders must be replaced by those.
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The host's set of named channel groups, as the ADM hands it out and takes it in.
    /// ITbxGroupFactory3 restates the slots that are called.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxGroupFactory
    {
    }

    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxGroupFactory3 : ITbxGroupFactory
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Count([MarshalAs(UnmanagedType.I4)] out Int32 count);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Item([In, MarshalAs(UnmanagedType.I4)] Int32 index,
            [MarshalAs(UnmanagedType.Interface)] out ITbxGroup group);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Get([In, MarshalAs(UnmanagedType.BStr)] string strName,
            [MarshalAs(UnmanagedType.Interface)] out ITbxGroup group);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Remove([In, MarshalAs(UnmanagedType.I4)] Int32 index,
            [In, MarshalAs(UnmanagedType.VariantBool)] bool bNotify);
    }

    /// <summary>
    /// Callbacks from the group factory.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxGroupFactoryNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 GroupAdded([In, MarshalAs(UnmanagedType.Interface)] ITbxGroup group);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 GroupRemoved();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 DataChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory);
    }

    /// <summary>
    /// One named group of channel names, indexed from 1.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxGroup
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_Name([In, MarshalAs(UnmanagedType.BStr)] string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Count([MarshalAs(UnmanagedType.I4)] out Int32 count);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Item([In, MarshalAs(UnmanagedType.I4)] Int32 index,
            [MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Add([In, MarshalAs(UnmanagedType.BStr)] string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Remove([In, MarshalAs(UnmanagedType.I4)] Int32 index);
    }
}
