/*
 * Declares a separate COM interface for a configuration page, under its own GUID, that keeps the
 * first ten methods of ITbxConfigurationPage5 in the same order and adds a getter and setter for a
 * colour theme object. It does not inherit from that interface, so the shared methods are repeated
 * here. Their order fixes the vtable slot each call lands in.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BF34D314-216A-4af0-A556-4B4D5054844D")]
    internal interface ITbxConfigurationPage7
    {
        [PreserveSig]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [PreserveSig]
        uint put_ADM([MarshalAs(UnmanagedType.Interface), In] ITbxADM adm);
        [PreserveSig]
        uint get_Control([MarshalAs(UnmanagedType.Interface)] out ITbxControl control);
        [PreserveSig]
        uint put_Control([MarshalAs(UnmanagedType.Interface), In] ITbxControl control);
        [PreserveSig]
        uint get_UseSmartFocus([MarshalAs(UnmanagedType.VariantBool)] out bool useSmartFocus);
        [PreserveSig]
        uint put_UseSmartFocus([MarshalAs(UnmanagedType.VariantBool), In] bool useSmartFocus);
        [PreserveSig]
        uint get_AutoExpandGroups([MarshalAs(UnmanagedType.VariantBool)] out bool autoExpandGroups);
        [PreserveSig]
        uint put_AutoExpandGroups([MarshalAs(UnmanagedType.VariantBool), In] bool autoExpandGroups);
        [PreserveSig]
        uint put_DefaultColors([MarshalAs(UnmanagedType.SafeArray), In] Int64[] defaultColors);
        /// <summary>
        /// The names travel as a SAFEARRAY of BSTR strings.
        /// </summary>
        [PreserveSig]
        uint SelectNames([MarshalAs(UnmanagedType.SafeArray), In] string[] names);
        /// <summary>
        /// The colour theme pair comes after SelectNames as the eleventh and twelfth methods after
        /// IUnknown; moving it would send calls to the wrong native method.
        /// </summary>
        [PreserveSig]
        uint get_ColourTheme([MarshalAs(UnmanagedType.Interface)] out ITbxColourTheme colourTheme);
        [PreserveSig]
        uint put_ColourTheme([MarshalAs(UnmanagedType.Interface), In] ITbxColourTheme colourTheme);
    }
}
