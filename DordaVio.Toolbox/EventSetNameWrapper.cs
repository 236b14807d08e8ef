/*
 * Presents an existing event set under a different name. Name returns the string given at
 * construction, while Data, Count and the indexer read through to the set held as the first entry
 * of Sources. Clone copies that inner set and wraps the copy under the same name.
 */
using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
	/// <summary>
	/// This class wraps Event Sets to change their name.
	/// </summary>
	internal class EventSetNameWrapper : EventSet
	{
		internal EventSetNameWrapper(EventSet wrapped, string name) : base(wrapped)
		{
			// A null name is rejected, but an empty string is accepted as given.
			if (name == null)
			{
				throw new ArgumentNullException("name", "Cannot create an event set without a name");
			}
			if (null == wrapped)
			{
				throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
			}
			m_name = name;
		}

		public override string Name
		{
			get { return m_name; }
		}

		public override IList<Event> Data
		{
			get { return Wrapped.Data; }
		}

		public override int Count
		{
			get { return Wrapped.Count; }
		}

		public override Event this[int index]
		{
			get { return Wrapped[index]; }
		}

		public override object Clone()
		{
			return new EventSetNameWrapper(Wrapped.Clone() as EventSet, m_name);
		}

		private EventSet Wrapped
		{
			get
			{
				return this.Sources[0] as EventSet;
			}
		}

		private string m_name;
	}
}
