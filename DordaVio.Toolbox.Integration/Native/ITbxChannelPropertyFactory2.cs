/*
 * Extends the channel property factory contract with CanRemove, which reports a RemoveOption for a
 * key, and Remove, which removes the entry for that key. COM interop builds an interface's vtable
 * only from the members that interface declares itself. So all eight base methods are declared
 * again here, in the base's exact order, to fill the first slots, and the two new methods follow
 * them.
 */
using DordaVio.DataAnalysis;
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Casting a native object to this type makes the runtime call QueryInterface with this GUID.
    /// An object that does not implement this version makes that cast throw InvalidCastException,
    /// so code holding only the base interface must be ready for that.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("8CE9EEEC-D543-4118-B55D-48F0B46F2E85")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxChannelPropertyFactory2 : ITbxChannelPropertyFactory {
        /// <summary>
        /// This block must stay identical in order and signature to ITbxChannelPropertyFactory, or
        /// the two new methods below land in the wrong slots.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelNames(
            [MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_LinkedFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_LinkedFactory(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactoryKey);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Get(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey,
            [MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet PropertySet);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Revert([In, MarshalAs(UnmanagedType.BStr)] string strKey);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsPersistent(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bPersistent);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint LookupQuantifiedName(
            [In, MarshalAs(UnmanagedType.BStr)] string strUserName,
            [In, MarshalAs(UnmanagedType.U4)] Quantity daeQty,
            [MarshalAs(UnmanagedType.BStr)] out string strQuantifiedName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SuggestQuantifiedName(
            [In, MarshalAs(UnmanagedType.BStr)] string strUserName,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] aSuggestions);

        /// <summary>
        /// The RemoveOption result is marshalled as a 32-bit unsigned value and is only meaningful
        /// when the returned HRESULT reports success.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint CanRemove(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey,
            [MarshalAs(UnmanagedType.U4)] out RemoveOption rmvoptResult);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In, MarshalAs(UnmanagedType.BStr)] string strKey);
    }
}
