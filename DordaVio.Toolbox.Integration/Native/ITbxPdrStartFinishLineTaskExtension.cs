/*
 * Declares the COM interface of a start/finish line extension. Managed code attaches a task
 * through it, gets or sets the PdrStartFinishLineMode, reads the two line end points A and B one
 * coordinate at a time as doubles, and sets all four coordinates at once with ConfigureExplicit.
 * Slot order follows declaration order, and every method returns an HRESULT as a uint.
 */
using DordaVio.Toolbox.Integration.Enumerations;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// A task that allows extension to another task with collateral start finish line support.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("B5F2F28E-239E-462B-9E35-37071FEAEF04")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxPdrStartFinishLineTaskExtension : ITbxTaskExtension
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Task([MarshalAs(UnmanagedType.Interface), Out()] out ITbxTask task);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Task([MarshalAs(UnmanagedType.Interface), In()] ITbxTask task);

        /// <summary>
        /// The mode crosses as a four-byte unsigned value using the enum's implicit numbering
        /// (NotShared 0, FromDatum 1, Explicit 2), so reordering the enum's members changes the
        /// number sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Mode([MarshalAs(UnmanagedType.U4), Out()] out PdrStartFinishLineMode mode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Mode([MarshalAs(UnmanagedType.U4), In()] PdrStartFinishLineMode mode);

        /// <summary>
        /// The getters return each point's longitude before its latitude, whereas ConfigureExplicit
        /// takes latitude first. For example, ConfigureExplicit(51.0, -1.0, 51.1, -1.1) sets
        /// latitude A to 51.0 and longitude A to -1.0.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartFinishLongitudeA([MarshalAs(UnmanagedType.R8), Out()] out double longitude);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartFinishLatitudeA([MarshalAs(UnmanagedType.R8), Out()] out double latitude);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartFinishLongitudeB([MarshalAs(UnmanagedType.R8), Out()] out double longitude);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartFinishLatitudeB([MarshalAs(UnmanagedType.R8), Out()] out double latitude);

        /// <summary>
        /// All four coordinates pass by value as eight-byte doubles, in the order latitude A,
        /// longitude A, latitude B, longitude B.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ConfigureExplicit([MarshalAs(UnmanagedType.R8), In()] double latitudeA, [MarshalAs(UnmanagedType.R8), In()] double longitudeA,
                                 [MarshalAs(UnmanagedType.R8), In()] double latitudeB, [MarshalAs(UnmanagedType.R8), In()] double longitudeB);
    }
}
