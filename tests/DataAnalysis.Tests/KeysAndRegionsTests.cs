/*
 * Checks two key types through their public behaviour. QuantifiedName is tested as a dictionary
 * key, as a sortable value and as a text form that parses back. TimeRegion is tested as an
 * interval whose intersection counts a shared endpoint, and for its optional numeric identifier.
 * Each test builds fresh values, so no state passes between tests and they can run in any order.
 */
using System;
using System.Collections.Generic;
using DordaVio;
using DordaVio.DataAnalysis;
using Xunit;

namespace DataAnalysis.Tests
{
	public class KeysAndRegionsTests
	{
		[Fact]
		public void QuantifiedNamesAreEqualByNameAndQuantityAndKeyADictionary()
		{
			var speed = new QuantifiedName("Speed", Quantity.Velocity);
			var keys = new Dictionary<QuantifiedName, int> { { speed, 1 } };

			Assert.True(keys.ContainsKey(new QuantifiedName("Speed", Quantity.Velocity)));
			Assert.False(keys.ContainsKey(new QuantifiedName("Speed", Quantity.Length)));
			// Name comparison is case-sensitive: "speed" differs from "Speed" even with the same
			// quantity, so the lookup misses.
			Assert.False(keys.ContainsKey(new QuantifiedName("speed", Quantity.Velocity)));
			Assert.True(speed == new QuantifiedName("Speed", Quantity.Velocity));
		}

		[Fact]
		public void QuantifiedNamesOrderByNameThenQuantity()
		{
			var names = new List<QuantifiedName>
			{
				new QuantifiedName("Speed", Quantity.Velocity),
				new QuantifiedName("Brake", Quantity.Ratio),
				new QuantifiedName("Speed", Quantity.Length)
			};
			names.Sort();

			Assert.Equal("Brake", names[0].Name);
			// Two entries share the name Speed, so the quantity breaks the tie and Length sorts
			// before Velocity.
			Assert.Equal(Quantity.Length, names[1].Quantity);
			Assert.Equal(Quantity.Velocity, names[2].Quantity);
		}

		[Fact]
		public void QuantifiedNameTextFormReadsBack()
		{
			var name = new QuantifiedName("Lap Distance", Quantity.Length);

			// ToString output passed to the string constructor rebuilds an equal name, quantity
			// included. A name without a quantity prints as the bare name, and square brackets
			// inside a name survive as part of the name.
			Assert.Equal(name, new QuantifiedName(name.ToString()));
			Assert.Equal("Gear", new QuantifiedName("Gear").ToString());
			Assert.Equal("Odd [name]", new QuantifiedName("Odd [name]").Name);
		}

		[Fact]
		public void TimeRegionsIntersectWhenTheyShareAnInstant()
		{
			var lap = new TimeRegion(10, 20);

			// End 20 and start 20 touch at one instant, which counts as intersecting; a start of
			// 21 leaves a gap, so those regions do not intersect.
			Assert.True(lap.Intersects(new TimeRegion(20, 30)));
			Assert.False(lap.Intersects(new TimeRegion(21, 30)));
			Assert.True(TimeRegion.EntireOuting.Intersects(lap));
			Assert.Equal(new TimeRegion(15, 20), lap.Intersection(new TimeRegion(15, 40)));
			// A region with no overlap gives null rather than an empty region, and a start after
			// the end is refused at construction.
			Assert.Null(lap.Intersection(new TimeRegion(0, 9)));
			Assert.Throws<ArgumentException>(() => new TimeRegion(5, 4));
		}

		[Fact]
		public void TimeRegionIdentifierIsOptional()
		{
			Assert.False(new TimeRegion(0, 1).HasIdentifier);
			// The two-argument form carries no identifier, so HasIdentifier is false; this
			// five-argument form carries a label and identifier 3.
			var lap = new TimeRegion(0, 1, "Lap 3", false, 3);
			Assert.True(lap.HasIdentifier);
			Assert.Equal(3, lap.Identifier);
		}
	}
}
