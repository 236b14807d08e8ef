namespace DordaVio.DataAccess
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provides data for the <see cref="TelemetryStream.RequestedChannelsChanged"/> event.
	/// </summary>
	public sealed class RequestedChannelsChangedEventArgs : EventArgs
	{
		private IEnumerable<long> m_addedIds;
		private IEnumerable<long> m_removedIds;

		/// <summary>
		/// Initializes a new instance of the <see cref="RequestedChannelsChangedEventArgs"/> class.
		/// </summary>
		/// <param name="addedIds">The sequence of added channel identifiers.</param>
		/// <param name="removedIds">The sequence of removed channel identifiers.</param>
		public RequestedChannelsChangedEventArgs( IEnumerable<long> addedIds, IEnumerable<long> removedIds )
		{
			// Both sequences are stored by reference and are neither copied nor enumerated. A lazy
			// sequence is evaluated again each time a handler reads it.
			m_addedIds = addedIds;
			m_removedIds = removedIds;

			// The fields are assigned first, but a null argument still makes the constructor
			// throw, so no instance with a null sequence is ever returned. Empty sequences are
			// accepted.
			if( addedIds == null )
			{
				throw new ArgumentNullException( "addedIds" );
			}
			if( removedIds == null )
			{
				throw new ArgumentNullException( "removedIds" );
			}
		}

		/// <summary>
		/// Gets a sequence of stream identifiers whose addition resulted in requested channels being changed.
		/// </summary>
		/// <value>The added stream identifiers.</value>
		public IEnumerable<long> AddedIds { get { return m_addedIds; } }

		/// <summary>
		/// Gets a sequence of stream identifiers whose removal resulted in requested channels being changed.
		/// </summary>
		/// <value>The removed stream identifiers.</value>
		public IEnumerable<long> RemovedIds { get { return m_removedIds; } }
	}
}
