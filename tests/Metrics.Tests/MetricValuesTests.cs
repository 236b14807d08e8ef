using System;
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Metrics;
using Xunit;

namespace Metrics.Tests
{
	/// <summary>
	/// The values of the lap table over outings whose samples are in SI (m/s): converted from SI to
	/// the metric's unit, a sample at a lap marker in one lap only, and each read of a metric's data
	/// an object of its own.
	/// </summary>
	public class MetricValuesTests
	{
		private static string Write(string text)
		{
			string path = Path.Combine(Path.GetTempPath(), "Metrics.Tests-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, text);
			return path;
		}

		private static TimeRegionsMetricTable LapTable(string outing)
		{
			var adm = new HostADM();
			var dataSelection = (HostDataSelection)adm.Tasks.AddNew().AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(Write(outing));
			dataSelection.AddDataFactories(new DataFactoryBase<TopSpeedMaths> { ADM = adm });
			var table = new TimeRegionsMetricTable { TaskSource = new DesignerSingleDataSelectionSource { Source = adm, TaskIndex = 0, DataSelectionIndex = 0 } };
			table.Names.Add(MetricTablesTests.TopSpeed);
			MetricTablesTests.RunDispatcher();
			return table;
		}

		private static string[] TopSpeeds(TimeRegionsMetricTable table, int laps)
		{
			var cells = table.ToExportTable().GetCells(true);
			return Enumerable.Range(1, laps).Select(c => cells[2, c].Text).ToArray();
		}

		[Fact]
		public void TheTableConvertsTheStoredSiValueToTheMetricsUnitInAnyRegion()
		{
			// 44.4444 m/s is 160 kph.
			TimeRegionsMetricTable table = LapTable("time Speed[m/s]\n0 10\n1 44.44444444\n");

			Assert.Equal(new[] { "160.0" }, TopSpeeds(table, 1));
		}

		[Fact]
		public void ASampleAtALapMarkerCountsInTheLapItStartsOnly()
		{
			// 50 m/s (180 kph) is logged at the marker; the last lap keeps the last sample.
			TimeRegionsMetricTable table = LapTable("lap 1.0\ntime Speed[m/s]\n0 10\n1 50\n1.5 20\n2 30\n");

			Assert.Equal(new[] { "36.0", "180.0" }, TopSpeeds(table, 2));
		}

		[Fact]
		public void TheDurationStatisticStaysInSecondsForAMetricShownInItsOwnUnit()
		{
			// One lap of 2 s; the metric is a speed shown in kph.
			TimeRegionsMetricTable table = LapTable("time Speed[m/s]\n0 10\n2 20\n");
			DataSelectionItem item = table.DataSelectionItems.Single();
			Metric metric = item.DataSelection.GetMetric(MetricTablesTests.TopSpeed);

			Assert.Equal(2.0, item.GetStatisticInDisplayUnit(SummaryStatistic.Duration, metric), 6);
		}

		[Fact]
		public void AMetricReadByTheTableStillReportsTheReloadedOuting()
		{
			TimeRegionsMetricTable table = LapTable("time Speed[m/s]\n0 10\n1 20\n");
			DataSelectionItem item = table.DataSelectionItems.Single();
			Assert.Equal("72.0", TopSpeeds(table, 1)[0]);
			Metric metric = item.DataSelection.GetMetric(MetricTablesTests.TopSpeed);
			int changes = 0;
			metric.DataChanged += (sender, e) => changes++;

			item.DataSelection.Outing = new HostOutingFactory().GetOuting(Write("time Speed[m/s]\n0 10\n1 30\n"));

			Assert.NotEqual(0, changes);
			Assert.Equal("108.0", TopSpeeds(table, 1)[0]);
		}
	}
}
