/*
 * Extends the channel property-set callback with one further notification,
 * ChannelsWithMetricsEnabledChanged. Every earlier method is declared again in its original order
 * because a ComImport interface builds its vtable only from the members it declares itself, so the
 * new method lands in the slot after them. As in the earlier version, each method returns its
 * HRESULT as a uint under PreserveSig.
 */
namespace DordaVio.Toolbox.Integration.Native { 
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using DordaVio.DataAnalysis;
    
    
    [ComImport()]
    [Guid("6D3A4761-7FFB-4CF7-A602-B0242BF22A53")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxChannelPropertyFactoryNotifications3 : ITbxChannelPropertyFactoryNotifications2
    {
        // Part of ITbxChannelPropertyFactoryNotifications
        #region Inherited
        [PreserveSig]
        uint PropertySetAdded([In, MarshalAs(UnmanagedType.BStr)] string strKey);
        #endregion // Inherited

        // Part of ITbxChannelPropertyFactoryNotifications2
        #region Inherited
        [PreserveSig]
        uint DataChanged([In, MarshalAs(UnmanagedType.Interface)]ITbxChannelPropertyFactory channelPropertyFactoryKey);

        [PreserveSig]
        uint QueryRemove(
            [In, MarshalAs(UnmanagedType.BStr)] string strKey, 
            [Out, MarshalAs(UnmanagedType.U4)] out RemoveOption rmvoptResult);

        [PreserveSig]
        uint PropertySetRemoved([
            In,
            MarshalAs(UnmanagedType.BStr)] string strKey);
        #endregion // Inherited
        
        #region Additions
        /// <summary>
        /// Carries no arguments, so it only signals that a change occurred.
        /// </summary>
        [PreserveSig]
        uint ChannelsWithMetricsEnabledChanged();
        #endregion // Additions
    }
}
