using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {
    /// <summary>
    /// Implemented by views that can join a shared zoom. It receives the whole controller interface
    /// and reads the times through it, rather than being passed the two values. The booleans are
    /// marshalled as VARIANT_BOOL, not a 4-byte BOOL, and member order must match the native
    /// vtable.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("33768218-0EFD-4077-AF6F-986B3AAB377A"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxZoomable {
        /// <summary>
        /// Cache the time values of the object's domain, since zoom changes will be flowing, unless this
        /// instance is actually the parent and notifies its children.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <returns>Result.</returns>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ZoomTimesChanged([In]
        [MarshalAs(UnmanagedType.Interface)] ITbxZoomController controller);

        /// <summary>
        /// Determines if this instance can be controlled, indicating whether or not it is a graph-like component able to zoom.
        /// </summary>
        /// <param name="bControlled">if set to <c>true</c> [b controlled].</param>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint HasController([Out]
        [MarshalAs(UnmanagedType.VariantBool)] out bool bControlled);
    }
}
