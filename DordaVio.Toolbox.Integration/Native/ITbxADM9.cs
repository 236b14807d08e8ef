/*
 * Declares a COM interface that managed code uses to call a native toolbox object through
 * IUnknown-based vtable calls. It extends ITbxADM8 and adds get_/put_ pairs for factories, caption
 * and time formats, outing sort settings, precisions, speed unit and slow-lap filter settings. It
 * also adds publish and revoke calls for data factories, plus Refresh and Terminate. Every method
 * returns the native HRESULT as a uint, so callers check that number for success or failure
 * instead of catching exceptions.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{

    /// <summary>
    /// ComImport with InterfaceIsIUnknown makes the runtime call these members by vtable slot in
    /// declaration order. Inserting, removing or reordering a member shifts every later slot, and
    /// calls would then reach the wrong native method. The Guid must equal the native interface
    /// IID, or casting a native object to this interface fails.
    /// </summary>
    [ComImport,
    ComVisible(true),
    Guid("2995647C-FB6C-4DF2-A114-D5BB71CD8DA6"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxADM9 : ITbxADM8
    {
        /// <summary>
        /// PreserveSig keeps the raw HRESULT as the return value rather than turning a failure into
        /// an exception. The interface pointer comes back through the out parameter and is wrapped
        /// in a runtime callable wrapper.
        /// </summary>
        [PreserveSig]
        uint get_ChannelPropertyFactory([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxChannelPropertyFactory channelPropertyFactory);

        [PreserveSig]
        uint put_ChannelPropertyFactory([In, MarshalAs(UnmanagedType.Interface)] 
		  ITbxChannelPropertyFactory channelPropertyFactory);

        [PreserveSig]
        uint get_CircuitMapData([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxCircuitMapData mapData);

        [PreserveSig]
        uint put_CircuitMapData([In, MarshalAs(UnmanagedType.Interface)] 
   ITbxCircuitMapData mapData);

        [PreserveSig]
        uint get_CommonChannels([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxCommonChannels commonChannels);

        [PreserveSig]
        uint get_GlobalConstants([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxConstantFactory constantFactory);

        [PreserveSig]
        uint get_GroupFactory([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxGroupFactory groupFactory);

        [PreserveSig]
        uint put_GroupFactory([In, MarshalAs(UnmanagedType.Interface)] 
   ITbxGroupFactory groupFactory);

        [PreserveSig]
        uint get_RealTimeSettings([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxRealTimeSettings realTimeSettings);

        [PreserveSig]
        uint get_Tasks([Out, MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);

        /// <summary>
        /// A ref Guid marshals as a pointer to the caller's 16-byte GUID, so this pair names the
        /// factory by class id. PublishDataFactory and RevokeDataFactory name it by a ProgID string
        /// instead.
        /// </summary>
        [PreserveSig]
        uint QuickPublishDataFactory([In] ref Guid clsidFactory);

        [PreserveSig]
        uint QuickRevokeDataFactory([In] ref Guid clsidFactory);

        /// <summary>
        /// For an in BStr, the marshaller allocates a BSTR from the managed string for the duration
        /// of the call and frees it afterwards.
        /// </summary>
        [PreserveSig]
        uint PublishDataFactory([In, MarshalAs(UnmanagedType.BStr)] 
   string strFactoryProgId);

        [PreserveSig]
        uint RevokeDataFactory([In, MarshalAs(UnmanagedType.BStr)] 
   string strFactoryProgId);

        [PreserveSig]
        uint Refresh();

        [PreserveSig]
        uint Terminate();

        /// <summary>
        /// For an out BStr, the marshaller copies the returned BSTR into a managed string and
        /// releases the native copy.
        /// </summary>
        [PreserveSig]
        uint get_CaptionFormat([Out, MarshalAs(UnmanagedType.BStr)] 
     out string strCaptionFormat);

        [PreserveSig]
        uint put_CaptionFormat([In, MarshalAs(UnmanagedType.BStr)] 
      string strCaptionFormat);

        /// <summary>
        /// An enum without MarshalAs crosses as its underlying integer, so each managed enum value
        /// has to equal its native counterpart.
        /// </summary>
        [PreserveSig]
        uint get_TimeFormat(out TimeFormat timeFormat);

        [PreserveSig]
        uint put_TimeFormat(TimeFormat timeFormat);

        [PreserveSig]
        uint get_Priorities([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxPriorities priorites);

        [PreserveSig]
        uint put_OutingSortOrder(SortOrder sortOrder);

        [PreserveSig]
        uint get_OutingSortOrder(out SortOrder sortOrder);

        [PreserveSig]
        uint put_OutingSortField(OutingSortField sortField);

        [PreserveSig]
        uint get_OutingSortField(out OutingSortField sortField);

        [PreserveSig]
        uint get_EventPropertyFactory([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxEventPropertyFactory eventPropertyFactory);

        [PreserveSig]
        uint put_EventPropertyFactory([In, MarshalAs(UnmanagedType.Interface)] 
		  ITbxEventPropertyFactory eventPropertyFactory);

        /// <summary>
        /// I2 is a 16-bit signed integer, so precision values are limited to the range -32768 to
        /// 32767.
        /// </summary>
        [PreserveSig]
        uint get_TimePrecision([Out, MarshalAs(UnmanagedType.I2)] out short nPrecision);

        [PreserveSig]
        uint put_TimePrecision([In, MarshalAs(UnmanagedType.I2)] 
      short nPrecision);

        [PreserveSig]
        uint get_PerformanceFormat(out PerformanceFormat performanceFormat);

        [PreserveSig]
        uint put_PerformanceFormat(PerformanceFormat performanceFormat);

        [PreserveSig]
        uint get_SpeedUnit(out Unit speedUnit);

        [PreserveSig]
        uint put_SpeedUnit(Unit speedUnit);

        [PreserveSig]
        uint get_SpeedPrecision([Out, MarshalAs(UnmanagedType.I2)] out short nPrecision);

        [PreserveSig]
        uint put_SpeedPrecision([In, MarshalAs(UnmanagedType.I2)] 
      short nPrecision);

        [PreserveSig]
        uint get_Favourites([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxFavorites favourites);
        
        [PreserveSig]
        uint get_ColourTable([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxColourTable ColourTable);

        /// <summary>
        /// VariantBool maps to VARIANT_BOOL, where true crosses as -1 and false as 0, rather than
        /// to the default 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig]
        uint get_UseDataSelectionNameInCaption
		  ([Out, MarshalAs(UnmanagedType.VariantBool)] out bool useName);

        [PreserveSig]
        uint put_UseDataSelectionNameInCaption
		  ([In, MarshalAs(UnmanagedType.VariantBool)] bool useName);

        [PreserveSig]
        uint get_DataSelectionNameInitialization
		  (out DataSelectionNameInitialization initializationSetting);

        [PreserveSig]
        uint put_DataSelectionNameInitialization
		  (DataSelectionNameInitialization initializationSetting);

		[PreserveSig]
		uint get_QuantityToColorMapping([Out, MarshalAs(UnmanagedType.Interface)]
		  out ITbxQuantityToColorMapping mapping);

		[PreserveSig]
		uint get_SlowLapFilterEnabled([Out, MarshalAs(UnmanagedType.VariantBool)]
		  out bool bSlowLapEnabled);

		[PreserveSig]
		uint put_SlowLapFilterEnabled([In, MarshalAs(UnmanagedType.VariantBool)] 
		  bool bSlowLapEnabled);

		[PreserveSig]
		uint get_SlowLapMode(out SlowLapMode slowLapMode);

		[PreserveSig]
		uint put_SlowLapMode(SlowLapMode slowLapMode);

		/// <summary>
		/// I8 carries the full 64-bit value, so the time is not truncated across the call.
		/// </summary>
		[PreserveSig]
		uint get_SlowLapMaximumTime([Out, MarshalAs(UnmanagedType.I8)] out long nTime);

		[PreserveSig]
		uint put_SlowLapMaximumTime([In, MarshalAs(UnmanagedType.I8)] long nTime);

		/// <summary>
		/// R8 passes the double as an 8-byte IEEE floating-point value, in both directions.
		/// </summary>
		[PreserveSig]
		uint get_SlowLapTimeProportion([Out, MarshalAs(UnmanagedType.R8)] out double dProportion);

		[PreserveSig]
		uint put_SlowLapTimeProportion([In, MarshalAs(UnmanagedType.R8)] double dProportion);

		[PreserveSig]
		uint get_SlowLapAverageSpeed([Out, MarshalAs(UnmanagedType.R8)] out double dSpeed);

		[PreserveSig]
		uint put_SlowLapAverageSpeed([In, MarshalAs(UnmanagedType.R8)] double dSpeed);

		[PreserveSig]
		uint get_SlowLapSpeedProportion([Out, MarshalAs(UnmanagedType.R8)] out double dProportion);

		[PreserveSig]
		uint put_SlowLapSpeedProportion([In, MarshalAs(UnmanagedType.R8)] double dProportion);

		/// <summary>
		/// Both export getters return the same ITbxObjectNodeCommand type, but each has its own
		/// vtable slot.
		/// </summary>
		[PreserveSig]
		uint get_ExportEngineCommands([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxObjectNodeCommand objectNode);

		[PreserveSig]
		uint get_ExportEngineDataSelectionCommands([Out, MarshalAs(UnmanagedType.Interface)] 
  out ITbxObjectNodeCommand objectNode);
  }
}
