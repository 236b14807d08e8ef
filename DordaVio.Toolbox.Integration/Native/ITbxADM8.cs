/*
 * Declares a COM interop contract through which managed code drives a native component. Through it
 * the caller reads and replaces the component's factory, map and formatting objects, publishes or
 * revokes data factories by class identifier or ProgID, and triggers refresh and termination. Each
 * method returns the raw HRESULT instead of throwing, and object results come back through out
 * parameters as COM interface pointers.
 */
namespace DordaVio.Toolbox.Integration.Native {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using DordaVio.DataAnalysis;

  /// <summary>
  /// The runtime lays out this IUnknown-based interface from its own declared members, placed after
  /// the three IUnknown slots. So the order of the members below fixes each vtable slot, and
  /// inserting, removing or reordering one sends calls to the wrong native method. Casting to this
  /// interface queries for the GUID given here, so it must match the native interface.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [ComVisible(true)]
  [Guid("0CF07CBB-E962-4E65-A791-0141EFBC0FC3")]
  internal interface ITbxADM8 :
    ITbxADM7,
    ITbxADM6,
    ITbxADM5,
    ITbxADM4,
    ITbxADM3,
    ITbxADM2,
    ITbxADM {
    /// <summary>
    /// With PreserveSig the HRESULT is returned as an unsigned value. Success codes such as 0 stay
    /// below 0x80000000, and failures have the top bit set. A failed call raises no exception, so
    /// callers check the result before using the out value.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);

    /// <summary>
    /// [In] marks the interface pointer as input only, so nothing is marshaled back to the caller.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_ChannelPropertyFactory([In] [MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactory);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_CircuitMapData([In] [MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_GlobalConstants([MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_GroupFactory([MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_GroupFactory([In] [MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);

    /// <summary>
    /// COM passes GUIDs as pointers, so the class identifier goes by reference. [In] stops the
    /// marshaler from copying the value back, so the caller's Guid stays unchanged.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint QuickPublishDataFactory([In] ref Guid clsidFactory);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint QuickRevokeDataFactory([In] ref Guid clsidFactory);

    /// <summary>
    /// This ProgID form of publish and revoke marshals the string as a BSTR for the duration of the
    /// call.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint PublishDataFactory([In] [MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint RevokeDataFactory([In] [MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);

    /// <summary>
    /// Refresh and Terminate take no arguments and report the outcome only through the returned
    /// HRESULT.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint Refresh();

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint Terminate();

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_CaptionFormat([MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_CaptionFormat([In] [MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_TimeFormat(out TimeFormat timeFormat);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_TimeFormat([In] TimeFormat timeFormat);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_Priorities([MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_OutingSortOrder([In] SortOrder sortOrder);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_OutingSortOrder(out SortOrder sortOrder);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_OutingSortField([In] OutingSortField sortField);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_OutingSortField(out OutingSortField sortField);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_EventPropertyFactory([In] [MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory);

    /// <summary>
    /// I2 carries the precision as a 16-bit signed value, so it is limited to -32768 to 32767.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_TimePrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_TimePrecision([In] [MarshalAs(UnmanagedType.I2)] short nPrecision);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_PerformanceFormat(out PerformanceFormat performanceFormat);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_PerformanceFormat([In] PerformanceFormat performanceFormat);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_SpeedUnit(out Unit speedUnit);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_SpeedUnit([In] Unit speedUnit);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_SpeedPrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_SpeedPrecision([In] [MarshalAs(UnmanagedType.I2)] short nPrecision);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_Favourites([MarshalAs(UnmanagedType.Interface)] out ITbxFavorites favourites);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_ColourTable([MarshalAs(UnmanagedType.Interface)] out ITbxColourTable ColourTable);

    /// <summary>
    /// VariantBool marshals the flag as a 16-bit VARIANT_BOOL, where true is -1 and false is 0,
    /// rather than the default 4-byte BOOL.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_UseDataSelectionNameInCaption([MarshalAs(UnmanagedType.VariantBool)] out bool useName);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_UseDataSelectionNameInCaption([In] [MarshalAs(UnmanagedType.VariantBool)] bool useName);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_DataSelectionNameInitialization(out DataSelectionNameInitialization initializationSetting);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint put_DataSelectionNameInitialization([In] DataSelectionNameInitialization initializationSetting);

    /// <summary>
    /// This last declared member holds the final vtable slot, so new members go after it to keep
    /// earlier slots in place.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.U4)]
    uint get_QuantityToColorMapping([MarshalAs(UnmanagedType.Interface)] out ITbxQuantityToColorMapping mapping);
  }
}
