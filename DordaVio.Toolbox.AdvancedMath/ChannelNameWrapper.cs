using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
	/// <summary>
	/// Presents an existing channel under a different name. Only Name comes from the wrapper. Data,
	/// regions, flags, conversions and lookups all go to the wrapped channel. Setters change that
	/// channel, so the change is visible to every other holder of it.
	/// </summary>
	internal class ChannelNameWrapper : Channel
	{
		#region Constructors

		/// <summary>
		/// <para>Create a new ChannelWrapper.</para>
		/// <exception cref="System.ArgumentNullException">Thrown when any of the required parameters are null.</exception>
		/// </summary>
		/// <param name="wrapped">The channel to wrap.</param>
		/// <param name="name">The name to wrap.</param>
		internal ChannelNameWrapper(Channel wrapped, QuantifiedName name)
			: base(new DataProvider[] { wrapped })
		{
			// validate the name and wrapped channel
			if (name == null)
			{
				// Name is checked first, so when both arguments are null the exception names the
				// name parameter.
				throw new ArgumentNullException("name", "Cannot create a channel without a name");
			}
			if (wrapped == null)
			{
				throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
			}

			// set the wrapped channel and name properties
			this.m_wrapped = wrapped;
			// The name is held here, and the wrapped channel's own name is never read.
			this.m_name = name;
		}

		#endregion

		#region Methods

		/// <summary>
		/// <para>Finalise the Dispose pattern.</para>
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Base disposal runs first, while the wrapped channel is still set. Afterwards every
			// delegating member reads a null field, so the wrapper must not be used once disposed.
			base.Dispose(disposing);

			if (disposing)
			{
				// null here so that we dont get the AdvancedMathChannelName names persisted
				// in the data object.
				m_wrapped = null;
			}
		}

		#endregion

		#region Data/Time region routing.

		/// <summary>
		/// <para>Gets or sets the <see cref="DordaVio.DataAnalysis.TimeRegion"/> that determines the underlying data's validity at any given time period.</para>
		/// </summary>
		public override TimeRegion TimeRegion
		{
			get
			{
				// Setting passes straight to the wrapped channel; the wrapper keeps no region of
				// its own.
				return m_wrapped.TimeRegion;
			}
			set
			{
				m_wrapped.TimeRegion = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the <see cref="DataSelection"/> that determines the underlying data's validity at any given index of the underlying data.</para>
		/// </summary>
		public new DataSelection DataSelection
		{
			// This property hides rather than overrides the base member. Code holding the wrapper
			// as a Channel therefore reaches the base DataSelection, not the wrapped channel's.
			get
			{
				return m_wrapped.DataSelection;
			}
			set
			{
				m_wrapped.DataSelection = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the underlying <see cref="DordaVio.DataAnalysis.CalculationRegionMode"/>.</para>
		/// </summary>
		public override CalculationRegionMode CalculationRegion
		{
			get
			{
				return m_wrapped.CalculationRegion;
			}
			set
			{
				m_wrapped.CalculationRegion = value;
			}
		}

		/// <summary>
		/// <para>Adds all of the earliest assigned dependencies of this <see cref="DataProvider"/>.</para>
		/// </summary>
		/// <param name="aDependencies">A reference to a list in which to add the dependencies.</param>
		public override void GetChannelDependencies(ref List<Channel> aDependencies)
		{
			// The wrapper adds nothing of its own; the list receives exactly what the wrapped
			// channel adds.
			m_wrapped.GetChannelDependencies(ref aDependencies);
		}

		/// <summary>
		/// <para>Clone the wrapped object, but ensure that a new wrapper is created through the constructor.</para>
		/// </summary>
		/// <returns>The resultant clone.</returns>
		public override object Clone()
		{
			// Only the wrapped channel is cloned; the clone shares the same name instance. Going
			// through the constructor repeats its null checks.
			return new ChannelNameWrapper((Channel)m_wrapped.Clone(), m_name);
		}

		/// <summary>
		/// <para>Convert the underlying <see cref="Channel"/> into something different.</para>
		/// </summary>
		/// <param name="quantity">The new <see cref="Quantity"/> of the <see cref="Channel"/> if it is going to change. If undefined then use <see cref="Quantity.Undefined"/>.</param>
		/// <param name="unitFrom">The current <see cref="Unit"/> of the conversion.</param>
		/// <param name="unitTo">The new <see cref="Unit"/> being converted to.</param>
		/// <returns>The converted channel or <see name="NULL"/> if the method is unable to perform this conversion.</returns>
		public override Channel Convert(Quantity quantity, Unit unitFrom, Unit unitTo)
		{
			// The result is not re-wrapped, so it does not carry the wrapper's name.
			return m_wrapped.Convert(quantity, unitFrom, unitTo);
		}

		/// <summary>
		/// <para>Converts the underlying <see cref="Channel"/> based on the <see cref="DordaVio.DataAnalysis.Unit"/> alone.</para>
		/// </summary>
		/// <param name="unitFrom">The current <see cref="Unit"/> of the conversion.</param>
		/// <param name="unitTo">The new <see cref="Unit"/> being converted to.</param>
		/// <returns>The converted channel or <see name="NULL"/> if the method is unable to perform this conversion.</returns>
		public override Channel Convert(Unit unitFrom, Unit unitTo)
		{
			// As with the three-argument overload, the converted channel is returned without the
			// wrapper's name.
			return m_wrapped.Convert(unitFrom, unitTo);
		}

		/// <summary>
		/// <para>Returns the value of the wrapped channel at the specified time.</para>
		/// </summary>
		/// <param name="time">The specified time.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if the time was valid, otherwise returns false.</returns>
		public override bool GetValueAtTime(long time, ref double value)
		{
			// Reference and out arguments pass through unchanged, so the caller sees exactly what
			// the wrapped channel writes.
			return m_wrapped.GetValueAtTime(time, ref value);
		}

		/// <summary>
		/// <para>Returns the value of the wrapped channel at the specified time.</para>
		/// </summary>
		/// <param name="time">The specified time.</param>
		/// <param name="mode">The interpolation of the value returned.</param>
		/// <param name="value">The value.</param>
		/// <param name="exactSample">True if the sample was at the exact nTime value.</param>
		/// <returns>True if the time was valid, otherwise returns false.</returns>
		public override bool GetValueAtTime(long time, InterpolationMode mode, out double value, out bool exactSample)
		{
			return m_wrapped.GetValueAtTime(time, mode, out value, out exactSample);
		}

		/// <summary>
		/// <para>Returns the timestamp at which the wrapped channel first has dValue while in the search region.</para>
		/// </summary>
		/// <param name="value">The specified value.</param>
		/// <param name="searchRegion">The region in which to search for the value. Must be a valid region or null.</param>
		/// <param name="mode">The interpolation mode of time entries.</param>
		/// <param name="time">The time when the value was found. Meaningless if returns false.</param>
		/// <param name="exactSample">True if the sample was at the exact time value.</param>
		/// <returns>True if the supplied dValue exists in the channel.</returns>
		public override bool GetTimeAtValue(double value, TimeRegion searchRegion, InterpolationMode mode, out long time, out bool exactSample)
		{
			return m_wrapped.GetTimeAtValue(value, searchRegion, mode, out time, out exactSample);
		}

		/// <summary>
		/// <para>Returns the subsequent sample value from the specified time.</para>
		/// </summary>
		/// <param name="nTime">The time from which the subsequent sample value needs to be determined.</param>
		/// <param name="dSampleValue">The value of the subsequent sample.</param>
		/// <returns>True if new sample exists.</returns>
		public override bool GetNextValue(ref long nTime, ref double dSampleValue)
		{
			return m_wrapped.GetNextValue(ref nTime, ref dSampleValue);
		}

		/// <summary>
		/// <para>Returns the subsequent sample value from the specified time.  Also returning whether a discontinuity is to follow.</para>
		/// </summary>
		/// <param name="nTime">The time from which the subsequent sample value needs to be determined.</param>
		/// <param name="dSampleValue">The value of the subsequent sample.</param>
		/// <param name="bDiscontinuity">A boolean value that flags the discontinuity.</param>
		/// <returns>True if new sample exists.</returns>
		public override bool GetNextValue(ref long nTime, ref double dSampleValue, out bool bDiscontinuity)
		{
			return m_wrapped.GetNextValue(ref nTime, ref dSampleValue, out bDiscontinuity);
		}

		/// <summary>
		/// <para>Returns the previous sample value from the specified time.</para>
		/// </summary>
		/// <param name="nTime">The time from which the previous sample value needs to be determined.</param>
		/// <param name="dSampleValue">The value of the previous sample.</param>
		/// <returns>True if new sample exists.</returns>
		public override bool GetPreviousValue(ref long nTime, ref double dSampleValue)
		{
			return m_wrapped.GetPreviousValue(ref nTime, ref dSampleValue);
		}

		/// <summary>
		/// <para>Returns the previous sample value from the specified time.  Also returning whether a discontinuity is to follow.</para>
		/// </summary>
		/// <param name="nTime">The time from which the previous sample value needs to be determined.</param>
		/// <param name="dSampleValue">The value of the previous sample.</param>
		/// <param name="bDiscontinuity">A boolean value that flags the discontinuity.</param>
		/// <returns>True if new sample exists.</returns>
		public override bool GetPreviousValue(ref long nTime, ref double dSampleValue, out bool bDiscontinuity)
		{
			return m_wrapped.GetPreviousValue(ref nTime, ref dSampleValue, out bDiscontinuity);
		}

		/// <summary>
		/// <para>Returns in integer representing the index of the nearest block to the given time.</para>
		/// </summary>
		/// <param name="nTime">The time at which the block is searched for.</param>
		/// <param name="bSearchForwards">True if you are searching forwards from nTime.</param>
		/// <returns>The determined block.</returns>
		public override int GetIndexOfNearestBlock(long nTime, bool bSearchForwards)
		{
			return m_wrapped.GetIndexOfNearestBlock(nTime, bSearchForwards);
		}

		#endregion

		#region Wrapped/delgated functionality

		/// <summary>
		/// <para>Returns the <see cref="DordaVio.DataAnalysis.IDataBlocks"/> of the channel.</para>
		/// </summary>
		public override DordaVio.DataAnalysis.IDataBlocks Data
		{
			get
			{
				// Read-only here; the block data always belongs to the wrapped channel.
				return m_wrapped.Data;
			}
		}

		/// <summary>
		/// <para>Returns the <see cref="DordaVio.DataAnalysis.QuantifiedName"/> of the channel.</para>
		/// </summary>
		public override QuantifiedName Name
		{
			get
			{
				// The one member not delegated; it always returns the name given at construction.
				return m_name;
			}
		}

		/// <summary>
		/// <para>Gets or sets the key flag on the channel</para>
		/// </summary>
		public override bool Key
		{
			get
			{
				return m_wrapped.Key;
			}
			set
			{
				m_wrapped.Key = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the cache results flag on the channel</para>
		/// </summary>
		public override bool CacheResults
		{
			get
			{
				return m_wrapped.CacheResults;
			}
			set
			{
				m_wrapped.CacheResults = value;
			}
		}

		/// <summary>
		/// <para>Finds the nearest value time nearest the desired time, within the specified mode, within the region specified by min and max.</para>
		/// </summary>
		/// <param name="nTime">The desired time.</param>
		/// <param name="searchMode">The mode in which to search.</param>
		/// <param name="nMinTime">The minimum time in which to search. Used if mode is SearchLimit.Limited.</param>
		/// <param name="nMaxTime">The maximum time in which to search. Used if mode is SearchLimit.Limited.</param>
		/// <param name="nBlock">The block that is found.</param>
		/// <param name="nPoint">The point in the block that is found.</param>
		/// <returns>True if no errors</returns>
		public override bool FindNearestValueTime(long nTime, SearchMode searchMode, long nMinTime, long nMaxTime, out int nBlock, out int nPoint)
		{
			// Block and point indices refer to the wrapped channel's data, which Data also
			// returns.
			return m_wrapped.FindNearestValueTime(nTime, searchMode, nMinTime, nMaxTime, out nBlock, out nPoint);
		}

		#endregion

		#region Private data members

		/// <summary>
		/// <para>The channel name to wrap.</para>
		/// </summary>
		private QuantifiedName m_name;

		/// <summary>
		/// <para>The channel to wrap.</para>
		/// </summary>
		private Channel m_wrapped;

		#endregion
	}
}
