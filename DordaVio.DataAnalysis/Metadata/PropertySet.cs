using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A named value of a property set.
	/// </summary>
	public abstract class Property
	{
		public abstract string Name { get; }

		public abstract object Value { get; }

		public abstract bool ReadOnly { get; }
	}

	/// <summary>
	/// The display properties of one data item (unit, colour, display range...), keyed by property
	/// name.
	/// </summary>
	public abstract class PropertySet : DataDictionary<string, Property>, IDisposable
	{
		public override Property this[string key]
		{
			get { return base[key]; }
			set { AddProperty(key, value); }
		}

		/// <summary>
		/// Sets a property's value, adding the property when the set does not have it.
		/// </summary>
		public void SetPropertyValue(string name, object value)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			Property existing;
			if (TryGetValue(name, out existing) && !TypesCompatible(value, existing.Value))
			{
				throw new ArgumentException("Property cannot be changed to an incompatible type", "value");
			}
			InternalSetPropertyValue(name, value);
		}

		/// <summary>
		/// Gets a property's value, or null when the set does not have it.
		/// </summary>
		public object GetPropertyValue(string name)
		{
			Property property;
			return TryGetValue(name, out property) ? property.Value : null;
		}

		/// <summary>
		/// Whether a value may replace another: either is null, or both have the same type.
		/// </summary>
		public static bool TypesCompatible(object value, object existing)
		{
			return value == null || existing == null || value.GetType() == existing.GetType();
		}

		protected abstract void AddProperty(string key, Property property);

		protected abstract void InternalSetPropertyValue(string key, object value);

		private EventHandler m_changed;
		public event EventHandler Changed
		{
			add { m_changed += value; Subscribe(); }
			remove { var before = m_changed; m_changed -= value; if (!ReferenceEquals(before, m_changed)) Unsubscribe(); }
		}
		protected virtual void OnChanged(EventArgs e)
		{
			EventHandler handler = m_changed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// The display names of the standard properties: the enum member's words split at capitals.
	/// </summary>
	internal static class PropertyNames
	{
		public static string DisplayName(Enum value)
		{
			return DisplayName(Name(value));
		}

		/// <summary>
		/// Aliases share a value; the first declared name (the lowest metadata token, in whatever
		/// order the runtime lists the fields or picks a name for ToString) is the one used.
		/// </summary>
		public static string Name(Enum value)
		{
			FieldInfo first = null;
			foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (field.GetValue(null).Equals(value) && (first == null || field.MetadataToken < first.MetadataToken))
				{
					first = field;
				}
			}
			return first == null ? value.ToString() : first.Name;
		}

		public static string DisplayName(string name)
		{
			StringBuilder spacedName = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
				{
					spacedName.Append(' ');
				}
				spacedName.Append(name[i]);
			}
			return spacedName.ToString();
		}

		public static T FromDisplayName<T>(string displayName) where T : struct
		{
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if (DisplayName((Enum)(object)value) == displayName)
				{
					return value;
				}
			}
			throw new ArgumentOutOfRangeException("displayName", displayName, "Not a standard property");
		}

		public static Type TypeOf(string propertyName)
		{
			switch (propertyName)
			{
				case "Quantity":
				case "MetricQuantity":
					return typeof(Quantity);
				case "Unit":
					return typeof(Unit);
				case "DecimalPlaces":
				case "Priority":
				case "Id":
					return typeof(int);
				case "DisplayMinimum":
				case "DisplayMaximum":
				case "ValidValueMinimum":
				case "ValidValueMaximum":
					return typeof(double);
				case "Autoscale":
				case "UseDefaultColor":
				case "UseValidRanges":
					return typeof(bool);
				case "MetricGeneration":
					return typeof(ChannelMetrics);
				case "Color":
				case "DatabaseDisplayColour":
				case "ValueColorMinimum":
				case "ValueColorMaximum":
					return typeof(Color);
				default:
					return typeof(string);
			}
		}
	}
}
