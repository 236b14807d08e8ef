/*
 * Repeats the seven change callbacks of ITbxCircuitMapDataNotifications in the same order and
 * appends TypicalDurationChanged, which carries the new duration as a 64-bit integer. The
 * repetition is needed because a ComImport interface gets no slots from its base, which is listed
 * only so an object of this type can also be cast to it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport, Guid("D221FDA8-8E10-4A0C-9637-6F07770B990A"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapDataNotifications2 : ITbxCircuitMapDataNotifications
    {
        /// <summary>
        /// Each of these seven must keep its position from the base interface, or every later slot,
        /// including TypicalDurationChanged, shifts.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ColorsChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InitialAngleChanged(
            [In][MarshalAs(UnmanagedType.R4)] float fInitialAngle
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint LengthChanged(
            [In][MarshalAs(UnmanagedType.R4)] float fLength
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint NameChanged(
            [In][MarshalAs(UnmanagedType.BStr)] string strName
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PointsChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SegmentsChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SplitsChanged();

        /// <summary>
        /// This callback sits after SplitsChanged and so takes the eighth slot. Its value has the
        /// same signed 64-bit form as get_TypicalDuration and put_TypicalDuration.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint TypicalDurationChanged(
            [In][MarshalAs(UnmanagedType.I8)] long duration
            );
    }
}
