/*
 * Widens the task notification callback set to seventeen events. The fifteen of
 * ITbxTaskNotifications6 are restated in the same order, followed by two external-load events
 * whose caller is ITbxTask6. The interface has its own GUID and no base interface, so the whole
 * list is repeated. Each method's position is its vtable slot, and inserting, removing or
 * reordering an entry would send native calls to the wrong method. Every method uses PreserveSig
 * and returns its HRESULT as a uint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible(true)]
    [Guid("B3A26914-E4D7-44DF-811D-FDC2929300A1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxTaskNotifications7
    {
        /// <summary>
        /// This slot and the fourteen after it mirror ITbxTaskNotifications6 one for one, in the
        /// same order and with the same signatures.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ActiveDataSelectionChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DatumChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller, [In][MarshalAs(UnmanagedType.Interface)] ITbxDataSelection newDatum);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DataSelectionsChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint NameChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ColourChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DescriptionChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AutoupdateChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AutomoveChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminating([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint CursorTimeChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller, [In][MarshalAs(UnmanagedType.I8)] long nNewTime);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DefaultTimeRegionChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask2 caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DataSelectionsOrderChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask3 caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AutoupdateDone([In][MarshalAs(UnmanagedType.Interface)] ITbxTask3 caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RegionFinderChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask4 caller);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsComparisonTaskChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask5 caller);

        /// <summary>
        /// This method and the next are the only additions, appended after the fifteen shared
        /// slots, and they take the caller as ITbxTask6 so its external-load members are reachable.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ExternalLoadActionChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask6 caller);

        /// <summary>
        /// The new target index is not an argument here, unlike ITbxTasksNotifications, which
        /// passes its index directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ExternalLoadTargetIndexChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask6 caller);
    }
}
