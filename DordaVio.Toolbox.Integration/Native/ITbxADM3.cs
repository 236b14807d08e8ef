/*
 * Extends the toolbox contract with priorities, outing sort order and sort field, an event
 * property factory and a time precision setting, under its own IID. Managed code reaches it by
 * casting the runtime callable wrapper to this type, which queries the native object for that IID.
 * The runtime builds a ComImport interface's slots only from the members it declares itself, so
 * every ITbxADM2 member is repeated first in its original order and the new members follow. The
 * inherited C# interfaces give callers those methods but do not shape this interface's slot
 * layout.
 */
using DordaVio.DataAnalysis;
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("62041EFB-C614-4ac8-97B9-DA48E7231E46")]
    [ComImport()]
    internal interface ITbxADM3 : ITbxADM2, ITbxADM
    {
        /// <summary>
        /// Repeated from ITbxADM2 with the same signatures and order so these slots line up with
        /// the native object's. Changing a signature or moving a member shifts every later slot and
        /// sends calls to the wrong native method.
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

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 QuickPublishDataFactory([In] ref Guid clsidFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 QuickRevokeDataFactory([In] ref Guid clsidFactory);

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

        /// <summary>
        /// First member beyond the ITbxADM2 list. Any further members have to be appended after the
        /// last one so that existing slot positions keep their meaning.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Priorities([MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);

        /// <summary>
        /// The sort order and sort field are passed as enum values. Each is marshaled with the size
        /// of its underlying type, which has to match the native parameter.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_OutingSortOrder([In] SortOrder sortOrder);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_OutingSortOrder(out SortOrder sortOrder);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_OutingSortField([In] OutingSortField sortField);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_OutingSortField(out OutingSortField sortField);

        /// <summary>
        /// As with the channel property factory, get returns an interface pointer that the
        /// marshaler wraps for managed use, and put hands the given object to the native side as an
        /// interface pointer.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_EventPropertyFactory([In, MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory);

        /// <summary>
        /// Precision travels as a 16-bit signed value, so only -32768 to 32767 can be read or set.
        /// A wider managed value must be narrowed before calling put_TimePrecision.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_TimePrecision([MarshalAs(UnmanagedType.I2)] out Int16 nPrecision);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_TimePrecision([In, MarshalAs(UnmanagedType.I2)] Int16 nPrecision);
    }
}
