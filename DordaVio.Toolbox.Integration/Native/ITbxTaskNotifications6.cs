/*
 * Declares the COM callback contract through which a task reports changes to its state, including
 * selections, datum, name, colour, description, auto-update and auto-move flags, cursor time, time
 * region, selection order, region finder and comparison flag, as well as its own termination. Each
 * of the fifteen methods gets the task that raised it as its first argument. From
 * DefaultTimeRegionChanged on, that argument is typed as a later task interface. Because the
 * interface is IUnknown-based, declaration order is the vtable layout and must match the native
 * definition slot for slot.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible(true)]
    [Guid("B41FB65C-164B-4A1E-B78C-1C77E05F92E8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxTaskNotifications6
    {
        /// <summary>
        /// PreserveSig hands the raw HRESULT back as the uint result instead of converting a
        /// failure into an exception, and every method here follows that convention.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ActiveDataSelectionChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller);

        /// <summary>
        /// The second argument is the data selection that now serves as the datum, passed alongside
        /// the task it belongs to.
        /// </summary>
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

        /// <summary>
        /// nNewTime is marshalled as a signed 64-bit integer (I8), so the full long range crosses
        /// the boundary unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint CursorTimeChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTask caller, [In][MarshalAs(UnmanagedType.I8)] long nNewTime);

        /// <summary>
        /// From this slot on, the caller is typed as ITbxTask2 through ITbxTask5, so the marshaller
        /// supplies a pointer for that specific interface and the implementer can reach its members
        /// directly.
        /// </summary>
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
    }
}
