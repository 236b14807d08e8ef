/*
 * Declares the COM interface of a configuration dialog host. Through it, managed code gets and
 * sets the ADM and control interface pointers and two VariantBool flags, passes default colours
 * and names as SAFEARRAYs, and gets or sets a colour theme. The interface derives from no other,
 * so its slots follow IUnknown's three directly, in declaration order. The two ColourTheme methods
 * share a name and differ only in out versus in, so the getter takes the earlier slot purely
 * because it is declared first. Each method returns its HRESULT as a uint for the caller to check.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Implemented by tasks that are configured by a traditional 'configuration' dialog that has
    /// one (or more pages). 
    /// </summary>       
    [ComImport]
    [ComVisible(true)]
    [Guid("7B682524-3E11-4448-9E32-977A992E9065")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxConfigurationPage6
    {
        /// <summary>
        /// The ADM and control are exchanged as interface pointers, so the runtime wraps them when
        /// they are read and unwraps them when they are set.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ADM([MarshalAs(UnmanagedType.Interface), Out()] out ITbxADM adm);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ADM([MarshalAs(UnmanagedType.Interface), In()] ITbxADM adm);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Control([MarshalAs(UnmanagedType.Interface), Out()]out ITbxControl control);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Control([MarshalAs(UnmanagedType.Interface), In()] ITbxControl control);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_UseSmartFocus([MarshalAs(UnmanagedType.VariantBool), Out()] out bool useSmartFocus);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_UseSmartFocus([MarshalAs(UnmanagedType.VariantBool), In()] bool useSmartFocus);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoExpandGroups([MarshalAs(UnmanagedType.VariantBool), Out()] out bool autoExpandGroups);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_AutoExpandGroups([MarshalAs(UnmanagedType.VariantBool), In()] bool autoExpandGroups);

        /// <summary>
        /// C# long is 64-bit, so this SAFEARRAY is built with eight-byte integer elements, one per
        /// default colour.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DefaultColors([MarshalAs(UnmanagedType.SafeArray), In()] long[] defaultColors);

        /// <summary>
        /// Each string in the array becomes a BSTR element of the SAFEARRAY passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SelectNames([MarshalAs(UnmanagedType.SafeArray), In()] string[] names);

        /// <summary>
        /// Gets an <see cref="ITbxColourTheme"/> that provides colour support appropriate to the control used in the dialog.
        /// </summary>   
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ColourTheme([MarshalAs(UnmanagedType.Interface), Out()] out ITbxColourTheme colourTheme);

        /// <summary>
        /// Sets the <see cref="ITbxColourTheme"/> that provides colour support appropriate to the control used in the dialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ColourTheme([MarshalAs(UnmanagedType.Interface), In()] ITbxColourTheme colourTheme);
    }
}
