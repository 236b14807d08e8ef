/*
 * Exposes a native channel metrics object as a read-only dictionary with one
 * ChannelMetricProperties entry per ChannelMetricType value. The dictionary is rebuilt from native
 * getters on every read of Properties. Each field is copied only when its native getter succeeds,
 * so a failed read leaves that field at its default. Dispose releases the native COM object, then
 * runs the base cleanup.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Drawing;
using Color=System.Drawing.Color;

namespace DordaVio.Toolbox.Integration
{
public sealed class TbxChannelMetrics : ChannelMetrics
{
	private	ITbxChannelMetrics	m_nativeChannelMetrics;

	internal TbxChannelMetrics(ITbxChannelMetrics nativeChannelMetrics)
	{
		m_nativeChannelMetrics = nativeChannelMetrics;
	}

	/// <summary>
	/// The release sits in try so that base.Dispose still runs if it throws. The finalizer path
	/// also releases.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		try
		{
			if(m_nativeChannelMetrics != null)
			{
				using (new PreventReentrancy())
				{
					if(Marshal.IsComObject(m_nativeChannelMetrics))
						Marshal.ReleaseComObject(m_nativeChannelMetrics);
				}
			}
			m_nativeChannelMetrics = null;
		}
		finally
		{
			base.Dispose(disposing);
		}
	}

	~TbxChannelMetrics()
	{
		Dispose(false);
	}

	public override ReadOnlyDictionary<ChannelMetricType, ChannelMetricProperties> Properties
	{
		get
		{
			// Null once disposed.
			ReadOnlyDictionary<ChannelMetricType, ChannelMetricProperties> properties = null;
			if(m_nativeChannelMetrics != null)
			{
				Dictionary<ChannelMetricType, ChannelMetricProperties> aProperties = new Dictionary<ChannelMetricType, ChannelMetricProperties>();
				// One entry per enum value, in the order Enum.GetValues yields them. Nothing is
				// cached, so each read makes eleven native calls per metric type.
				foreach(ChannelMetricType channelMetricType in Enum.GetValues(typeof(ChannelMetricType)))
				{
					ChannelMetricProperties props = new ChannelMetricProperties();
					string name;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_Name(channelMetricType, out name)))
					{
						props.Name = name;
					}
					bool enabled;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_Enabled(channelMetricType, out enabled)))
					{
						props.Enabled = enabled;
					}
					bool autoScale;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_AutoScale(channelMetricType, out autoScale)))
					{
						props.Autoscale = autoScale;
					}
					double displayMinimum;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_DisplayMinimum(channelMetricType, out displayMinimum)))
					{
						props.DisplayMinimum = displayMinimum;
					}
					double displayMaximum;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_DisplayMaximum(channelMetricType, out displayMaximum)))
					{
						props.DisplayMaximum = displayMaximum;
					}
					Unit nativeUnit;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_Unit(channelMetricType, out nativeUnit)))
					{
						props.Units = nativeUnit;
					}
					int decimalPlaces;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_DecimalPlaces(channelMetricType, out decimalPlaces)))
					{
						props.DecimalPlaces = decimalPlaces;
					}
					string inputChannel;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_InputChannel(channelMetricType, out inputChannel)))
					{
						props.InputChannelKey = inputChannel;
					}
					bool outputEnabled;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_OutputEnabled(channelMetricType, out outputEnabled)))
					{
						props.OutputChannelEnabled = outputEnabled;
					}
					ChannelMetricRegionMode regionMode;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_CalcRegion(channelMetricType, out regionMode)))
					{
						props.RegionMode = regionMode;
					}
					uint color;
					if(HResults.Succeeded(m_nativeChannelMetrics.get_OutputColor(channelMetricType, out color)))
					{
						// The native color is an OLE color held as a uint and cast to int for
						// ColorTranslator.FromOle, which takes red from the lowest byte. In an
						// unchecked context the cast keeps the bit pattern.
						Color clr = ColorTranslator.FromOle((int) color);
						props.Color = clr;
					}
					aProperties.Add(channelMetricType, props);
				}
				// Wrapped read-only so callers cannot add or remove entries in the returned set.
				properties = new ReadOnlyDictionary<ChannelMetricType, ChannelMetricProperties>(aProperties);
			}
			return properties;
		}
	}
}
}
