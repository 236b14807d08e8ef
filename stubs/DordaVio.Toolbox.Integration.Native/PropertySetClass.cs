// Part of the stand-in for the native analysis host's channel property store (compiled into
// DordaVio.Toolbox.Integration): a property set of the store (ITbxPropertySet2), which DordaVio.Toolbox.Integration's
// TbxChannelPropertySet wraps, and a channel's metric generation settings (ITbxChannelMetrics),
// which DordaVio.Toolbox.Integration's TbxChannelMetrics reads.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// A property set, by property name; a changed property is announced to the set's sinks and to
    /// the store.
    /// </summary>
    internal sealed class PropertySetClass : NotificationSource, ITbxPropertySet2
    {
        private readonly Dictionary<string, object> m_values;
        private readonly Action<string> m_changed;

        internal PropertySetClass(Dictionary<string, object> values, Action<string> changed)
            : base(typeof(ITbxPropertySetNotifications2), new Dictionary<int, object>())
        {
            m_values = values;
            m_changed = changed;
        }

        /// <summary>
        /// The form the store holds a value in: a colour as its Win32 number, an enumeration as its
        /// number.
        /// </summary>
        internal static object ToVariant(object value)
        {
            if (value is Color)
            {
                return ColorTranslator.ToWin32((Color)value);
            }
            return value is Enum ? (object)Convert.ToInt32(value) : value;
        }

        /// <summary>
        /// The form a value reaches the managed side in: COM hands a native object on through a
        /// new wrapper at each read, so metric generation comes as DordaVio.Toolbox.Integration's TbxChannelMetrics.
        /// </summary>
        private static object FromVariant(object value)
        {
            return value is ITbxChannelMetrics ? new TbxChannelMetrics((ITbxChannelMetrics)value) : value;
        }

        /// <summary>
        /// A value as the store holds it.
        /// </summary>
        internal object this[string name]
        {
            get
            {
                object value;
                return m_values.TryGetValue(name, out value) ? value : null;
            }
        }

        public uint GetPropertyValue(string strName, out object value)
        {
            bool found = m_values.TryGetValue(strName, out value);
            value = FromVariant(value);
            return found ? HResults.S_OK : HResults.E_INVALIDARG;
        }

        /// <summary>
        /// A property keeps the type of its first value.
        /// </summary>
        public uint PutPropertyValue(string strName, object value)
        {
            object existing;
            if (m_values.TryGetValue(strName, out existing) && existing != null && value != null && existing.GetType() != value.GetType())
            {
                return HResults.DISP_E_TYPEMISMATCH;
            }
            m_values[strName] = value;
            Notify<ITbxPropertySetNotifications2>(sink => sink.DataChanged(this, strName));
            m_changed(strName);
            return HResults.S_OK;
        }

        public uint Remove(string strName)
        {
            if (!m_values.Remove(strName))
            {
                return HResults.E_INVALIDARG;
            }
            Notify<ITbxPropertySetNotifications2>(sink => sink.DataChanged(this, strName));
            m_changed(strName);
            return HResults.S_OK;
        }

        public uint get_Properties(out TbxProperty[] aProperties)
        {
            aProperties = m_values.Select(v => new TbxProperty { strName = v.Key, objValue = FromVariant(v.Value) }).ToArray();
            return HResults.S_OK;
        }

        /// <summary>
        /// Puts each property in turn; the first that cannot be put ends the call.
        /// </summary>
        public uint put_Properties(TbxProperty[] aProperties)
        {
            foreach (TbxProperty property in aProperties)
            {
                uint result = PutPropertyValue(property.strName, property.objValue);
                if (HResults.Failed(result))
                {
                    return result;
                }
            }
            return HResults.S_OK;
        }

        public uint GetProperty(string strName, out TbxProperty property)
        {
            object value;
            uint result = GetPropertyValue(strName, out value);
            property = new TbxProperty { strName = strName, objValue = value };
            return result;
        }
    }

    /// <summary>
    /// A channel's metric generation settings: a definition for each metric type it has; a type
    /// without one is off.
    /// </summary>
    internal sealed class ChannelMetricsClass : ITbxChannelMetrics
    {
        private readonly Dictionary<ChannelMetricType, ChannelMetricProperties> m_definitions;

        internal ChannelMetricsClass(Dictionary<ChannelMetricType, ChannelMetricProperties> definitions)
        {
            m_definitions = definitions;
        }

        /// <summary>
        /// Whether a metric of the channel is enabled.
        /// </summary>
        internal bool Enabled
        {
            get { return m_definitions.Values.Any(d => d.Enabled); }
        }

        private uint Get<T>(ChannelMetricType metricType, Func<ChannelMetricProperties, T> get, out T value)
        {
            ChannelMetricProperties definition;
            bool found = m_definitions.TryGetValue(metricType, out definition);
            value = found ? get(definition) : default(T);
            return found ? HResults.S_OK : HResults.E_INVALIDARG;
        }

        public uint get_Name(ChannelMetricType metricType, out string strMetricName) { return Get(metricType, d => d.Name, out strMetricName); }
        public uint get_Enabled(ChannelMetricType metricType, out bool bEnabled) { return Get(metricType, d => d.Enabled, out bEnabled); }
        public uint get_AutoScale(ChannelMetricType metricType, out bool bAutoscale) { return Get(metricType, d => d.Autoscale, out bAutoscale); }
        public uint get_DisplayMinimum(ChannelMetricType metricType, out double dMinimum) { return Get(metricType, d => d.DisplayMinimum, out dMinimum); }
        public uint get_DisplayMaximum(ChannelMetricType metricType, out double dMaximum) { return Get(metricType, d => d.DisplayMaximum, out dMaximum); }
        public uint get_Unit(ChannelMetricType metricType, out Unit unit) { return Get(metricType, d => d.Units, out unit); }
        public uint get_DecimalPlaces(ChannelMetricType metricType, out int nDecimalPlaces) { return Get(metricType, d => d.DecimalPlaces, out nDecimalPlaces); }
        public uint get_InputChannel(ChannelMetricType metricType, out string strChannelKey) { return Get(metricType, d => d.InputChannelKey, out strChannelKey); }
        public uint get_OutputEnabled(ChannelMetricType metricType, out bool bEnabled) { return Get(metricType, d => d.OutputChannelEnabled, out bEnabled); }
        public uint get_CalcRegion(ChannelMetricType metricType, out ChannelMetricRegionMode regionMode) { return Get(metricType, d => d.RegionMode, out regionMode); }
        public uint get_OutputColor(ChannelMetricType metricType, out uint color) { return Get(metricType, d => (uint)ColorTranslator.ToOle(d.Color), out color); }

        #region Not called: the settings are made by the host when it reads a data file

        public uint put_Name(ChannelMetricType metricType, string strMetricName) { return HResults.E_NOTIMPL; }
        public uint put_Enabled(ChannelMetricType metricType, bool bEnabled) { return HResults.E_NOTIMPL; }
        public uint put_AutoScale(ChannelMetricType metricType, bool bAutoscale) { return HResults.E_NOTIMPL; }
        public uint put_DisplayMinimum(ChannelMetricType metricType, double dMinimum) { return HResults.E_NOTIMPL; }
        public uint put_DisplayMaximum(ChannelMetricType metricType, double dMaximum) { return HResults.E_NOTIMPL; }
        public uint put_Unit(ChannelMetricType metricType, Unit unit) { return HResults.E_NOTIMPL; }
        public uint put_DecimalPlaces(ChannelMetricType metricType, int nDecimalPlaces) { return HResults.E_NOTIMPL; }
        public uint put_InputChannel(ChannelMetricType metricType, string strChannelKey) { return HResults.E_NOTIMPL; }
        public uint put_OutputEnabled(ChannelMetricType metricType, bool bEnabled) { return HResults.E_NOTIMPL; }
        public uint put_CalcRegion(ChannelMetricType metricType, ChannelMetricRegionMode regionMode) { return HResults.E_NOTIMPL; }
        public uint put_OutputColor(ChannelMetricType metricType, uint color) { return HResults.E_NOTIMPL; }
        public uint get_AvailableChannels(out ITbxDataNames names) { names = null; return HResults.E_NOTIMPL; }
        public uint put_AvailableChannels(ITbxDataNames names) { return HResults.E_NOTIMPL; }
        public uint get_ChannelName(out string strMetricName) { strMetricName = null; return HResults.E_NOTIMPL; }
        public uint put_ChannelName(string strMetricName) { return HResults.E_NOTIMPL; }
        public uint get_ChannelQuantity(out Quantity quantity) { quantity = Quantity.UserType; return HResults.E_NOTIMPL; }
        public uint put_ChannelQuantity(Quantity quantity) { return HResults.E_NOTIMPL; }
        public uint put_ChannelUnit(Unit unit) { return HResults.E_NOTIMPL; }
        public uint get_ChannelUserUnit(out string strUserUnit) { strUserUnit = null; return HResults.E_NOTIMPL; }
        public uint put_ChannelUserUnit(string strUserUnit) { return HResults.E_NOTIMPL; }
        public uint put_ChannelColor(uint color) { return HResults.E_NOTIMPL; }

        #endregion
    }
}
