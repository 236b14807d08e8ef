/*
 * Adds a getter and setter pair for an ITbxQuantityToColorMapping object on top of the second
 * version of the channel property factory contract. Every member of both earlier versions is
 * declared again, in their original order, ahead of the two new methods. This keeps the managed
 * vtable layout matching the native one, because interop does not carry inherited members into a
 * derived interface's slots. Listing both base interfaces lets an object obtained through this
 * type be used wherever either earlier version is expected.
 */
using DordaVio.DataAnalysis;
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The ten redeclared members must keep the exact order of ITbxChannelPropertyFactory2, since
    /// the native side resolves calls by slot position and not by name.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("FD533E5A-13AB-4A9B-802B-1A894FD1818E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxChannelPropertyFactory3 : ITbxChannelPropertyFactory2, ITbxChannelPropertyFactory {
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

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint CanRemove(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey,
            [MarshalAs(UnmanagedType.U4)] out RemoveOption rmvoptResult);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In, MarshalAs(UnmanagedType.BStr)] string strKey);

        /// <summary>
        /// The mapping comes back as a COM interface pointer, so the managed side receives a
        /// runtime callable wrapper rather than a copy of the data.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_QuantityToColorMapping(
            [MarshalAs(UnmanagedType.Interface)] out ITbxQuantityToColorMapping mapping);

        /// <summary>
        /// The setter passes the interface pointer into native code, so the object must implement
        /// ITbxQuantityToColorMapping in a form COM can marshal.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_QuantityToColorMapping(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxQuantityToColorMapping mapping);
    }
}
