using System;
using System.Runtime.InteropServices;

// The standard OLE interfaces and flags that the ADM, the property factories and Storage use and
// no file of this project declared, under the names their callers give them. Their IIDs and values
// are the ones the Windows SDK publishes for IDataObject, IPersistStorage and IPicture.
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// OLE IDataObject: the host objects raise IAdviseSink.OnDataChange through DAdvise when
    /// their persistent state changes. Only OleDAdvise/OleDUnadvise are called; the slots before
    /// them keep the vtable.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010e-0000-0000-C000-000000000046")]
    internal interface IOleDataObject
    {
        [PreserveSig]
        uint GetData([In] ref FORMATETC pFormatetcIn, out STGMEDIUM pmedium);

        [PreserveSig]
        uint GetDataHere([In] ref FORMATETC pFormatetc, ref STGMEDIUM pmedium);

        [PreserveSig]
        uint QueryGetData([In] ref FORMATETC pFormatetc);

        [PreserveSig]
        uint GetCanonicalFormatEtc([In] ref FORMATETC pFormatetcIn, out FORMATETC pFormatetcOut);

        [PreserveSig]
        uint SetData([In] ref FORMATETC pFormatetc, [In] ref STGMEDIUM pmedium,
            [In, MarshalAs(UnmanagedType.Bool)] bool fRelease);

        [PreserveSig]
        uint EnumFormatEtc([In, MarshalAs(UnmanagedType.U4)] uint dwDirection,
            [MarshalAs(UnmanagedType.Interface)] out IEnumFORMATETC ppenumFormatEtc);

        [PreserveSig]
        uint OleDAdvise([In] ref FORMATETC pFormatetc, [In, MarshalAs(UnmanagedType.U4)] uint advf,
            [In, MarshalAs(UnmanagedType.Interface)] IAdviseSink pAdvSink,
            [MarshalAs(UnmanagedType.U4)] ref uint pdwConnection);

        [PreserveSig]
        uint OleDUnadvise([In, MarshalAs(UnmanagedType.U4)] uint dwConnection);

        [PreserveSig]
        uint EnumDAdvise([MarshalAs(UnmanagedType.Interface)] out IEnumSTATDATA ppenumAdvise);
    }

    /// <summary>
    /// OLE IPersistStorage (with IPersist.GetClassID first): Storage saves and loads the ADM and
    /// the property factories through it.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010a-0000-0000-C000-000000000046")]
    internal interface IPersistStorage
    {
        [PreserveSig]
        uint GetClassID(out Guid pClassID);

        [PreserveSig]
        uint IsDirty();

        [PreserveSig]
        uint InitNew([In, MarshalAs(UnmanagedType.Interface)] Storage.UnsafeNativeMethods.IStorage pStg);

        [PreserveSig]
        uint Load([In, MarshalAs(UnmanagedType.Interface)] Storage.UnsafeNativeMethods.IStorage pStg);

        [PreserveSig]
        uint Save([In, MarshalAs(UnmanagedType.Interface)] Storage.UnsafeNativeMethods.IStorage pStgSave,
            [In, MarshalAs(UnmanagedType.Bool)] bool fSameAsLoad);

        [PreserveSig]
        uint SaveCompleted([In, MarshalAs(UnmanagedType.Interface)] Storage.UnsafeNativeMethods.IStorage pStgNew);

        [PreserveSig]
        uint HandsOffStorage();
    }

    /// <summary>
    /// OLE IPicture, as the host hands out icons; only its first slot, get_Handle, is called.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7BF80980-BF32-101A-8BBB-00AA00300CAB")]
    internal interface IPicture
    {
        [PreserveSig]
        uint get_Handle(out IntPtr handle);
    }

    /// <summary>
    /// Storage creation and access modes (STGM_*) for the compound files Storage works on.
    /// </summary>
    [Flags]
    internal enum STGM : uint
    {
        DIRECT = 0x00000000,
        READWRITE = 0x00000002,
        SHARE_EXCLUSIVE = 0x00000010,
        CREATE = 0x00001000,
    }

    /// <summary>
    /// What IOleMessageFilter.MessagePending tells COM to do with a message that arrives while an
    /// outgoing call waits (PENDINGMSG_*).
    /// </summary>
    internal enum PendingMessage : uint
    {
        PENDINGMSG_WAITNOPROCESS = 1,
    }
}
