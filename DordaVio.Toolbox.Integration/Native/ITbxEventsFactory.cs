using System;
using System.Runtime.InteropServices;

// Event interfaces of the native host that no file of this project declared, written from their
// callers (TbxDataSelection, TbxEventSet). The IIDs are not known here: they come from the native
// type library, and the zero placeholders must be replaced by those.
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The data selection's factory of event sets; like ITbxChannelFactory it restates the
    /// ITbxDataFactory slots first.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxEventsFactory : ITbxDataFactory
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_Names([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_DataSelection([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection ds);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_DataSelection([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_ADM([In, MarshalAs(UnmanagedType.Interface)] ITbxADM adm);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 GetIcon([In, MarshalAs(UnmanagedType.BStr)] string strQuantifiedName,
            [MarshalAs(UnmanagedType.Interface)] out IPicture icon);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 GetEventSet([In, MarshalAs(UnmanagedType.BStr)] string strName,
            [MarshalAs(UnmanagedType.Interface)] out ITbxEventSet eventSet);
    }

    /// <summary>
    /// What ITbxEventSet.get_Data hands out: the way to the set's events.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxEventsIterator
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Events([MarshalAs(UnmanagedType.Interface)] out ITbxEvents events);
    }

    /// <summary>
    /// Queried from circuit map data for the GPS points (latitude, longitude, altitude, heading).
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxGpsMapData
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_GpsPoints([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD,
            SafeArrayUserDefinedSubType = typeof(TbxGpsMapPoint))] out TbxGpsMapPoint[] aPoints);
    }
}
