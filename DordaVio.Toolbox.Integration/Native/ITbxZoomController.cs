using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {
    /// <summary>
    /// Zoom range source for a controlling view, with begin/end signals around its changes. Because
    /// this is an IUnknown interface, the method order fixes the native vtable slots, so
    /// reordering, inserting or removing a member breaks native callers. PreserveSig hands back the
    /// raw HRESULT as a uint rather than throwing, so every caller must check it before trusting
    /// the out values. Times are 64-bit timebase ticks.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("33768218-0EFD-4077-AF6F-986B3AAB377A"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxZoomController
    {
        /// <summary>
        /// Gets the time that the root zoomable object is currently displaying.
        /// </summary>
        /// <param name="nTime">The start of the zoom range in timebase ticks.</param>
        /// <returns>Result.</returns>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint get_ZoomStartTime([Out][MarshalAs(UnmanagedType.I8)] out long nTime);
        
        /// <summary>
        /// Gets the time that the root zoomable object is currently displaying.
        /// </summary>
        /// <param name="nTime">The end of the zoom range in timebase ticks.</param>
        /// <returns>Result.</returns>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint get_ZoomEndTime([Out][MarshalAs(UnmanagedType.I8)] out long nTime);

        /// <summary>
        /// Signals this instance that it is going to make zoom changes, so that
        /// subscribers may cache the parent if they see fit.
        /// </summary>
        /// <returns>Result.</returns>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint BeginControlling();

        /// <summary>
        /// Signals this instance that zoom changes are complete, allowing subscribers
        /// to clear cached items.
        /// </summary>
        /// <returns>Result.</returns>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint CeaseControlling();

        /// <summary>
        /// Determines if this instance is controlling.
        /// </summary>
        /// <param name="bControlled">if set to <c>true</c> [b controlled].</param>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint IsControlling([Out]
        [MarshalAs(UnmanagedType.VariantBool)] out bool bControlled); 
    }
}
