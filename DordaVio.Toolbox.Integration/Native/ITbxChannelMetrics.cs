/*
 * Declares a COM interface for reading and writing the per-metric display and output settings of a
 * channel, plus a few settings of the channel itself. Most members come in get_/put_ pairs whose
 * first parameter is a ChannelMetricType that chooses which metric the setting belongs to. The
 * members from get_AvailableChannels onward take no metric type. Every method keeps PreserveSig,
 * so the native HRESULT is returned as a uint and out values are only meaningful when it reports
 * success. Slot order follows declaration order, so members must not be reordered or removed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
	/// ITbxChannelMetrics
	/// </summary>
	[ComImport][ComVisible(true), Guid("AA872BFC-2BB9-4CD0-9E5C-F1ECC1C89FF0")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxChannelMetrics
	{
		/// <summary>
		/// Strings cross as BSTRs. For a put_ argument the marshaler allocates one and frees it
		/// after the call; for a get_ result it copies the BSTR into a managed string and frees the
		/// native one.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_Name( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.BStr )] out string strMetricName);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_Name( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.BStr )] string strMetricName);
		/// <summary>
		/// VariantBool marshals as the 16-bit VARIANT_BOOL, where true is -1 and false is 0, not as
		/// a 4-byte Win32 BOOL. Changing this MarshalAs would misread the value.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_Enabled( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.VariantBool )] out bool bEnabled);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_Enabled( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.VariantBool )] bool bEnabled);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_AutoScale( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.VariantBool )] out bool bAutoscale);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_AutoScale( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.VariantBool )] bool bAutoscale);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_DisplayMinimum( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.R8 )] out double dMinimum);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_DisplayMinimum( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.R8 )] double dMinimum);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_DisplayMaximum( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.R8 )] out double dMaximum);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_DisplayMaximum( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.R8 )] double dMaximum);
		/// <summary>
		/// Unit carries no MarshalAs attribute, so it uses its type's default marshaling; the same
		/// holds for ChannelMetricRegionMode and Quantity below.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_Unit( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  out Unit unit );
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_Unit( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In] Unit unit );
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_DecimalPlaces( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.I4 )] out int nDecimalPlaces);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_DecimalPlaces( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.I4 )] int nDecimalPlaces);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_InputChannel( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.BStr )] out string strChannelKey);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_InputChannel( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.BStr )] string strChannelKey);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_OutputEnabled( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.VariantBool )] out bool bEnabled);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_OutputEnabled( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.VariantBool )] bool bEnabled);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_CalcRegion( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  out DordaVio.DataAnalysis.ChannelMetricRegionMode regionMode);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_CalcRegion( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In]  DordaVio.DataAnalysis.ChannelMetricRegionMode regionMode);
		/// <summary>
		/// Colours are passed as a plain unsigned 32-bit integer, so the caller converts to and
		/// from any managed colour type.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_OutputColor( [In] DordaVio.DataAnalysis.ChannelMetricType metricType,  [MarshalAs( UnmanagedType.U4)] out uint color);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_OutputColor( [In] DordaVio.DataAnalysis.ChannelMetricType metricType, [In, MarshalAs( UnmanagedType.U4)] uint color);
		/// <summary>
		/// The available-channel list is not keyed by metric type. It is passed as a native
		/// interface pointer that the runtime wraps, and put_AvailableChannels hands the same kind
		/// of object back.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_AvailableChannels( [ MarshalAs( UnmanagedType.Interface ) ] out ITbxDataNames names);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_AvailableChannels( [ In, MarshalAs( UnmanagedType.Interface ) ] ITbxDataNames names);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_ChannelName( [MarshalAs( UnmanagedType.BStr )] out string strMetricName);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_ChannelName( [In, MarshalAs( UnmanagedType.BStr )] string strMetricName);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_ChannelQuantity( out Quantity quantity );
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_ChannelQuantity( [In]  Quantity quantity );
		/// <summary>
		/// put_ChannelUnit and put_ChannelColor have only a setter in this interface; no matching
		/// getter slot is declared.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_ChannelUnit( [In] Unit unit );
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_ChannelUserUnit( [MarshalAs( UnmanagedType.BStr )] out string strUserUnit );
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_ChannelUserUnit(  [In, MarshalAs( UnmanagedType.BStr )] string strUserUnit );
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint put_ChannelColor( [In,MarshalAs( UnmanagedType.U4)] uint color);
	}
}
