/*
 * Declares three versions of a COM control interface, each building on the one before. The first
 * links the control to an ADM and a task, lists configuration pages and channels, and supplies a
 * channel property factory. The second adds event properties and displayed events, and the third
 * adds a group factory. .NET does not place a base COM interface's methods in a derived
 * interface's vtable, so each derived version redeclares every earlier method with new, in the
 * same order, before its own additions. Changing that order in any version shifts every later slot
 * and calls the wrong native method.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3B55BB3C-B488-486a-88ED-3BD4B37CDE86")]
    internal interface ITbxControl
    {
        [PreserveSig]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [PreserveSig]
        uint put_ADM([MarshalAs(UnmanagedType.Interface), In] ITbxADM adm);
        [PreserveSig]
        uint get_Task([MarshalAs(UnmanagedType.Interface)] out ITbxTask task);
        /// <summary>
        /// The task is chosen by a 32-bit index but read back as an ITbxTask object through
        /// get_Task.
        /// </summary>
        [PreserveSig]
        uint put_TaskIndex([MarshalAs(UnmanagedType.I4), In] int nTask);
        /// <summary>
        /// Configuration pages, displayed channels and active channels all come back as
        /// ITbxDataNames collections.
        /// </summary>
        [PreserveSig]
        uint get_ConfigurationPages([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames pages);
        [PreserveSig]
        uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
        [PreserveSig]
        uint get_DisplayedChannels([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames channels);
        [PreserveSig]
        uint get_ActiveChannels([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames channels);
    }

    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("C0E859D7-E213-461b-A4AC-C27E8E279F3C")]
    internal interface ITbxControl2 : ITbxControl
    {
        /// <summary>
        /// These eight redeclarations fill slots 3 to 10, exactly as in ITbxControl, so base calls
        /// made through an ITbxControl2 pointer reach the same native methods.
        /// </summary>
        [PreserveSig]
        new uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [PreserveSig]
        new uint put_ADM([MarshalAs(UnmanagedType.Interface), In] ITbxADM adm);
        [PreserveSig]
        new uint get_Task([MarshalAs(UnmanagedType.Interface)] out ITbxTask task);
        [PreserveSig]
        new uint put_TaskIndex([MarshalAs(UnmanagedType.I4), In] int nTask);
        [PreserveSig]
        new uint get_ConfigurationPages([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames pages);
        [PreserveSig]
        new uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
        [PreserveSig]
        new uint get_DisplayedChannels([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames channels);
        [PreserveSig]
        new uint get_ActiveChannels([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames channels);
        /// <summary>
        /// This is the first method this version adds, at slot 11, after IUnknown's three slots and
        /// the eight inherited methods.
        /// </summary>
        [PreserveSig]
        uint get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
        [PreserveSig]
        uint get_DisplayedEvents([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames events);
    }

    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7422FFD7-4AAB-4E3D-82DA-3DA0A23E744B")]
    internal interface ITbxControl3 : ITbxControl2, ITbxControl
    {
        /// <summary>
        /// All ten ITbxControl2 methods are repeated here in the same order, filling slots 3 to 12,
        /// so get_GroupFactory falls at slot 13.
        /// </summary>
        [PreserveSig]
        new uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [PreserveSig]
        new uint put_ADM([MarshalAs(UnmanagedType.Interface), In] ITbxADM adm);
        [PreserveSig]
        new uint get_Task([MarshalAs(UnmanagedType.Interface)] out ITbxTask task);
        [PreserveSig]
        new uint put_TaskIndex([MarshalAs(UnmanagedType.I4), In] int nTask);
        [PreserveSig]
        new uint get_ConfigurationPages([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames pages);
        [PreserveSig]
        new uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
        [PreserveSig]
        new uint get_DisplayedChannels([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames channels);
        [PreserveSig]
        new uint get_ActiveChannels([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames channels);
        [PreserveSig]
        new uint get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
        [PreserveSig]
        new uint get_DisplayedEvents([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames events);
        /// <summary>
        /// Returns the group factory typed as ITbxGroupFactory3; as with every call here, check the
        /// HRESULT before using the out value.
        /// </summary>
        [PreserveSig]
        uint get_GroupFactory([MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory3 groupFactory);
    }
}
