/*
 * Declares the callback interfaces that native code calls on a listener to report changes in a
 * channel property factory. The first version carries two callbacks: an added property set,
 * identified by its key, and a data change, identified by the factory it happened on. The second
 * version adds a query on whether a key may be removed and a notice that its property set has been
 * removed.
 */
using DordaVio.DataAnalysis;
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// A managed listener returns HRESULTs as uint from these methods, so it reports failure to the
    /// native caller by return value rather than by throwing.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("437E8E9D-C40B-46d1-9CD0-A50FB9BFC9BA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxChannelPropertyFactoryNotifications
    {
        [return: MarshalAs(UnmanagedType.U4)]
        [PreserveSig]
        uint PropertySetAdded([In, MarshalAs(UnmanagedType.BStr)] string strKey);

        [return: MarshalAs(UnmanagedType.U4)]
        [PreserveSig]
        uint DataChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactoryKey);
    }

    /// <summary>
    /// Both inherited callbacks are declared again first so that their slots line up with the
    /// native vtable ahead of QueryRemove and PropertySetRemoved.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("8D5ABD75-1BE0-4243-9DDA-502688D73F01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxChannelPropertyFactoryNotifications2 : ITbxChannelPropertyFactoryNotifications
    {
        [return: MarshalAs(UnmanagedType.U4)]
        [PreserveSig]
        uint PropertySetAdded([In, MarshalAs(UnmanagedType.BStr)] string strKey);

        [return: MarshalAs(UnmanagedType.U4)]
        [PreserveSig]
        uint DataChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactoryKey);

        /// <summary>
        /// The listener writes its answer into rmvoptResult, which is marshalled as a 32-bit
        /// unsigned value.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryRemove(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey,
            [MarshalAs(UnmanagedType.U4)] out RemoveOption rmvoptResult);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PropertySetRemoved([In, MarshalAs(UnmanagedType.BStr)] string strKey);
    }
}
