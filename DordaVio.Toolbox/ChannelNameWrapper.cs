using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
	/// <summary>
	/// This class wraps channels to change their name.
	/// </summary>
	internal class ChannelNameWrapper : Channel
	{
		/// <summary>
		/// Creates a new wrapper.
		/// </summary>
		/// <param name="wrapped">This channel will be wrapped.</param>
		/// <param name="name">This is the new name..</param>
		internal ChannelNameWrapper(Channel wrapped, QuantifiedName name) : base(wrapped)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name", "Cannot create a channel without a name");
			}
			if (null == wrapped)
			{
				throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
			}
			m_name = name;
		}

		public override object Clone()
		{
			// Clones the wrapped channel, not this wrapper, so the copy keeps the new name over
			// its own independent source.
			return new ChannelNameWrapper((Channel)this.Sources[0].Clone(), m_name);
		}

		public override IDataBlocks Data
		{
			get
			{
				return Wrapped.Data;
			}
		}

		public override QuantifiedName Name
		{
			get { return m_name; }
		}

		public override bool Key
		{
			get
			{
				return Wrapped.Key;
			}
			set
			{
				// Key is stored on the wrapped channel, so setting it here also changes it for
				// every other user of that channel.
				Wrapped.Key = value;
			}
		}

		public override bool CacheResults
		{
			get
			{
				return Wrapped.CacheResults;
			}
			set
			{
				Wrapped.CacheResults = value;
			}
		}

		private Channel Wrapped
		{
			get
			{
				// The wrapped channel is passed to the base constructor and read back as the first
				// source; the class keeps no field of its own for it.
				return this.Sources[0] as Channel;
			}
		}

		private QuantifiedName m_name;
	}
}
