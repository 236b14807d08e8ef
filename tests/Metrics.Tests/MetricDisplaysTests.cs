using System.Linq;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Metrics;
using Xunit;

namespace Metrics.Tests
{
	/// <summary>
	/// The parts of DordaVio.Toolbox.Displays.Metric's WPF displays that run without WPF.
	/// </summary>
	public class MetricDisplaysTests
	{
		/// <summary>
		/// The between-events display's Select Events: the dialog's view model offers the event sets
		/// of the table's data selections, and the display hands the choice to the table.
		/// </summary>
		[Fact]
		public void TheEventChoiceOffersTheEventSetsOfTheDataSelections()
		{
			var table = new BetweenEventsMetricTable { TaskSource = MetricTablesTests.NewSource() };
			var choice = new EventSelectionViewModel(table.DataSelectionItems) { StartEvent = table.StartEventName, EndEvent = table.EndEventName };

			Assert.Equal(new[] { "Alarms", "Driver" }, choice.EventNames);
			choice.StartEvent = "Driver";
			choice.EndEvent = "Driver";
			table.SetEvents(choice.StartEvent, choice.EndEvent);

			// Start and end in the same event set: there is one event, so no region closes.
			Assert.Equal("No Regions", table.DataSelectionItems.Single().RegionNames[0, 0]);
		}
	}
}
