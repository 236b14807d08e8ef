/*
 * Declares the IUnknown-based COM callback through which native code reports channel property-set
 * events: a set added, a factory's data changed, a removal query and a set removed. PreserveSig
 * makes each method hand back its HRESULT as a uint instead of throwing, so the caller decides
 * what a failure code means.
 */
namespace DordaVio.Toolbox.Integration.Native { 
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using DordaVio.DataAnalysis;
    

    /// <summary>
    /// The base interface's methods are redeclared first, so the additions follow them in order.
    /// </summary>
    [ComImport()]
    [Guid("FB4DCB6F-E95D-4a72-9215-62DDD1E8AD22")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxChannelPropertyFactoryNotifications2 : ITbxChannelPropertyFactoryNotifications
    {
        [PreserveSig]
        new uint PropertySetAdded([In, MarshalAs(UnmanagedType.BStr)] string strKey);

        #region Additions
        [PreserveSig]
        uint DataChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactoryKey);

        /// <summary>
        /// The answer comes back through rmvoptResult, marshalled as a 4-byte unsigned value.
        /// </summary>
        [PreserveSig]
        uint QueryRemove([In, MarshalAs(UnmanagedType.BStr)] string strKey, [Out, MarshalAs(UnmanagedType.U4)] out RemoveOption rmvoptResult);

        [PreserveSig]
        uint PropertySetRemoved([In, MarshalAs(UnmanagedType.BStr)] string strKey);
        #endregion
    }
}
