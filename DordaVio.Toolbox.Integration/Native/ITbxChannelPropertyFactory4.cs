/*
 * Adds a second name list, a getter for channels with metrics enabled, and a boolean for
 * suspending notifications, on top of the third version of the channel property factory contract.
 * All twelve members of the third version are declared again in their original order. These
 * redeclarations fill the leading vtable slots, and the three new methods follow them in a fixed
 * order. Any change to this sequence misaligns calls into the native object.
 */
using DordaVio.DataAnalysis;
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Casting to this type queries the native object for this GUID, so the cast throws
    /// InvalidCastException on objects that only implement an earlier version.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("67701DB6-872F-4C7D-99F2-A6F015C001F4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxChannelPropertyFactory4 : ITbxChannelPropertyFactory3, ITbxChannelPropertyFactory2, ITbxChannelPropertyFactory {
        /// <summary>
        /// These twelve redeclarations must match ITbxChannelPropertyFactory3 member for member and
        /// in the same order.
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

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint CanRemove(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey,
            [MarshalAs(UnmanagedType.U4)] out RemoveOption rmvoptResult);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In, MarshalAs(UnmanagedType.BStr)] string strKey);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_QuantityToColorMapping(
            [MarshalAs(UnmanagedType.Interface)] out ITbxQuantityToColorMapping mapping);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_QuantityToColorMapping(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxQuantityToColorMapping mapping);

        /// <summary>
        /// This getter returns an ITbxDataNames object, the same type that get_ChannelNames
        /// returns, so callers can handle both lists the same way.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelsWithMetricsEnabled([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);

        /// <summary>
        /// VARIANT_BOOL uses -1 for true and 0 for false. The VariantBool marshalling turns that
        /// value into a managed bool, so callers never see the raw number.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SuspendNotifications([MarshalAs(UnmanagedType.VariantBool)] out bool suspend);

        /// <summary>
        /// This setter is the write half of the preceding getter. Because the value is marshalled
        /// as VARIANT_BOOL, passing true sends -1 to the native side.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SuspendNotifications([In, MarshalAs(UnmanagedType.VariantBool)] bool suspend);
    }
}
