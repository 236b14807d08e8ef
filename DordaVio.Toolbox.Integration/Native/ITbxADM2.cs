/*
 * Declares the COM call layout that managed code uses to drive a native toolbox object through the
 * interface with the GUID below. Getters hand back sub-objects or values through out parameters,
 * and putters replace them. The remaining calls publish or revoke data factories by class id or
 * ProgID and refresh or terminate the object. Because the interface is ComImport and
 * IUnknown-based, the runtime builds its slots only from its own declared members, in order, after
 * the three IUnknown slots. The declaration order is therefore part of the binary contract with
 * the native side.
 */
using DordaVio.DataAnalysis;
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Integration interface for ToolboxADM.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0B4609AD-E16A-49df-8305-C65BE59764F0")]
    [ComImport()]
    internal interface ITbxADM2 : ITbxADM
    {
        /// <summary>
        /// With PreserveSig every call returns the raw HRESULT instead of throwing. Read as UInt32,
        /// zero is success and any value of 0x80000000 or above has the failure bit set, so a test
        /// such as result &lt; 0 cannot be used on these results.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_ChannelPropertyFactory([In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_CircuitMapData([In, MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_GlobalConstants([MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_GroupFactory([MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_GroupFactory([In, MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);

        /// <summary>
        /// The class id is passed by reference, so the native side receives a pointer to the
        /// caller's Guid rather than a copy of its 16 bytes.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 QuickPublishDataFactory([In] ref Guid clsidFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 QuickRevokeDataFactory([In] ref Guid clsidFactory);

        /// <summary>
        /// The ProgID is marshaled as a BSTR that lives only for the call; by the COM in-parameter
        /// rule the native side reads it but does not free it.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 PublishDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 RevokeDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Refresh();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 Terminate();

        /// <summary>
        /// For an out BSTR the marshaler turns the returned BSTR into a managed string and frees
        /// the native buffer, so callers only ever see the string.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_CaptionFormat([MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_CaptionFormat([In, MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_TimeFormat(out TimeFormat timeFormat);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_TimeFormat([In] TimeFormat timeFormat);
    }
}
