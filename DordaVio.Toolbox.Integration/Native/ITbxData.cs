using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

// The data interfaces of the native host that no file of this project declared. Their members are
// written from their callers here; their IIDs are not known here: they come from the native type
// library, and the zero placeholders below must be replaced by those (QueryInterface for a zero
// IID fails).
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Base of every native data object (channel, constant, event set, media channel). Derived
    /// interfaces declare their own slots, so nothing is called through this one.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxData
    {
    }

    /// <summary>
    /// Queried from data objects for their availability.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxData2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AvailabilityState(out DataAvailability availability);
    }

    /// <summary>
    /// Connects a data object to its cache while it is in use.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataCache
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Connect();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Disconnect();
    }

    /// <summary>
    /// Callbacks from a data object.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StateChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxData caller,
            [In, MarshalAs(UnmanagedType.I8)] Int64 nStartTime,
            [In, MarshalAs(UnmanagedType.I8)] Int64 nEndTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminating([In, MarshalAs(UnmanagedType.Interface)] ITbxData caller);
    }

    /// <summary>
    /// Base of the native data factories (channels, constants, blobs, media channels): the six
    /// slots that ITbxChannelFactory and ITbxBlobFactory restate with new, in their order.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataFactory
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Names([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataSelection([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection ds);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataSelection([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ADM([In, MarshalAs(UnmanagedType.Interface)] ITbxADM adm);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetIcon([In, MarshalAs(UnmanagedType.BStr)] string strQuantifiedName,
            [MarshalAs(UnmanagedType.Interface)] out IPicture icon);
    }

    /// <summary>
    /// Callbacks from a data factory: its data changed, or named objects came, went or changed
    /// their icons.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataFactoryNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DataChanged([In, MarshalAs(UnmanagedType.IUnknown)] object caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint NewObjectsAvailable([In, MarshalAs(UnmanagedType.IUnknown)] object caller,
            [In] FactoryType type,
            [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ObjectsRemoved([In, MarshalAs(UnmanagedType.IUnknown)] object caller,
            [In] FactoryType type,
            [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IconChanged([In, MarshalAs(UnmanagedType.IUnknown)] object caller,
            [In] FactoryType type,
            [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] ref string[] names);
    }

    /// <summary>
    /// A 1-based list of names. ITbxDynDataNames restates these two slots first.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataNames
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Item([In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.BStr)] out string strName);
    }

    /// <summary>
    /// The 1-based list of data blocks a channel iterator hands out.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataBlocks
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Item([In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.Interface)] out ITbxDataBlock block);
    }

    /// <summary>
    /// One block of channel samples: its time span, its periodicity, and pointers to the native
    /// value (double) and time (long) arrays, which stay valid while the block is held.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxDataBlock
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_FirstTime([MarshalAs(UnmanagedType.I8)] out long nTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_LastTime([MarshalAs(UnmanagedType.I8)] out long nTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Periodic([MarshalAs(UnmanagedType.VariantBool)] out bool bPeriodic);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Interval([MarshalAs(UnmanagedType.I8)] out long nInterval);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Join([MarshalAs(UnmanagedType.VariantBool)] out bool bJoin);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get__Values(out IntPtr pValues);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get__Times(out IntPtr pTimes);
    }
}
