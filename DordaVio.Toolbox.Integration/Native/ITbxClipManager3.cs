/*
 * Declares the COM vtable through which managed code drives a clip manager. Casting a COM object
 * to this type makes the runtime query for the interface by the IID in the Guid attribute, and
 * each call then goes to a slot fixed by the order of declarations here. That order is the binary
 * contract: inserting, removing or moving a method shifts every later slot and calls the wrong
 * native function. Every method returns a raw HRESULT as a uint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Implemented by tasks that control clip management.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("4B76B09C-25C3-4134-A1D3-B781C0BF26C5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxClipManager3 : ITbxClipManager2
    {
        /// <summary>
        /// Interop does not lay out inherited members, so every ITbxClipManager2 member is declared
        /// again first, in its order, before the new BlockUntilReady. PreserveSig hands back the raw
        /// HRESULT as a uint instead of throwing, so every caller has to check it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Window([MarshalAs(UnmanagedType.I4), Out()] out int phWnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Window([MarshalAs(UnmanagedType.I4), In()] int hWnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint OnWindowSize();

        /// <summary>
        /// The clock crosses as an untyped interface pointer wrapped in object, so callers must
        /// cast what they get back to the clock interface they expect.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Clock([MarshalAs(UnmanagedType.Interface), Out()] out object ppClock);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Clock([MarshalAs(UnmanagedType.Interface), In()] object pClock);

        /// <summary>
        /// The start time is a 64-bit integer, the same width as the clip start and end times
        /// returned by GetClipTimeExtents.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StartAt([MarshalAs(UnmanagedType.I8), In()] long tStart);

        /// <summary>
        /// VariantBool marshals a two-byte VARIANT_BOOL, in which true is -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_KeepAspectRatio([MarshalAs(UnmanagedType.VariantBool), Out()] out bool pvbKept);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_KeepAspectRatio([MarshalAs(UnmanagedType.VariantBool), In()] bool vbKeep);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Mute([MarshalAs(UnmanagedType.VariantBool), Out()] out bool pvbMuted);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Mute([MarshalAs(UnmanagedType.VariantBool), In()] bool vbMute);

        /// <summary>
        /// Unlike the other boolean members, this one uses UnmanagedType.Bool, a four-byte Win32
        /// BOOL, so changing the attribute would change how many bytes the marshaller reads from
        /// the out pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceMode([MarshalAs(UnmanagedType.Bool), Out()] out bool pvbDistanceMode);

        /// <summary>
        /// Because lpInstance is ref, the marshaller passes a pointer to the caller's int rather
        /// than the int's value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SetNotifyWindow([MarshalAs(UnmanagedType.I4), In()] int hWnd, [MarshalAs(UnmanagedType.I4), In()] int nMessage,
                               [MarshalAs(UnmanagedType.I4), In()] ref int lpInstance);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetEvent([MarshalAs(UnmanagedType.I4), Out()]out int pEvent, [MarshalAs(UnmanagedType.I4), Out()] out int pParam1,
                        [MarshalAs(UnmanagedType.I4), Out()] out int pParam2, [MarshalAs(UnmanagedType.I4), In()] int nTimeout);

        /// <summary>
        /// Takes by value the same three 32-bit values that GetEvent hands back through its out
        /// parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint FreeEventParams([MarshalAs(UnmanagedType.I4), In()] int lEvent, [MarshalAs(UnmanagedType.I4), In()] int lParam1,
                                [MarshalAs(UnmanagedType.I4), In()] int lParam2);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ClipCount([MarshalAs(UnmanagedType.I4), Out()] out int plCount);

        /// <summary>
        /// nClip is a 32-bit clip index, and both times come back as 64-bit integers.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetClipTimeExtents([MarshalAs(UnmanagedType.I4), In()] int nClip, [MarshalAs(UnmanagedType.I8), Out()] out long ptStart,
                                  [MarshalAs(UnmanagedType.I8), Out()]out long ptEnd);

        /// <summary>
        /// As the last declaration, this method occupies the final vtable slot, so any further
        /// members must be added after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint BlockUntilReady();
    }
}
