using System;
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels;
using Xunit;

namespace MetricOverviewChart.Tests
{
	/// <summary>
	/// The Metric Overview Chart's X axis over the host stand-in's data selections. The chart
	/// (ChartViewModel.UpdateXAxis) takes the regions of every data selection shown, one position
	/// per region identifier, so lap 2 of two outings shares one place. The rest of the display
	/// is WPF (the control, its view models and the chart), which does not load under Mono.
	/// </summary>
	public class ChartAxisTests : IDisposable
	{
		private readonly string m_threeLaps = Path.GetTempFileName();
		private readonly string m_twoLaps = Path.GetTempFileName();
		private readonly ADM m_adm = new HostADM();
		private readonly Task m_task;

		public ChartAxisTests()
		{
			File.WriteAllText(m_threeLaps, "lap 1.0\nlap 2.0\ntime Speed\n0.0 10\n1.5 20\n3.0 30\n");
			File.WriteAllText(m_twoLaps, "lap 1.5\ntime Speed\n0.0 12\n1.0 22\n3.0 32\n");
			m_task = m_adm.Tasks.AddNew();
			foreach (var file in new[] { m_threeLaps, m_twoLaps })
				m_task.AddDataSelection().Outing = new HostOutingFactory().GetOuting(file);
		}

		public void Dispose()
		{
			m_adm.Dispose();
			File.Delete(m_threeLaps);
			File.Delete(m_twoLaps);
		}

		[Fact]
		public void LapsOfAllDataSelectionsTakeOnePositionPerIdentifier()
		{
			var regions = m_task.DataSelections.Cast<DataSelection>().SelectMany(ds => ds.TimeRegions).ToList();

			var positions = regions.Distinct(TimeRegionIdentifierComparer.Instance).OrderBy(tr => tr.Identifier).Select(tr => tr.Identifier);

			Assert.Equal(5, regions.Distinct().Count());
			Assert.Equal(new[] { 1.0, 2.0, 3.0 }, positions);
		}
	}
}
