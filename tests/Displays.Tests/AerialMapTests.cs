using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.Displays.AerialMap;
using DordaVio.Toolbox.Displays.AerialMap.Models;
using Xunit;

namespace Displays.Tests
{
	/// <summary>
	/// The aerial map's geometry: matching a point of the circuit map to a distance along a run
	/// (how the track map's segments are laid onto a run) and the angle rules of map locations.
	/// The map models themselves hold WPF brushes and cannot load under Mono.
	/// </summary>
	public class AerialMapTests
	{
		private const double Step = 1e-4;

		/// <summary>
		/// A run of 101 locations heading north in steps of 0.0001 degrees of latitude, with the
		/// circuit-map distance of each.
		/// </summary>
		private static List<MapLocationModel> NorthboundRun()
		{
			return Enumerable.Range(0, 101)
				.Select(i => new MapLocationModel(i, i * GPSCircuitMap.MapLength / 100, 52 + i * Step, 0, 0, 0))
				.ToList();
		}

		private static MapDistanceMaths Maths(List<MapLocationModel> run, out double length)
		{
			length = run.First().GetDistanceTo(run.Last());
			MapDistanceMaths maths = new MapDistanceMaths(MapSettings.Instance);
			maths.UpdateMap(run, length);
			return maths;
		}

		[Fact]
		public void TrackMapPointIsMatchedToTheDistanceAlongTheRun()
		{
			List<MapLocationModel> run = NorthboundRun();
			double length;
			MapDistanceMaths maths = Maths(run, out length);
			// Halfway between the 40th and 41st locations, a few metres to the east of the run.
			maths.CurrentLocation = new MapLocationModel(0, 0, 52 + 40.5 * Step, 0.00005, 0, 0);

			int index;
			double? distance = maths.GetBestMatchMapDistance(0, 0.4 * length, out index);

			Assert.Equal(40, index);
			Assert.Equal(0.405 * length, distance.Value, 0);
		}

		[Fact]
		public void MatchOutsideTheSearchWindowKeepsTheIndexAndAMatchBeforeTheStartIsClamped()
		{
			List<MapLocationModel> run = NorthboundRun();
			double length;
			MapDistanceMaths maths = Maths(run, out length);
			int index;

			// 0.0005 degrees of longitude (about 34 m) across the run is within range, but the
			// previous match lies far beyond the map-distance window of every close location.
			maths.CurrentLocation = new MapLocationModel(0, 0, 52 + 40 * Step, 0.0005, 0, 0);
			Assert.Null(maths.GetBestMatchMapDistance(7, length, out index));
			Assert.Equal(7, index);

			// Behind the first location: the inline component is negative, the result 0.
			maths.CurrentLocation = new MapLocationModel(0, 0, 52 - 2 * Step, 0, 0, 0);
			Assert.Equal(0.0, maths.GetBestMatchMapDistance(0, 0, out index));
			Assert.Equal(0, index);
		}

		[Fact]
		public void AnglesTakeTheShortWayRoundAndWrap()
		{
			Assert.Equal(-180.0, MapLocationModel.InterpolateLongitude(170, -170, 0.5, false), 9);
			Assert.Equal(0.0, MapLocationModel.InterpolateHeading(350, 10, 0.5, false), 9);
			Assert.Equal(20.0, MapLocationModel.AngleBetween(350, 10, false), 9);
			Assert.Equal(-20.0, MapLocationModel.AngleBetween(10, 350, false), 9);

			MapLocationModel start = new MapLocationModel(0, 0, 52, 0, 0, null);
			Assert.Equal(0.0, MapLocationModel.GetHeading(start, new MapLocationModel(0, 0, 52.001, 0, 0, null), false), 6);
			Assert.Equal(90.0, MapLocationModel.GetHeading(start, new MapLocationModel(0, 0, 52, 0.001, 0, null), false), 2);
		}

		[Fact]
		public void DistanceSplitsIntoAlongAndAcrossTheHeadingWithLeftPositive()
		{
			// Heading east: a point to the north lies to the left.
			MapLocationModel location = new MapLocationModel(0, 0, 52, 0, 0, 90);
			double inline;
			double perpendicular;

			location.GetComponentsOfDistanceTo(new MapLocationModel(0, 0, 52 + Step, 0, 0, 90), out inline, out perpendicular);

			Assert.Equal(0.0, inline, 3);
			Assert.Equal(location.GetDistanceTo(new MapLocationModel(0, 0, 52 + Step, 0, 0, 90)), perpendicular, 3);
			Assert.True(perpendicular > 11 && perpendicular < 11.2);
		}
	}
}
