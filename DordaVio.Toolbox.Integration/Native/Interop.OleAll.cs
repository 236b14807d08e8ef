using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DordaVio.Toolbox.Integration.Native;
using DordaVio.Toolbox.Integration.Enumerations;

#region OLE
namespace DordaVio.Toolbox.Integration.Native
{
    #region OLE GUIDS

    /// <summary>
    /// Format of clipboard data.
    /// </summary>
    /// <remarks>
    /// For information about the FORMATETC structure, see the
    /// Microsoft Platform SDK on MSDN.
    /// </remarks>
    internal struct FORMATETC
    {
        /// <summary>
        /// Field order is the native layout, since C# structs default to sequential layout, so do
        /// not reorder or insert fields.
        /// </summary>
        public Int32 cfFormat; //ptr
        public IntPtr ptd; //ptr
        public UInt32 dwAspect;
        /// <summary>
        /// A value of -1 requests the whole content rather than one piece of it.
        /// </summary>
        public Int32 lindex;
        public UInt32 tymed;//DVASPECT
    }

    /// <summary>
    /// Describes a hGlobal memory formatted data structure.
    /// </summary>
    /// <remarks>
    /// Read about the hGlobal structure on the Microsoft Platform SDK.
    /// </remarks>
    [ComVisible(false)]
    public struct STGMEDIUM
    {
        /// <summary>
        /// tymed says which handle in u holds the data, and the other handles are to be ignored.
        /// </summary>
        public UInt32 tymed;
        public STGMEDUM u;
        /// <summary>
        /// When this is not null, this object is responsible for freeing the medium. When it is
        /// null, the receiver frees the medium according to tymed.
        /// </summary>
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnkForRelease;
    }

    /// <summary>
    /// Part of the STGMEDIUM structure: the union of its handles, which all share one slot.
    /// </summary>
    [ComVisible(false)]
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct STGMEDUM
    {
        [FieldOffset(0)] public IntPtr hGlobal;
        [FieldOffset(0)] public IntPtr bitmap;
        [FieldOffset(0)] public IntPtr metafilePict;
        [FieldOffset(0)] public IntPtr enhMetaFile;
        [FieldOffset(0)] public IntPtr hDIB;
        /// <summary>
        /// The storage and stream pointers are kept as IntPtr, so the runtime does no reference
        /// counting on them, and their release follows tymed and pUnkForRelease.
        /// </summary>
        [FieldOffset(0)] public IntPtr pstg;
        [FieldOffset(0)] public IntPtr pstm;
        [FieldOffset(0)] public IntPtr pszFileName;
    }

    /// <summary>
    /// Structure used by IEnumSTATDATA::Next to represent registered callbacks on a Dataobject.
    /// </summary>
    [ComVisible(false)]
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    internal struct STATDATA
    {
        /// <summary>
        /// Field order is the native layout.
        /// </summary>
        public FORMATETC FORMATETC;
        public UInt32 ADVF;
        /// <summary>
        /// IEnumSTATDATA::Next hands out this sink with a reference added, so whoever receives the
        /// STATDATA must release it.
        /// </summary>
        public IAdviseSink IAdviseSinkUsedToServiceConnection;
        /// <summary>
        /// The same connection value that IDataAdviseHolder.Advise returns and Unadvise accepts.
        /// </summary>
        public UInt32 ConnectionIDProvidedByDataObject;
    }

    #endregion

    #region Interfaces

    /// <summary>
    /// Implemented in a recipient for IDataObject callbacks.
    /// </summary>
    /// <remarks>
    /// Allows clients to receive notifications whenever the data object is modified.
    /// </remarks>
    [ComImport]
    [Guid("0000010f-0000-0000-c000-000000000046")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAdviseSink
    {
        /// <summary>
        /// Called when the data contained in an object changes.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint OnDataChange(
            [In]ref FORMATETC pFormatetc,
            [In]ref STGMEDIUM pStgmed);

        /// <summary>
        /// Called when a presentation of an object changes. 
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint OnViewChange(
            [In][MarshalAs(UnmanagedType.U4)]uint dwAspect,
            [In][MarshalAs(UnmanagedType.U4)]uint lindex);

        /// <summary>
        /// Called when an object's moniker changes.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint OnRename([In]IMoniker pmk);

        /// <summary>
        /// Called after an object has been stored.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint OnSave();

        /// <summary>
        /// Called whenever an object is about to be closed.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint OnClose();
    }

    /// <summary>
    /// Represents a location in a complex object storage structure that
    /// is in the process of being enumerated.
    /// </summary>
    [ComImport]
    [Guid("0000000d-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSTATSTG
    {
        /// <summary>
        /// Retrieves the next celt items in the enumeration sequence.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint Next
        ([In][MarshalAs(UnmanagedType.U4)]uint celt,
        [Out][MarshalAs(UnmanagedType.LPArray)]System.Runtime.InteropServices.ComTypes.STATSTG[] rgelt,
        [Out][MarshalAs(UnmanagedType.U4)]out uint pceltFetched);

        /// <summary>
        /// Skips over the next specified number of elements in the enumeration sequence.
        /// </summary>
        /// <remarks>
        /// Doesn't support PreserveSig signature.
        /// </remarks>
        void Skip([In][MarshalAs(UnmanagedType.U4)]uint celt);

        /// <summary>
        /// Resets the enumeration sequence to the beginning.
        /// </summary>
        /// <remarks>
        /// Doesn't support PreserveSig signature.
        /// </remarks>
        void Reset();
        
        /// <summary>
        /// Creates another enumerator that contains the same enumeration state as the current one.
        /// </summary>
        /// <remarks>
        /// Doesn't support PreserveSig signature.
        /// </remarks>
        [return : MarshalAs(UnmanagedType.Interface)]
        IEnumSTATSTG Clone();
    }

    /// <summary>
    /// Provides an enumerator for Advisory connections. 
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000105-0000-0000-c000-000000000046")]
    internal interface IEnumSTATDATA
    {
        /// <summary>
        /// Retrieves the next celt items in the enumeration sequence. 
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        /// <remarks>
        /// If there are fewer than the requested number of 
        /// elements left in the sequence, it retrieves the remaining elements.
        /// The actual number of elements retrieved is returned in pceltFetched 
        /// </remarks>
        [PreserveSig]
        uint Next(
            [In, MarshalAs(UnmanagedType.U4)]uint celt,
            [Out, MarshalAs(UnmanagedType.LPArray)] STATDATA[] rgelt,
            [In, Out, MarshalAs(UnmanagedType.U4)] ref uint pceltFetched);

        /// <summary>
        /// Skips over the next specified number of elements in the enumeration sequence.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint Skip(
            [In, MarshalAs(UnmanagedType.U4)]uint elt);

        /// <summary>
        /// Resets the enumeration sequence to the beginning.
        /// </summary>
        [PreserveSig]
        uint Reset();

        /// <summary>
        /// Creates another enumerator that contains the same enumeration state as the current one. 
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint Clone([Out] out IEnumSTATDATA ppenum);
    }

    /// <summary>
    /// Enables clients to enumerate through available formats for stored objects and provides a method 
    /// to create a copy of itself.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000103-0000-0000-c000-000000000046")]
    internal interface IEnumFORMATETC
    {
        /// <summary>
        /// Retrieves the next celt items in the enumeration sequence. 
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig] uint Next(Int32 celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] FORMATETC[] rgelt, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] Int32[] pceltFetched);
        
        /// <summary>
        /// Skips over the next specified number of elements in the enumeration sequence.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig] uint Skip(Int32 celt);
        
        /// <summary>
        /// Resets the enumeration sequence to the beginning.
        /// </summary>
        [PreserveSig] uint Reset();
        
        /// <summary>
        /// Creates another enumerator that contains the same enumeration state as the current one.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig] uint Clone([MarshalAs(UnmanagedType.Interface)] out IEnumFORMATETC ppenum);
    }

    /// <summary>
    /// Defines methods an advisory connection object must expose to enumerate connections registered 
    /// with a data object that supports advisory notification. 
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000110-0000-0000-C000-000000000046")]
    internal interface IDataAdviseHolder
    {
        /// <summary>
        /// Adds an advisory connection between a data object and an IAdviseSink. 
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint Advise([In][MarshalAs(UnmanagedType.Interface)] IOleDataObject pDataObject, [In] ref FORMATETC pFetc, [In][MarshalAs(UnmanagedType.U4)] uint advf, [In][MarshalAs(UnmanagedType.Interface)] IAdviseSink pAdvise, [MarshalAs(UnmanagedType.U4)] out uint pdwConnection);

        /// <summary>
        /// Removes a notification connection that had been previously established. 
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint Unadvise([In][MarshalAs(UnmanagedType.U4)] uint dwConnection);

        /// <summary>
        /// Creates an enumerator for the list of advise sinks passed previously to the Advise method.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint EnumAdvise([MarshalAs(UnmanagedType.Interface)] out IEnumSTATDATA ppenumAdvise);

        /// <summary>
        /// Sends a change notification to all registered connections.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        uint SendOnDataChange([In][MarshalAs(UnmanagedType.Interface)] IOleDataObject pDataObject, [In][MarshalAs(UnmanagedType.U4)] uint dwReserved, [In][MarshalAs(UnmanagedType.U4)] uint advf);
    }

    #endregion
}

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Notifies registered controls when they must re-draw.
    /// </summary>
    [ComImport]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleMessageFilter
    {
        /// <summary>
        /// Handles incoming calls and answers questions about graying out the user interface.
        /// </summary>
        /// <returns>A Win32 HRESULT value.</returns>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint HandleIncomingCall
        ([In][MarshalAs(UnmanagedType.U4)]uint dwCallType,
        [In]IntPtr hTask,
        [In][MarshalAs(UnmanagedType.U4)]uint dwTickCount,
        [In]IntPtr lpInterfaceInfo);

        /// <summary>
        /// Allows out-of-process COM servers to control when COM should retry rejected calls.
        /// </summary>
        /// <remarks>
        /// This is only called when a COM operation fails with RPC_E_CALL_REJECTED.
        /// </remarks>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RetryRejectedCall
        ([In]IntPtr hTask,
        [In][MarshalAs(UnmanagedType.U4)]uint dwTickCount,
        [In][MarshalAs(UnmanagedType.U4)]uint dwRejectType);

        /// <summary>
        /// Called when a window message arrives while an outgoing COM call is still waiting. The
        /// returned value tells COM whether to cancel the call, dispatch the message, or keep
        /// waiting.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint MessagePending
        ([In]IntPtr hTask,
        [In][MarshalAs(UnmanagedType.U4)]uint dwTickCount,
        [In][MarshalAs(UnmanagedType.U4)]uint dwPendingType);
    }
}
#endregion
