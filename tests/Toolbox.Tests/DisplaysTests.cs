/*
 * Tests how channel names travel through drag and drop, and how SingleConfiguration<string> keeps
 * its names. Names stay sorted. Only as many are displayed as the limit given to the constructor
 * allows. The active name moves to a neighbour when it is removed. The ordering can be re-sorted,
 * moved by hand and synced to a flat list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SortOrder = DordaVio.DataAnalysis.SortOrder;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using Xunit;

namespace Toolbox.Tests
{
	public class DisplaysTests
	{
		[Fact]
		public void DraggedChannelNamesReachTheDropTarget()
		{
			// The names are written under the Channels format and read back as a Stream, in their
			// original order. An empty array gives back no names.
			IDataObject data = ControlDragDrop.CreateDataObject(ControlDragDrop.Channels, new[] { "Speed", "Oil Pressure" });

			Stream stream = (Stream)data.GetData(ControlDragDrop.Channels);

			Assert.Equal(new[] { "Speed", "Oil Pressure" }, ControlDragDrop.GetNames(stream));
			Assert.Empty(ControlDragDrop.GetNames((Stream)ControlDragDrop.CreateDataObject(ControlDragDrop.Metrics, new string[0]).GetData(ControlDragDrop.Metrics)));
		}

		[Fact]
		public void ADisplayShowsOnlyTheFirstNamesUpToItsLimit()
		{
			// A display limit of 2, no starting names and ascending order.
			var configuration = new SingleConfiguration<string>(2, null, SortOrder.Ascending);
			int namesChanged = 0;
			configuration.NamesChanged += (sender, e) => namesChanged++;

			configuration.Names.Add("Speed");
			configuration.Names.Add("Gear");
			configuration.Names.Add("Oil Pressure");

			// Names stay sorted whatever order they are added in, DisplayedNames takes the first
			// two, and each Add raises NamesChanged once. A limit of 0 is refused.
			Assert.Equal(new[] { "Gear", "Oil Pressure", "Speed" }, configuration.Names);
			Assert.Equal(new[] { "Gear", "Oil Pressure" }, configuration.DisplayedNames);
			Assert.False(configuration.IsDisplayed("Speed"));
			Assert.Equal(3, namesChanged);
			Assert.Throws<ArgumentException>(() => new SingleConfiguration<string>(0));
		}

		[Fact]
		public void TheActiveNameMovesToANeighbourWhenItIsRemoved()
		{
			// Removing B makes its next name, C, active. Removing C, now the last, falls back to
			// A. Removing the only name leaves no active name, and a name not in the list cannot
			// be made active.
			var configuration = new SingleConfiguration<string>(4, new[] { "A", "B", "C" }, SortOrder.Ascending);
			configuration.Active = "B";

			configuration.Names.Remove("B");
			Assert.Equal("C", configuration.Active);
			configuration.Names.Remove("C");
			Assert.Equal("A", configuration.Active);
			configuration.Names.Remove("A");
			Assert.Null(configuration.Active);
			Assert.Throws<ArgumentException>(() => configuration.Active = "Z");
		}

		[Fact]
		public void TheOrderingSortsMovesAndFollowsTheFlatList()
		{
			var configuration = new SingleConfiguration<string>(10, new[] { "B", "A", "C" }, SortOrder.Ascending);
			IOrdering<string> ordering = configuration.Ordering;

			// The configuration pages and the displays read and persist the sort order through IDefaultOrdering.
			var defaultOrdering = Assert.IsAssignableFrom<IDefaultOrdering>(ordering);
			defaultOrdering.DefaultSortOrder = SortOrder.Descending;
			Assert.Equal(new[] { "C", "B", "A" }, ordering);

			// The first move returns true. Repeating it returns false, because A is already at
			// index 0.
			Assert.True(ordering.Move("A", 0));
			Assert.False(ordering.Move("A", 0));
			Assert.Equal(new[] { "A", "C", "B" }, configuration.DisplayedNames);
			Assert.Throws<ArgumentException>(() => ordering.Move("Z", 0));

			// C, which is missing from the flat list, drops out, and the new D comes first. A and
			// B keep their moved order rather than the list's.
			ordering.SyncWithFlatList(new[] { "B", "D", "A" });
			Assert.Equal(new[] { "D", "A", "B" }, ordering);
		}
	}
}
