/*
 * Declares the managed view of a native COM interface for a start/finish line task extension,
 * covering its attached task, mode, track type and the latitude/longitude of line endpoints A and
 * B. Every method uses PreserveSig, so each call returns the native status code as a uint instead
 * of throwing, and callers must check that code before using any out values.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using DordaVio.Toolbox.Integration.Enumerations;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// start/finish line task extension interface with interop compatibility.
    /// Matches ITbxPdrStartFinishLineTaskExtension2 in tbxpdrtasks.idl.
    /// </summary>
    [ComImport]
    [ComVisible (true)]
    [Guid ("11495DB5-6C71-4B31-8B9E-D87CA967552E")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxPdrStartFinishLineTaskExtension2 : ITbxPdrStartFinishLineTaskExtension, ITbxTaskExtension
    {
        /// <summary>
        /// COM interop does not place inherited interface methods in this interface's vtable, so
        /// every callable method is declared here, and declaration order is slot order. Moving,
        /// inserting or removing a method shifts every later slot, and calls then reach the wrong
        /// native function.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_Task ([MarshalAs (UnmanagedType.Interface)] out ITbxTask task);

        /// <summary>
        /// The get_/put_ pairs follow the COM property accessor convention, so get_Task and
        /// put_Task read and write one Task property.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint put_Task ([In] [MarshalAs (UnmanagedType.Interface)] ITbxTask task);

        /// <summary>
        /// The mode enum crosses the boundary as a 32-bit unsigned integer, so its underlying
        /// values must match the native enumeration exactly.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_Mode ([MarshalAs (UnmanagedType.U4)] out PdrStartFinishLineMode mode);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint put_Mode ([In] [MarshalAs (UnmanagedType.U4)] PdrStartFinishLineMode mode);

        /// <summary>
        /// The four single-coordinate getters each read one component of endpoint A or B, while
        /// get_StartFinishLine returns all four in one call.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_StartFinishLongitudeA ([MarshalAs (UnmanagedType.R8)] out double longitude);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_StartFinishLatitudeA ([MarshalAs (UnmanagedType.R8)] out double latitude);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_StartFinishLongitudeB ([MarshalAs (UnmanagedType.R8)] out double longitude);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_StartFinishLatitudeB ([MarshalAs (UnmanagedType.R8)] out double latitude);

        /// <summary>
        /// Takes both endpoints as latitude-then-longitude pairs, A before B, which is the reverse
        /// of the longitude-first getter naming above. All four arguments are doubles, so swapped
        /// arguments compile without error.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint ConfigureExplicit (
            [In] [MarshalAs (UnmanagedType.R8)] double latitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double longitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double latitudeB,
            [In] [MarshalAs (UnmanagedType.R8)] double longitudeB);

        /// <summary>
        /// Track type is marshalled as a 32-bit unsigned integer, like the mode.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_TrackType ([MarshalAs (UnmanagedType.U4)] out PdrTrackType trackType);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint put_TrackType ([In] [MarshalAs (UnmanagedType.U4)] PdrTrackType trackType);

        /// <summary>
        /// Returns endpoints A and B in the same order that ConfigureExplicit and
        /// ConfigureClosedTrack accept.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_StartFinishLine (
            [MarshalAs (UnmanagedType.R8)] out double latitudeA,
            [MarshalAs (UnmanagedType.R8)] out double longitudeA,
            [MarshalAs (UnmanagedType.R8)] out double latitudeB,
            [MarshalAs (UnmanagedType.R8)] out double longitudeB);

        /// <summary>
        /// Returns eight doubles: the start line's A and B endpoints followed by the finish line's,
        /// matching ConfigureOpenTrack's parameter order.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint get_StartFinishLines (
            [MarshalAs (UnmanagedType.R8)] out double startLatitudeA,
            [MarshalAs (UnmanagedType.R8)] out double startLongitudeA,
            [MarshalAs (UnmanagedType.R8)] out double startLatitudeB,
            [MarshalAs (UnmanagedType.R8)] out double startLongitudeB,
            [MarshalAs (UnmanagedType.R8)] out double finishLatitudeA,
            [MarshalAs (UnmanagedType.R8)] out double finishLongitudeA,
            [MarshalAs (UnmanagedType.R8)] out double finishLatitudeB,
            [MarshalAs (UnmanagedType.R8)] out double finishLongitudeB);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint ConfigureClosedTrack (
            [In] [MarshalAs (UnmanagedType.R8)] double latitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double longitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double latitudeB,
            [In] [MarshalAs (UnmanagedType.R8)] double longitudeB);

        /// <summary>
        /// Takes two separate lines, start then finish, each given as A and B latitude/longitude
        /// pairs.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint ConfigureOpenTrack (
            [In] [MarshalAs (UnmanagedType.R8)] double startLatitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double startLongitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double startLatitudeB,
            [In] [MarshalAs (UnmanagedType.R8)] double startLongitudeB,
            [In] [MarshalAs (UnmanagedType.R8)] double finishLatitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double finishLongitudeA,
            [In] [MarshalAs (UnmanagedType.R8)] double finishLatitudeB,
            [In] [MarshalAs (UnmanagedType.R8)] double finishLongitudeB);
    }
}
