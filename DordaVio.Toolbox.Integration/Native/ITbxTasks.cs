/*
 * Describes the native task collection: counting, indexed retrieval, adding and removing tasks,
 * and asking whether another task may be added and how many are allowed. Every method returns its
 * HRESULT as a uint via PreserveSig and delivers its result through an out parameter.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible(true)]
    [Guid("6107E0BA-F2C1-4249-855D-9877448717D6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxTasks
    {
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        /// <summary>
        /// The index is a 32-bit int (I4), whereas ITbxTasks2 uses a long for the external load
        /// task index.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Item([In][MarshalAs(UnmanagedType.I4)] int nIndex, [MarshalAs(UnmanagedType.Interface)] out ITbxTask task);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddNew([MarshalAs(UnmanagedType.Interface)] out ITbxTask newTask);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In][MarshalAs(UnmanagedType.I4)] int nIndex);

        /// <summary>
        /// bCanAdd is marshalled as a VARIANT_BOOL, so the native side writes -1 for true and 0 for
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryAddNew([MarshalAs(UnmanagedType.VariantBool)] out bool bCanAdd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryMaxTasks([MarshalAs(UnmanagedType.I4)] out int nTasks);
    }
}
