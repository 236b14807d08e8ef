using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A named data item of a data selection (a channel, event set, metric, constant, blob...).
	/// </summary>
	public interface IData<TKey, TData> : IDisposable
	{
		TKey Name { get; }

		TData Data { get; }

		DataSelection DataSelection { get; }

		DataState State { get; }

		DataAvailability Availability { get; }

		event EventHandler<DataChangedEventArgs> DataChanged;

		event EventHandler<StateChangedEventArgs> StateChanged;

		event EventHandler AvailabilityChanged;

		event EventHandler InternalStateChanging;

		event EventHandler Terminating;
	}

	/// <summary>
	/// A keyed source of data items, such as a plug-in's channels.
	/// </summary>
	public interface IDataFactory<TKey, TValue, TData> : IDisposable
	{
		ReadOnlyCollection<TKey> Keys { get; }

		DataSelection DataSelection { get; set; }

		bool Contains(TKey key);

		TValue GetData(TKey key);

		Icon GetIcon(TKey key);

		DataState GetState(TKey key);

		DataAvailability GetAvailability(TKey key);

		event EventHandler<NamesChangedEventArgs<TKey>> Added;

		event EventHandler<NamesChangedEventArgs<TKey>> Removed;

		event EventHandler<NamesChangedEventArgs<TKey>> IconsChanged;

		event EventHandler<NamesChangedEventArgs<TKey>> StatusChanged;

		event EventHandler Terminating;
	}
}
