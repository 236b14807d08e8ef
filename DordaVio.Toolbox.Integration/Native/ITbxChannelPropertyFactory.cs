/*
 * Declares the IUnknown-based COM contract through which managed code reaches a native channel
 * property factory. Each method hands back its raw HRESULT as an unsigned 32-bit value and returns
 * any result through an out parameter. Strings cross as BSTRs, booleans as VARIANT_BOOL and the
 * Quantity enum as a 32-bit unsigned value, so callers must test the returned code before using an
 * out value.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The runtime assigns vtable slots in declaration order after the three IUnknown slots, so
    /// reordering, inserting or removing a member makes every later call reach the wrong native
    /// function.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("B155A1B5-FA76-46b4-998F-E897EACC7B4B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxChannelPropertyFactory {
        /// <summary>
        /// PreserveSig keeps a failing HRESULT from becoming an exception; a value with its high
        /// bit set means failure.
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
        
        /// <summary>
        /// The suggestions arrive as a SAFEARRAY of BSTR and are converted into a managed string
        /// array.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SuggestQuantifiedName(
            [In, MarshalAs(UnmanagedType.BStr)] string strUserName,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] aSuggestions);
    }
}
