// Part of the stand-in for the native analysis host: the channel and event property factories of
// the ADM, kept in memory. A loaded outing puts in the properties of its channels and event sets;
// a key first asked for gets a set made from the key alone, as the host's factories make one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DordaVio;
using DordaVio.DataAnalysis;

namespace AnalysisHost.Model
{
	/// <summary>
	/// The channel properties of the ADM, keyed by channel.
	/// </summary>
	public sealed class HostChannelPropertyFactory : ChannelPropertyFactory
	{
		private readonly PropertySets<QuantifiedName> m_sets;

		internal HostChannelPropertyFactory(IList<Color> colors)
		{
			m_sets = new PropertySets<QuantifiedName>(colors, (key, set, color) => Fill(set, key, Unit.SI, null, 2, 0, 0, color),
				key => OnAdded(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key)),
				key => OnChanged(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key)),
				key => OnRemoved(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key)));
		}

		public override int Count { get { return m_sets.Count; } }
		public override ICollection<QuantifiedName> Keys { get { return m_sets.Keys; } }
		public override ICollection<PropertySet> Values { get { return m_sets.Values; } }
		public override PropertyFactory<QuantifiedName> Parent { get { return null; } }
		public override bool ContainsKey(QuantifiedName key) { return m_sets.Contains(key); }

		public override bool TryGetValue(QuantifiedName key, out PropertySet value)
		{
			value = m_sets.Get(key);
			return true;
		}

		public override RemoveOption CanRemove(QuantifiedName key)
		{
			return OnQueryRemoval(new QueryRemovePropertyEventArgs<QuantifiedName>(key));
		}

		public override bool Remove(QuantifiedName key)
		{
			return CanRemove(key) == RemoveOption.Remove && m_sets.Remove(key);
		}

		/// <summary>
		/// The global factory has no parent to go back to.
		/// </summary>
		public override void Revert(QuantifiedName key)
		{
		}

		public override QuantifiedName LookupQuantifiedName(string userName, Quantity quantity)
		{
			return m_sets.Keys.FirstOrDefault(k => k.Name == userName && k.Quantity == quantity);
		}

		public override QuantifiedName[] SuggestQuantifiedName(string userName)
		{
			return m_sets.Keys.Where(k => string.Equals(k.Name, userName, StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		/// <summary>
		/// Puts in the properties of an outing's channel: added when new, replaced when asked.
		/// </summary>
		internal void Put(OutingChannel channel, bool replace)
		{
			m_sets.Put(channel.Name, replace, (key, set, color) => Fill(set, key, channel.Unit, channel.UserUnit, channel.DecimalPlaces, channel.Minimum, channel.Maximum, color));
		}

		private static void Fill(HostPropertySet set, QuantifiedName key, Unit unit, string userUnit, int decimalPlaces, double minimum, double maximum, Color color)
		{
			if (userUnit == null)
			{
				userUnit = key.Quantity == Quantity.UserType ? string.Empty : UnitsDatabase.Instance.UnitAbbr(key.Quantity, unit);
			}
			Put(set, StandardChannelProperty.Name, key.Name);
			Put(set, StandardChannelProperty.DisplayName, key.Name);
			Put(set, StandardChannelProperty.Quantity, key.Quantity);
			Put(set, StandardChannelProperty.Unit, unit);
			Put(set, StandardChannelProperty.UserUnit, userUnit);
			Put(set, StandardChannelProperty.DecimalPlaces, decimalPlaces);
			Put(set, StandardChannelProperty.DisplayMinimum, minimum);
			Put(set, StandardChannelProperty.DisplayMaximum, maximum);
			Put(set, StandardChannelProperty.Autoscale, true);
			Put(set, StandardChannelProperty.Color, color);
			Put(set, StandardChannelProperty.UseDefaultColor, true);
			Put(set, StandardChannelProperty.DatabaseDisplayColour, color);
			Put(set, StandardChannelProperty.MetricGeneration, false);
		}

		private static void Put(HostPropertySet set, StandardChannelProperty property, object value)
		{
			set.Put(GetStandardPropertyDisplayName(property), value);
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
