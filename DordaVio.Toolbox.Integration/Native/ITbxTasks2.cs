/*
 * Adds a readable and writable external load task index to the task collection. A ComImport
 * interface does not take over its base's vtable slots, so although it derives from ITbxTasks, the
 * six base methods are declared again in the same order before the two new accessors. Those
 * positions must stay aligned with the native interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible(true)]
    [Guid("674A9FE7-6CD5-4C74-B925-DEB1A9308718")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxTasks2 : ITbxTasks
    {
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Item([In][MarshalAs(UnmanagedType.I4)] int nIndex, [MarshalAs(UnmanagedType.Interface)] out ITbxTask task);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddNew([MarshalAs(UnmanagedType.Interface)] out ITbxTask newTask);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In][MarshalAs(UnmanagedType.I4)] int nIndex);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryAddNew([MarshalAs(UnmanagedType.VariantBool)] out bool bCanAdd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryMaxTasks([MarshalAs(UnmanagedType.I4)] out int nTasks);

        /// <summary>
        /// The index comes back through the out parameter; the slot position still matters for the
        /// two members that follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ExternalLoadTaskIndex([Out] out long nIndex);

        /// <summary>
        /// The setter takes the index by value as a 64-bit long and sits in the slot right after
        /// its getter, following QueryMaxTasks. ITbxTasksNotifications carries the same index with
        /// the same long type.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ExternalLoadTaskIndex([In] long nIndex);
    }
}
