using DordaVio.Toolbox.Controls.Controls;
using Xunit;

namespace Plugins.Tests
{
	/// <summary>
	/// The control library (024): the filter by which the name lists show names.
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
	}
}
