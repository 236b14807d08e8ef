/*
 * Declares a COM interface, bound by its GUID, through which managed code reads and sets a
 * configuration page's ADM and control links, two flags, a default colour list and a name
 * selection. PreserveSig makes every call return the raw HRESULT as uint instead of throwing, so
 * callers must test it themselves: 0 is success and any value at or above 0x80000000 is a failure.
 * Calls are bound by declaration order after IUnknown's three slots, so the members must not be
 * reordered.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("57444F77-C251-4a1a-B5BF-9117114D3F52")]
    internal interface ITbxConfigurationPage5
    {
        [PreserveSig]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [PreserveSig]
        uint put_ADM([MarshalAs(UnmanagedType.Interface), In] ITbxADM adm);
        [PreserveSig]
        uint get_Control([MarshalAs(UnmanagedType.Interface)] out ITbxControl control);
        [PreserveSig]
        uint put_Control([MarshalAs(UnmanagedType.Interface), In] ITbxControl control);
        /// <summary>
        /// VariantBool marshals true as -1 and false as 0, matching what the native side expects
        /// for VARIANT_BOOL.
        /// </summary>
        [PreserveSig]
        uint get_UseSmartFocus([MarshalAs(UnmanagedType.VariantBool)] out bool useSmartFocus);
        [PreserveSig]
        uint put_UseSmartFocus([MarshalAs(UnmanagedType.VariantBool), In] bool useSmartFocus);
        [PreserveSig]
        uint get_AutoExpandGroups([MarshalAs(UnmanagedType.VariantBool)] out bool autoExpandGroups);
        [PreserveSig]
        uint put_AutoExpandGroups([MarshalAs(UnmanagedType.VariantBool), In] bool autoExpandGroups);
        /// <summary>
        /// The colour list crosses as a SAFEARRAY of 64-bit integers; this interface has no
        /// matching getter.
        /// </summary>
        [PreserveSig]
        uint put_DefaultColors([MarshalAs(UnmanagedType.SafeArray), In] Int64 [] defaultColors);
        [PreserveSig]
        uint SelectNames([MarshalAs(UnmanagedType.SafeArray), In] string [] names);
    }
}
