using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Base start/finish line task extension notification interface that all extension notification handlers must implement
    /// to receive notifications from start/finish line task extensions with interop compatibility.
    /// Matches ITbxPdrStartFinishLineTaskExtensionNotifications in tbxpdrtasks.idl.
    /// </summary>
    [ComImport]
    [ComVisible (true)]
    [Guid ("B595A8BB-086B-4997-94DE-D4EDEC13C512")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxPdrStartFinishLineTaskExtensionNotifications
    {
        /// <summary>
        /// Handlers return an HRESULT as a uint. A failure code reaches the native sender and is
        /// not thrown in managed code.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint ModeChanged ([In] [MarshalAs (UnmanagedType.Interface)] ITbxPdrStartFinishLineTaskExtension caller);

        /// <summary>
        /// Coordinate changes are reported apart from mode changes, so a handler that tracks both
        /// must implement both methods.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint StartFinishLineCoordinatesChanged ([In] [MarshalAs (UnmanagedType.Interface)] ITbxPdrStartFinishLineTaskExtension caller);
    }
}
