/*
 * Carries the eight callbacks of ITbxCircuitMapDataNotifications2 in the same order and adds
 * Terminating as the ninth slot. Terminating passes the map data object as an interface reference,
 * so the receiver is told which circuit map the call concerns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Listing both earlier notification interfaces as bases lets an object of this type be cast to
    /// either one without another declaration.
    /// </summary>
    [ComImport, Guid("97766287-9B4A-4502-82FE-F04DECD31E59"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapDataNotifications3 : ITbxCircuitMapDataNotifications2, ITbxCircuitMapDataNotifications
    {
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

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint TypicalDurationChanged(
            [In][MarshalAs(UnmanagedType.I8)] long duration
            );

        /// <summary>
        /// The caller is marshalled as a COM interface, so in managed code the receiver gets a
        /// runtime callable wrapper for it. It is typed as the first data version, so using
        /// get_TypicalDuration or Terminate requires a cast to a later version, and that cast
        /// throws if the object does not offer it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminating(
            [In][MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData caller
            );
    }
}
