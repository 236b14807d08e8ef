/*
 * Lists change callbacks for a circuit map, covering colours, initial angle, length, name, points,
 * segments and splits, and each returns an HRESULT as a uint. Four of the seven carry no value and
 * only signal that something changed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport, Guid("95458DDE-3A05-4aeb-9758-8587FDBEBC4F"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapDataNotifications
    {
        /// <summary>
        /// Declaration order sets each callback's slot, so later callbacks are added in derived
        /// interfaces rather than inserted here.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ColorsChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InitialAngleChanged(
            [In] [MarshalAs(UnmanagedType.R4)] float fInitialAngle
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
    }
}
