using System;
using System.Linq;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
namespace DordaVio.Toolbox.Integration.Native
{
    #region Automation Data Model
#if ADM_DELTA_INTERFACES
    // ITbxADM..ITbxADM5 stand twice: these copies declare only each version's additions, while
    // TbxADM_2_.cs (ITbxADM) and ITbxADM2.cs..ITbxADM5.cs restate the whole vtable as COM needs;
    // those are built, these stay out.
    /// <summary>
    /// Provides access to the ADM data model used to communicate data from all analysis 
    /// sources (and toolbox tasks) to toolbox output channels.
    /// </summary>
    [ComImport,
    Guid("F805470E-6707-4fb8-AB88-C59D1452F89A"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM
    {
        /// <summary>
        /// Gets common channels helper object
        /// </summary>
        /// <param name="commonChannels">A ITbxCommonChannels that represents the common channels object.</param>
        UInt32 get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);
    }

    /// <summary>
    /// The Guid is the IID passed to QueryInterface. It must match the host's interface exactly, or
    /// the cast from the host object fails with E_NOINTERFACE.
    /// </summary>
    [ComImport,
    Guid("4B8B1752-5A8B-4061-B1D9-0C3790ADB11E"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM2 : ITbxADM
    {
        /// <summary>
        /// Members taking an out interface hand back a runtime callable wrapper. The host object
        /// stays alive until that wrapper is released.
        /// </summary>
        UInt32 get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);
        UInt32 put_CircuitMapData(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData);
        UInt32 get_GlobalConstants(
            [MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);
        UInt32 get_GroupFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);
        UInt32 put_GroupFactory(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory);
        UInt32 get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)]
            out ITbxRealTimeSettings realTimeSettings);
        UInt32 get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);
        /// <summary>
        /// The CLSID is passed by reference because the native signature takes a pointer to a GUID.
        /// The caller's Guid is not changed.
        /// </summary>
        UInt32 QuickPublishDataFactory([In] ref Guid clsidFactory);
        UInt32 QuickRevokeDataFactory([In] ref Guid clsidFactory); 
        /// <summary>
        /// BStr marshalling allocates a BSTR for the call and frees it afterwards. A null string
        /// arrives as a null BSTR.
        /// </summary>
        UInt32 PublishDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
        UInt32 RevokeDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId); 
        /// <summary>
        /// Refresh and Terminate take no arguments, so their only result is the returned status
        /// code.
        /// </summary>
        UInt32 Refresh();
        UInt32 Terminate();
        /// <summary>
        /// The marshaller converts the returned BSTR to a managed string and frees the native copy,
        /// so the caller owns no native memory.
        /// </summary>
        UInt32 get_CaptionFormat(
            [MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);
        UInt32 put_CaptionFormat(
            [In, MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);
        UInt32 get_TimeFormat(out TimeFormat timeFormat);
        UInt32 put_TimeFormat([In] TimeFormat timeFormat);
    }
    
    /// <summary>
    /// The new IID lets the host tell this version apart from ITbxADM2. Code that needs
    /// get_Priorities must query for this interface and handle its absence.
    /// </summary>
    [ComImport,
    Guid("13803424-928D-4ad3-B835-255830B5B51F"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM3 : ITbxADM2
    {
        UInt32 get_Priorities(
            [MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);
    }

    [ComImport,
    Guid("D4B98561-AB5C-4c55-A243-F4490E459B06"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM4 : ITbxADM3
    {
        /// <summary>
        /// SortOrder and OutingSortField are marshalled as their underlying integer values. The
        /// enum members must stay numerically equal to the host's definitions.
        /// </summary>
        UInt32 put_OutingSortOrder([In] SortOrder sortOrder);
        UInt32 get_OutingSortOrder(out SortOrder sortOrder);
        UInt32 put_OutingSortField(
            [In] OutingSortField sortField);
        UInt32 get_OutingSortField(out OutingSortField sortField);
        UInt32 get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
        UInt32 put_EventPropertyFactory(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory);
    }

    [ComImport,
    Guid("514D9454-636A-4C91-94A5-1D2B751EC180"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM5 : ITbxADM4
    {
        /// <summary>
        /// Precision travels as a signed 16-bit value, so values outside Int16 range cannot be
        /// expressed. For example, 70000 cannot be passed.
        /// </summary>
        UInt32 get_TimePrecision(
            [MarshalAs(UnmanagedType.I2)] out Int16 nPrecision);
        UInt32 put_TimePrecision([In,
            MarshalAs(UnmanagedType.I2)] Int16 nPrecision);
        UInt32 get_PerformanceFormat(out PerformanceFormat performanceFormat);
        UInt32 put_PerformanceFormat([In] PerformanceFormat performanceFormat);
        UInt32 get_SpeedUnit(out Unit speedUnit);
        UInt32 put_SpeedUnit([In] Unit speedUnit);
        UInt32 get_SpeedPrecision(
            [MarshalAs(UnmanagedType.I2)] out Int16 nPrecision);
        UInt32 put_SpeedPrecision([In,
            MarshalAs(UnmanagedType.I2)] Int16 nPrecision);
    }

#endif
    /// <summary>
    /// Each member declared here becomes a vtable slot in declaration order after IUnknown, and
    /// base members are not inherited into the COM layout. That is why every earlier member is
    /// restated with new. Reordering, adding or removing a declaration here shifts every later slot
    /// and calls the wrong native method.
    /// </summary>
    [ComImport,
    ComVisible(true),
    Guid("245A8CEA-AC9F-440f-83CC-5BB023AB037B"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM6 : ITbxADM5
    {
        /// <summary>
        /// PreserveSig hands the raw HRESULT back as UInt32 instead of throwing a COMException.
        /// Every caller must test the value itself, because a failing call leaves the out argument
        /// unset or null.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_ChannelPropertyFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 put_ChannelPropertyFactory(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactory);
        /// <summary>
        /// This restatement keeps the slot position this interface needs. Its place among the
        /// members comes from the native layout, not from the order in ITbxADM2.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_CircuitMapData(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData);
        /// <summary>
        /// get_CommonChannels is restated here because ITbxADM6 does not pick up ITbxADM's slot
        /// through inheritance.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_GlobalConstants(
            [MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_GroupFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_GroupFactory(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)]
            out ITbxRealTimeSettings realTimeSettings);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 QuickPublishDataFactory([In] ref Guid clsidFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 QuickRevokeDataFactory([In] ref Guid clsidFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 PublishDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 RevokeDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 Refresh();
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 Terminate();
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_CaptionFormat(
            [MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_CaptionFormat(
            [In, MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_TimeFormat(out TimeFormat timeFormat);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_TimeFormat([In] TimeFormat timeFormat);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_Priorities(
            [MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_OutingSortOrder([In] SortOrder sortOrder);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_OutingSortOrder(out SortOrder sortOrder);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_OutingSortField(
            [In] OutingSortField sortField);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_OutingSortField(out OutingSortField sortField);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_EventPropertyFactory(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_TimePrecision(
            [MarshalAs(UnmanagedType.I2)] out Int16 nPrecision);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_TimePrecision([In,
            MarshalAs(UnmanagedType.I2)] Int16 nPrecision);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_PerformanceFormat(out PerformanceFormat performanceFormat);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_PerformanceFormat([In] PerformanceFormat performanceFormat);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_SpeedUnit(out Unit speedUnit);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_SpeedUnit([In] Unit speedUnit);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 get_SpeedPrecision(
            [MarshalAs(UnmanagedType.I2)] out Int16 nPrecision);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new UInt32 put_SpeedPrecision([In,
            MarshalAs(UnmanagedType.I2)] Int16 nPrecision);
        /// <summary>
        /// get_Favourites and get_ColourTable are new to ITbxADM6 and come after all the restated
        /// members. Keep them last unless the native interface changes.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Favourites([MarshalAs(UnmanagedType.Interface)]
            out ITbxFavorites favourites);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_ColourTable([MarshalAs(UnmanagedType.Interface)]
             out ITbxColourTable ColourTable);
    }
    #endregion
}
