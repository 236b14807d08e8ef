/*
 * Checks DataFactory's bookkeeping with a stub item and a subclass that exposes removal. Item's
 * ChangeState raises StateChanged, and its Dispose only records that it ran. The tests show that
 * Added fires once per batch, unknown keys report Unknown and Unavailable, a duplicate key throws,
 * and removal disposes items and skips missing keys. They also show that an item's state change is
 * reported as StatusChanged under its key, and that Dispose raises Terminating while the items are
 * still held and undisposed, before removing them.
 */
using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;
using Xunit;

namespace DataAnalysis.Tests
{
	public class DataFactoryTests
	{
		/// <summary>
		/// Stub data item whose only behaviour is raising StateChanged and recording that it was
		/// disposed.
		/// </summary>
		private sealed class Item : IData<string, double>
		{
			public Item(string name) { Name = name; }
			public string Name { get; private set; }
			public double Data { get { return 1; } }
			public DataSelection DataSelection { get { return null; } }
			public DataState State { get; set; }
			public DataAvailability Availability { get { return DataAvailability.Immediate; } }
			public bool Disposed { get; private set; }
			public event EventHandler<DataChangedEventArgs> DataChanged;
			public event EventHandler<StateChangedEventArgs> StateChanged;
			public event EventHandler AvailabilityChanged;
			public event EventHandler InternalStateChanging;
			public event EventHandler Terminating;
			public void ChangeState(DataState state)
			{
				State = state;
				// Raised straight on the event; the test relies on the factory having subscribed
				// when the item was added.
				StateChanged(this, new StateChangedEventArgs(this));
			}
			public void Dispose() { Disposed = true; }
		}

		private sealed class Factory : DataFactory<string, Item, double>
		{
			/// <summary>
			/// Passes several keys at once to the base class's Remove.
			/// </summary>
			public void RemoveItems(params string[] keys) { Remove(keys); }
		}

		[Fact]
		public void AddingRaisesAddedOnceForTheBatch()
		{
			var factory = new Factory();
			var added = new List<string>();
			factory.Added += (s, e) => added.AddRange(e.Names);

			// Both items are added in one call, so a single Added event carries both names.
			factory.Add(new Factory.KeyValuePair("a", new Item("a")), new Factory.KeyValuePair("b", new Item("b") { State = DataState.Valid }));

			Assert.Equal(new[] { "a", "b" }, added);
			Assert.Equal(2, factory.Keys.Count);
			Assert.Equal(DataState.Valid, factory.GetState("b"));
			// A key never added gives Unknown and Unavailable rather than throwing.
			Assert.Equal(DataState.Unknown, factory.GetState("c"));
			Assert.Equal(DataAvailability.Unavailable, factory.GetAvailability("c"));
			Assert.Throws<ArgumentException>(() => factory.Add(new Factory.KeyValuePair("a", new Item("a"))));
		}

		[Fact]
		public void RemovingDisposesTheItemsAndRaisesRemoved()
		{
			var factory = new Factory();
			var item = new Item("a");
			factory.Add(new Factory.KeyValuePair("a", item));
			var removed = new List<string>();
			factory.Removed += (s, e) => removed.AddRange(e.Names);

			// "missing" is not in the factory, so Removed lists only "a".
			factory.RemoveItems("a", "missing");

			Assert.True(item.Disposed);
			Assert.Equal(new[] { "a" }, removed);
			Assert.True(factory.Empty);
		}

		[Fact]
		public void AnItemsStateChangeIsReportedUnderItsName()
		{
			var factory = new Factory();
			var item = new Item("a");
			factory.Add(new Factory.KeyValuePair("a", item));
			var changed = new List<string>();
			factory.StatusChanged += (s, e) => changed.AddRange(e.Names);

			item.ChangeState(DataState.NoData);

			Assert.Equal(new[] { "a" }, changed);
		}

		[Fact]
		public void DisposingRaisesTerminatingThenRemovesEverything()
		{
			var factory = new Factory();
			var item = new Item("a");
			factory.Add(new Factory.KeyValuePair("a", item));
			var order = new List<string>();
			factory.Terminating += (s, e) => order.Add("terminating " + factory.Keys.Count);
			factory.Removed += (s, e) => order.Add("removed " + string.Join(",", e.Names));

			factory.Dispose();

			// Terminating fires while the one key is still present, and Removed follows.
			Assert.Equal(new[] { "terminating 1", "removed a" }, order);
			Assert.True(item.Disposed);
		}

		[Fact]
		public void TerminatingListenersSeeTheItemsNotYetDisposed()
		{
			var factory = new Factory();
			var item = new Item("a");
			factory.Add(new Factory.KeyValuePair("a", item));
			// Starts as true so the assertion fails if the handler never runs.
			bool disposedWhenTerminating = true;
			factory.Terminating += (s, e) => disposedWhenTerminating = factory.GetData("a").Disposed;

			factory.Dispose();

			Assert.False(disposedWhenTerminating);
			Assert.True(item.Disposed);
		}
	}
}
