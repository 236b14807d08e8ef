/*
 * Exposes data supplied by an implementation as a full IDictionary. Subclasses answer Count, Keys,
 * Values, ContainsKey and TryGetValue, and the indexer, Contains, CopyTo and enumeration are all
 * built on TryGetValue. Add, Remove, Clear and the indexer setter throw NotSupportedException
 * unless a subclass overrides them, which matches IsReadOnly returning true.
 */
using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A dictionary whose content comes from an implementation: the look-ups are abstract, and the
	/// changes are refused unless an implementation allows them.
	/// </summary>
	public abstract class DataDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		public abstract int Count { get; }

		public abstract ICollection<TKey> Keys { get; }

		public abstract ICollection<TValue> Values { get; }

		public abstract bool ContainsKey(TKey key);

		public abstract bool TryGetValue(TKey key, out TValue value);

		public virtual bool IsReadOnly
		{
			get { return true; }
		}

		public virtual TValue this[TKey key]
		{
			get
			{
				TValue value;
				if (!TryGetValue(key, out value))
				{
					throw new KeyNotFoundException();
				}
				return value;
			}
			set { throw new NotSupportedException(); }
		}

		public virtual void Add(TKey key, TValue value)
		{
			throw new NotSupportedException();
		}

		public virtual void Add(KeyValuePair<TKey, TValue> item)
		{
			// Routes through Add(key, value), so a subclass that overrides only that overload also
			// enables this one.
			Add(item.Key, item.Value);
		}

		public virtual bool Remove(TKey key)
		{
			throw new NotSupportedException();
		}

		public virtual bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return Contains(item) && Remove(item.Key);
		}

		public virtual void Clear()
		{
			throw new NotSupportedException();
		}

		public virtual bool Contains(KeyValuePair<TKey, TValue> item)
		{
			TValue value;
			return TryGetValue(item.Key, out value) && System.Collections.Generic.EqualityComparer<TValue>.Default.Equals(value, item.Value);
		}

		public virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach (KeyValuePair<TKey, TValue> pair in this)
			{
				array[arrayIndex++] = pair;
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// Keys are copied into a list first, so the source may change while enumeration runs.
			// A key whose value is gone by the time it is reached is skipped rather than throwing.
			foreach (TKey key in new List<TKey>(Keys))
			{
				TValue value;
				if (TryGetValue(key, out value))
				{
					yield return new KeyValuePair<TKey, TValue>(key, value);
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
