// Stand-in for the native analysis host's channel property store (the ChannelPropertyFactoryClass
// coclass behind ITbxChannelPropertyFactory4), compiled into DordaVio.Toolbox.Integration in place
// of its zero-CLSID [ComImport] placeholder; DordaVio.Toolbox.Integration's TbxChannelPropertyFactory and its property sets
// run over it unchanged. It holds a property set a channel, keyed by the channel's quantified name
// as text. A key first asked for gets a set made from the key alone; the host puts in the
// properties its data files give (Put). Values are held as the native store holds them: colours
// as Win32 colour numbers, enumerations as their numbers, metric generation as an
// ITbxChannelMetrics object.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The channel property store (ITbxChannelPropertyFactory4). The native host's path, DordaVio.Toolbox.Integration's
    /// parameterless TbxChannelPropertyFactory, creates the native class by this CLSID (a
    /// placeholder for the native type library's); the host stand-in creates this one with new.
    /// </summary>
    [Guid("00000000-0000-0000-0000-000000000000")]
    internal class ChannelPropertyFactoryClass : NotificationSource, ITbxChannelPropertyFactory4
    {
        private static readonly string s_metricGeneration = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.MetricGeneration);
        private readonly Dictionary<string, PropertySetClass> m_sets = new Dictionary<string, PropertySetClass>();
        private ITbxChannelPropertyFactory m_linkedFactory;
        private string m_metricsEnabled = string.Empty;

        public ChannelPropertyFactoryClass()
            : base(typeof(ITbxChannelPropertyFactoryNotifications3), new Dictionary<int, object>())
        {
            Colors = new List<Color>();
        }

        /// <summary>
        /// The colour table a new set takes its colour from, in turn.
        /// </summary>
        internal IList<Color> Colors { get; set; }

        public uint get_ChannelNames(out ITbxDataNames names)
        {
            names = new DataNames(m_sets.Keys);
            return HResults.S_OK;
        }

        public uint get_LinkedFactory(out ITbxChannelPropertyFactory channelPropertyFactory)
        {
            channelPropertyFactory = m_linkedFactory;
            return HResults.S_OK;
        }

        public uint put_LinkedFactory(ITbxChannelPropertyFactory channelPropertyFactoryKey)
        {
            m_linkedFactory = channelPropertyFactoryKey;
            return HResults.S_OK;
        }

        public uint Get(string strKey, out ITbxPropertySet PropertySet)
        {
            PropertySet = GetOrAdd(strKey);
            return HResults.S_OK;
        }

        /// <summary>
        /// The store keeps no saved values apart from the ones it holds.
        /// </summary>
        public uint Revert(string strKey)
        {
            return m_sets.ContainsKey(strKey) ? HResults.S_OK : HResults.E_INVALIDARG;
        }

        /// <summary>
        /// Every set the store holds is kept.
        /// </summary>
        public uint IsPersistent(string strKey, out bool bPersistent)
        {
            bPersistent = m_sets.ContainsKey(strKey);
            return HResults.S_OK;
        }

        public uint LookupQuantifiedName(string strUserName, Quantity daeQty, out string strQuantifiedName)
        {
            strQuantifiedName = m_sets.Keys.FirstOrDefault(k => new QuantifiedName(k).Name == strUserName && new QuantifiedName(k).Quantity == daeQty);
            return strQuantifiedName == null ? HResults.E_FAIL : HResults.S_OK;
        }

        public uint SuggestQuantifiedName(string strUserName, out string[] aSuggestions)
        {
            aSuggestions = m_sets.Keys.Where(k => string.Equals(new QuantifiedName(k).Name, strUserName, StringComparison.OrdinalIgnoreCase)).ToArray();
            return HResults.S_OK;
        }

        /// <summary>
        /// A set may go unless a listener answers otherwise.
        /// </summary>
        public uint CanRemove(string strKey, out RemoveOption rmvoptResult)
        {
            RemoveOption option = RemoveOption.Remove;
            Notify<ITbxChannelPropertyFactoryNotifications3>(sink =>
            {
                RemoveOption answer;
                if (sink.QueryRemove(strKey, out answer) == HResults.S_OK && answer != RemoveOption.Remove)
                {
                    option = answer;
                }
            });
            rmvoptResult = option;
            return HResults.S_OK;
        }

        public uint Remove(string strKey)
        {
            if (!m_sets.Remove(strKey))
            {
                return HResults.S_FALSE;
            }
            Notify<ITbxChannelPropertyFactoryNotifications3>(sink => sink.PropertySetRemoved(strKey));
            MetricsEnabledMayHaveChanged();
            return HResults.S_OK;
        }

        public uint get_QuantityToColorMapping(out ITbxQuantityToColorMapping mapping)
        {
            mapping = null;
            return HResults.E_NOTIMPL;
        }

        public uint put_QuantityToColorMapping(ITbxQuantityToColorMapping mapping)
        {
            return HResults.E_NOTIMPL;
        }

        /// <summary>
        /// The channels whose metric generation has a metric enabled.
        /// </summary>
        public uint get_ChannelsWithMetricsEnabled(out ITbxDataNames names)
        {
            names = new DataNames(MetricsEnabled());
            return HResults.S_OK;
        }

        public uint get_SuspendNotifications(out bool suspend)
        {
            suspend = false;
            return HResults.E_NOTIMPL;
        }

        public uint put_SuspendNotifications(bool suspend)
        {
            return HResults.E_NOTIMPL;
        }

        /// <summary>
        /// Puts in the properties of a channel, values by property display name: the set is made
        /// when the store has none, and its values are replaced when asked.
        /// </summary>
        internal void Put(string key, bool replace, IDictionary<string, object> values)
        {
            bool added = !m_sets.ContainsKey(key);
            PropertySetClass set = GetOrAdd(key);
            if (added || replace)
            {
                set.put_Properties(values.Select(v => new TbxProperty { strName = v.Key, objValue = PropertySetClass.ToVariant(v.Value) }).ToArray());
            }
        }

        private PropertySetClass GetOrAdd(string key)
        {
            PropertySetClass set;
            if (!m_sets.TryGetValue(key, out set))
            {
                QuantifiedName name = new QuantifiedName(key);
                Color color = Colors.Count == 0 ? Color.Black : Colors[m_sets.Count % Colors.Count];
                Dictionary<StandardChannelProperty, object> values = new Dictionary<StandardChannelProperty, object>
                {
                    { StandardChannelProperty.Name, name.Name },
                    { StandardChannelProperty.DisplayName, name.Name },
                    { StandardChannelProperty.Quantity, name.Quantity },
                    { StandardChannelProperty.Unit, Unit.SI },
                    { StandardChannelProperty.UserUnit, name.Quantity == Quantity.UserType ? string.Empty : UnitsDatabase.Instance.UnitAbbr(name.Quantity, Unit.SI) },
                    { StandardChannelProperty.DecimalPlaces, 2 },
                    { StandardChannelProperty.DisplayMinimum, 0.0 },
                    { StandardChannelProperty.DisplayMaximum, 0.0 },
                    { StandardChannelProperty.Autoscale, true },
                    { StandardChannelProperty.Color, color },
                    { StandardChannelProperty.UseDefaultColor, true },
                    { StandardChannelProperty.DatabaseDisplayColour, color },
                    { StandardChannelProperty.MetricGeneration, new ChannelMetricsClass(new Dictionary<ChannelMetricType, ChannelMetricProperties>()) },
                };
                set = new PropertySetClass(values.ToDictionary(v => ChannelPropertyFactory.GetStandardPropertyDisplayName(v.Key), v => PropertySetClass.ToVariant(v.Value)), PropertyChanged);
                m_sets.Add(key, set);
                Notify<ITbxChannelPropertyFactoryNotifications3>(sink => sink.PropertySetAdded(key));
            }
            return set;
        }

        private void PropertyChanged(string name)
        {
            if (name == s_metricGeneration)
            {
                MetricsEnabledMayHaveChanged();
            }
        }

        private IEnumerable<string> MetricsEnabled()
        {
            return m_sets.Keys.Where(k => m_sets[k][s_metricGeneration] is ChannelMetricsClass && ((ChannelMetricsClass)m_sets[k][s_metricGeneration]).Enabled).ToList();
        }

        private void MetricsEnabledMayHaveChanged()
        {
            string metricsEnabled = string.Join("\n", MetricsEnabled());
            if (metricsEnabled != m_metricsEnabled)
            {
                m_metricsEnabled = metricsEnabled;
                Notify<ITbxChannelPropertyFactoryNotifications3>(sink => sink.ChannelsWithMetricsEnabledChanged());
            }
        }

        /// <summary>
        /// A 1-based list of names.
        /// </summary>
        private sealed class DataNames : ITbxDataNames
        {
            private readonly List<string> m_names;

            public DataNames(IEnumerable<string> names)
            {
                m_names = names.ToList();
            }

            public uint get_Count(out int nCount)
            {
                nCount = m_names.Count;
                return HResults.S_OK;
            }

            public uint Item(int nIndex, out string strName)
            {
                bool inRange = nIndex >= HResults.OneBasedIndexingStart && nIndex < m_names.Count + HResults.OneBasedIndexingStart;
                strName = inRange ? m_names[nIndex - HResults.OneBasedIndexingStart] : null;
                return inRange ? HResults.S_OK : HResults.DISP_E_BADINDEX;
            }
        }
    }
}
