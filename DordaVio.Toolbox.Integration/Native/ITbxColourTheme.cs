using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Returns colour theme information for the current dialogue.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("C3D9F5FE-8172-4B9F-8B41-14D51DE0E860")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxColourTheme
    {
        /// <summary>
        /// Gets the colour, which is a BGR value, of the control theme of the dialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Colour([MarshalAs(UnmanagedType.U4), Out()] out uint nColour);

        /// <summary>
        /// Indicates whether or not the theme colour is dark (it's luminance is less than 50%)
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_IsDark([MarshalAs(UnmanagedType.VariantBool), Out()] out bool isDark);
    }
}
