// Part of the stand-in for the native analysis host: the channel and event property factories of
// the ADM, kept in memory (channels in the channel property store of
// stubs/DordaVio.Toolbox.Integration.Native). A loaded outing puts in the properties of its
// channels and event sets; a key first asked for gets a set made from the key alone, as the host's
// factories make one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace AnalysisHost.Model
{
	/// <summary>
	/// What an outing's channel puts in the ADM's channel property store (the stand-in for the
	/// native host's, under DordaVio.Toolbox.Integration's TbxChannelPropertyFactory): its unit in the file as its display
	/// unit, its decimal places and range, and its metric generation settings.
	/// </summary>
	internal static class HostChannelProperties
	{
		/// <summary>
		/// Puts in the properties of an outing's channel: added when new, replaced when asked. Each
		/// metric the file names for the channel is "&lt;channel&gt; &lt;type&gt;", in its unit.
		/// </summary>
		internal static void Put(ChannelPropertyFactoryClass store, OutingChannel channel, bool replace)
		{
			Dictionary<ChannelMetricType, ChannelMetricProperties> metrics = channel.Metrics.Distinct().ToDictionary(type => type, type => new ChannelMetricProperties
			{
				Name = channel.Name.Name + " " + type,
				Enabled = true,
				Autoscale = true,
				DisplayMinimum = channel.Minimum,
				DisplayMaximum = channel.Maximum,
				Units = channel.Unit,
				DecimalPlaces = channel.DecimalPlaces
			});
			Dictionary<StandardChannelProperty, object> values = new Dictionary<StandardChannelProperty, object>
			{
				{ StandardChannelProperty.Unit, channel.Unit },
				{ StandardChannelProperty.UserUnit, channel.UserUnit },
				{ StandardChannelProperty.DecimalPlaces, channel.DecimalPlaces },
				{ StandardChannelProperty.DisplayMinimum, channel.Minimum },
				{ StandardChannelProperty.DisplayMaximum, channel.Maximum },
				{ StandardChannelProperty.MetricGeneration, new ChannelMetricsClass(metrics) }
			};
			store.Put(channel.Name.ToString(), replace, values.ToDictionary(v => ChannelPropertyFactory.GetStandardPropertyDisplayName(v.Key), v => v.Value));
		}
	}

	/// <summary>
	/// The event set properties of the ADM, keyed by event set name.
	/// </summary>
	public sealed class HostEventPropertyFactory : EventPropertyFactory
	{
		private readonly PropertySets<string> m_sets;

		internal HostEventPropertyFactory(IList<Color> colors)
		{
			m_sets = new PropertySets<string>(colors, Fill,
				key => OnAdded(new PropertyFactoryItemChangedEventArgs<string>(key)),
				key => OnChanged(new PropertyFactoryItemChangedEventArgs<string>(key)),
				key => OnRemoved(new PropertyFactoryItemChangedEventArgs<string>(key)));
		}

		public override int Count { get { return m_sets.Count; } }
		public override ICollection<string> Keys { get { return m_sets.Keys; } }
		public override ICollection<PropertySet> Values { get { return m_sets.Values; } }
		public override PropertyFactory<string> Parent { get { return null; } }
		public override bool ContainsKey(string key) { return m_sets.Contains(key); }

		public override bool TryGetValue(string key, out PropertySet value)
		{
			value = m_sets.Get(key);
			return true;
		}

		public override RemoveOption CanRemove(string key)
		{
			return OnQueryRemoval(new QueryRemovePropertyEventArgs<string>(key));
		}

		public override bool Remove(string key)
		{
			return CanRemove(key) == RemoveOption.Remove && m_sets.Remove(key);
		}

		/// <summary>
		/// The global factory has no parent to go back to.
		/// </summary>
		public override void Revert(string key)
		{
		}

		/// <summary>
		/// Adds the properties of an outing's event set when it has none yet.
		/// </summary>
		internal void Put(string name)
		{
			m_sets.Put(name, false, Fill);
		}

		private static void Fill(string key, HostPropertySet set, Color color)
		{
			set.Put(GetStandardPropertyDisplayName(StandardEventProperty.Name), key);
			set.Put(GetStandardPropertyDisplayName(StandardEventProperty.TagName), key);
			set.Put(GetStandardPropertyDisplayName(StandardEventProperty.Priority), 0);
			set.Put(GetStandardPropertyDisplayName(StandardEventProperty.Color), color);
		}
	}

	/// <summary>
	/// A property set held in memory.
	/// </summary>
	public sealed class HostPropertySet : PropertySet
	{
		private readonly Dictionary<string, Property> m_properties = new Dictionary<string, Property>();

		public override int Count { get { return m_properties.Count; } }
		public override ICollection<string> Keys { get { return m_properties.Keys; } }
		public override ICollection<Property> Values { get { return m_properties.Values; } }
		public override bool IsReadOnly { get { return false; } }
		public override bool ContainsKey(string key) { return m_properties.ContainsKey(key); }
		public override bool TryGetValue(string key, out Property value) { return m_properties.TryGetValue(key, out value); }

		protected override void AddProperty(string key, Property property)
		{
			m_properties[key] = property;
			OnChanged(EventArgs.Empty);
		}

		protected override void InternalSetPropertyValue(string key, object value)
		{
			Put(key, value);
			OnChanged(EventArgs.Empty);
		}

		internal void Put(string key, object value)
		{
			m_properties[key] = new HostProperty(key, value);
		}

		internal void RaiseChanged()
		{
			OnChanged(EventArgs.Empty);
		}

		private sealed class HostProperty : Property
		{
			private readonly string m_name;
			private readonly object m_value;

			public HostProperty(string name, object value)
			{
				m_name = name;
				m_value = value;
			}

			public override string Name { get { return m_name; } }
			public override object Value { get { return m_value; } }
			public override bool ReadOnly { get { return false; } }
		}
	}

	/// <summary>
	/// The property sets of a factory; a new set takes the next colour of the ADM's colour table.
	/// </summary>
	internal sealed class PropertySets<TKey>
	{
		private readonly Dictionary<TKey, HostPropertySet> m_sets = new Dictionary<TKey, HostPropertySet>();
		private readonly IList<Color> m_colors;
		private readonly Action<TKey, HostPropertySet, Color> m_fill;
		private readonly Action<TKey> m_added;
		private readonly Action<TKey> m_changed;
		private readonly Action<TKey> m_removed;

		public PropertySets(IList<Color> colors, Action<TKey, HostPropertySet, Color> fill, Action<TKey> added, Action<TKey> changed, Action<TKey> removed)
		{
			m_colors = colors;
			m_fill = fill;
			m_added = added;
			m_changed = changed;
			m_removed = removed;
		}

		public int Count { get { return m_sets.Count; } }
		public ICollection<TKey> Keys { get { return m_sets.Keys; } }
		public ICollection<PropertySet> Values { get { return new List<PropertySet>(m_sets.Values); } }

		public bool Contains(TKey key)
		{
			return m_sets.ContainsKey(key);
		}

		public HostPropertySet Get(TKey key)
		{
			return Put(key, false, m_fill);
		}

		public HostPropertySet Put(TKey key, bool replace, Action<TKey, HostPropertySet, Color> fill)
		{
			HostPropertySet set;
			if (!m_sets.TryGetValue(key, out set))
			{
				set = new HostPropertySet();
				fill(key, set, m_colors.Count == 0 ? Color.Black : m_colors[m_sets.Count % m_colors.Count]);
				m_sets.Add(key, set);
				set.Changed += (sender, e) => m_changed(key);
				m_added(key);
			}
			else if (replace)
			{
				object color = set.GetPropertyValue("Color");
				fill(key, set, color is Color ? (Color)color : Color.Black);
				set.RaiseChanged();
			}
			return set;
		}

		public bool Remove(TKey key)
		{
			if (!m_sets.Remove(key))
			{
				return false;
			}
			m_removed(key);
			return true;
		}
	}
}
