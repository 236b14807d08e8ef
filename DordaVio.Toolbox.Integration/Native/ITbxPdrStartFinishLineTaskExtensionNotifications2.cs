/*
 * Declares the callback interface for start/finish line task extension notifications, covering
 * mode, coordinate and track-type changes. Each method receives the extension that raised the
 * change and returns a uint status code.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// start/finish line task extension notifications interface
    /// with interop compatibility.
    /// Matches ITbxPdrStartFinishLineTaskExtensionNotifications2 in tbxpdrtasks.idl.
    /// </summary>
    [ComImport]
    [ComVisible (true)]
    [Guid ("3F6A6C69-4C58-44D9-A5F9-FB262DFD7937")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxPdrStartFinishLineTaskExtensionNotifications2
    {
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint ModeChanged ([In] [MarshalAs (UnmanagedType.Interface)] ITbxPdrStartFinishLineTaskExtension caller);

        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint StartFinishLineCoordinatesChanged ([In] [MarshalAs (UnmanagedType.Interface)] ITbxPdrStartFinishLineTaskExtension caller);

        /// <summary>
        /// This interface does not inherit the first notifications interface, so the two earlier
        /// callbacks are redeclared above in slot order. Only this last callback receives the
        /// caller through the second extension interface.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)]
        [return: MarshalAs (UnmanagedType.U4)]
        uint TrackTypeChanged ([In] [MarshalAs (UnmanagedType.Interface)] ITbxPdrStartFinishLineTaskExtension2 caller);
    }
}
