using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Callback interface for a data source, extending ITbxDataNotifications. It is declared
    /// IUnknown-based, so these methods follow the base members in the vtable and must keep this
    /// order. With PreserveSig each call returns its HRESULT as a raw uint instead of throwing, so
    /// the implementer decides what status the source sees.
    /// </summary>
    [ComImport]
    [Guid("99D82506-0E0D-45C2-937F-C61E67A766C2")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxDataNotifications2 : ITbxDataNotifications
    {
        //Callbacks from the Data Source

        /// <summary>
        /// (invoked via ITbxData::Notify call)
        /// The caller modified the data bounds (the visible part of the data?)
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StateChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxData caller,
            [In, MarshalAs(UnmanagedType.I8)] Int64 nStartTime, 
            [In, MarshalAs(UnmanagedType.I8)] Int64 nEndTime);

        //We get this call when the datasource that the receiver is registered with is being destroyed.
        //Not a good time to do an AddRef / Release in reaction to the call.

        /// <summary>
        /// (invoked via ITbxData::Notify call)
        /// The caller is terminating the connection to the receiver (i.e. it is about to be destroyed)
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminating([In, MarshalAs(UnmanagedType.Interface)] ITbxData caller);

        /// <summary>
        /// (invoked via ITbxData::Notify call)
        /// Tell the receiver to wipe out all references to this data object
        /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DataUnavailable([In, MarshalAs(UnmanagedType.Interface)] ITbxData caller);
    }
}
