using System.Linq;
using DordaVio;
using DordaVio.Toolbox.Controls.Controls;
using DordaVio.Toolbox.Controls.Definitions;
using Xunit;

namespace Plugins.Tests
{
	/// <summary>
	/// The control library (DordaVio.Toolbox.Controls): the filter by which the name lists show names, and the units a
	/// value editor offers.
	/// </summary>
	public class ControlsTests
	{
		[Fact]
		public void FilterMatchesNamesHoldingItsTextInAnyCaseAndReportsOnlyRealChanges()
		{
			var filter = new NameFilter();
			int changes = 0;
			filter.FilterChanged += (sender, e) => changes++;
			Assert.True(filter.IsMatch("Engine Speed"));

			filter.Text = "speed";
			filter.Text = "speed";

			Assert.Equal(1, changes);
			Assert.True(filter.IsMatch("Engine Speed"));
			Assert.False(filter.IsMatch("Oil Pressure"));
		}

		[Fact]
		public void AValueOffersTheUnitsOfItsQuantityByTheirNamesInThatQuantity()
		{
			// Kph and Centigrade share their numbers with SquareKilometre and KilogramForce.
			var speed = new VariableUnitValue { Quantity = Quantity.Velocity };
			var temperature = new VariableUnitValue { Quantity = Quantity.Temperature };

			Assert.Contains("kilometres per hour", speed.Units.Where(u => u.Key == Unit.Kph).Select(u => u.Value));
			Assert.Contains("centigrade", temperature.Units.Where(u => u.Key == Unit.Centigrade).Select(u => u.Value));
		}
	}
}
