using System;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The key of a channel or metric: its name and the quantity it measures. Two names are equal
	/// when both the name (case-sensitive) and the quantity are; they order by name, then quantity.
	/// </summary>
	[Serializable]
	public sealed class QuantifiedName : IComparable<QuantifiedName>, IEquatable<QuantifiedName>, IComparable
	{
		private readonly string m_name;
		private readonly Quantity m_quantity;

		/// <summary>
		/// Creates a name from its text form: a plain name, or the form <see cref="ToString"/>
		/// gives, "name [quantity]".
		/// </summary>
		public QuantifiedName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			m_name = name;
			m_quantity = Quantity.UserType;
			if (name.EndsWith("]", StringComparison.Ordinal))
			{
				int open = name.LastIndexOf(" [", StringComparison.Ordinal);
				Quantity quantity;
				if (open > 0 && Enum.TryParse(name.Substring(open + 2, name.Length - open - 3), out quantity))
				{
					m_name = name.Substring(0, open);
					m_quantity = quantity;
				}
			}
		}

		public QuantifiedName(string name, Quantity quantity)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			m_name = name;
			m_quantity = quantity;
		}

		public string Name
		{
			get { return m_name; }
		}

		public Quantity Quantity
		{
			get { return m_quantity; }
		}

		public int CompareTo(QuantifiedName other)
		{
			if (ReferenceEquals(other, null))
			{
				return 1;
			}
			int result = string.CompareOrdinal(m_name, other.m_name);
			return result != 0 ? result : ((int)m_quantity).CompareTo((int)other.m_quantity);
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo(obj as QuantifiedName);
		}

		public bool Equals(QuantifiedName other)
		{
			return !ReferenceEquals(other, null) && m_quantity == other.m_quantity && string.Equals(m_name, other.m_name, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as QuantifiedName);
		}

		public override int GetHashCode()
		{
			return m_name.GetHashCode() ^ ((int)m_quantity * 397);
		}

		/// <summary>
		/// The name alone for a user-defined quantity, else "name [quantity]"; the single-argument
		/// constructor reads both forms back.
		/// </summary>
		public override string ToString()
		{
			return m_quantity == Quantity.UserType ? m_name : m_name + " [" + m_quantity + "]";
		}

		public static bool operator ==(QuantifiedName left, QuantifiedName right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(QuantifiedName left, QuantifiedName right)
		{
			return !(left == right);
		}
	}
}
