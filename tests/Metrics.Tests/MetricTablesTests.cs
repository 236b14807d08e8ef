/*
 * Defines a top-speed metric tool and drives the lap, outing-comparison and between-events metric
 * tables over the sample outing. It also holds the helpers the export and value tests reuse.
 * NewSource joins the tool to a data selection of a fresh host ADM. After a metric is added to a
 * table, RunDispatcher must be called so the queued change runs before the table is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Metrics;
using DordaVio.Toolbox.Metrics.Export;
using Xunit;

// The host stand-in's ADMs share one global metric property factory (as the native host's do),
// which is not made for use from several threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Metrics.Tests
{
	/// <summary>
	/// A metric tool as the plug-ins write one: the top speed of a region.
	/// </summary>
	public sealed class TopSpeedMaths : DataFactoryMaths
	{
		/// <summary>
		/// Registers the metric when the maths object is initialized.
		/// </summary>
		protected override void Initialize()
		{
			AddMetric(TopSpeed);
		}

		[MetricInfo("Top Speed", "The highest speed", Quantity.Velocity, Unit.Kph, 1)]
		public static Scalar TopSpeed()
		{
			// Takes the highest sample of the Speed channel over the region being evaluated.
			return Statistics.Max(Channel.GetChannel("Speed", Quantity.Velocity));
		}
	}

	public class MetricTablesTests
	{
		/// <summary>
		/// The tables select the metric by this name and quantity, which match the MetricInfo
		/// attribute above.
		/// </summary>
		internal static readonly QuantifiedName TopSpeed = new QuantifiedName("Top Speed", Quantity.Velocity);

		/// <summary>
		/// The sample outing in a data selection of the host stand-in, with the top-speed tool joined to it.
		/// </summary>
		internal static DesignerSingleDataSelectionSource NewSource()
		{
			var adm = new HostADM();
			var dataSelection = (HostDataSelection)adm.Tasks.AddNew().AddDataSelection();
			// The sample outing file is copied next to the test assembly, so the path is built
			// from the base directory.
			dataSelection.Outing = new HostOutingFactory().GetOuting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
			dataSelection.AddDataFactories(new DataFactoryBase<TopSpeedMaths> { ADM = adm });
			// Index 0 for both task and data selection points at the single ones just added.
			return new DesignerSingleDataSelectionSource { Source = adm, TaskIndex = 0, DataSelectionIndex = 0 };
		}

		/// <summary>
		/// Runs what the table queued on this thread's dispatcher (a metric-list change).
		/// </summary>
		internal static void RunDispatcher()
		{
			var frame = new DispatcherFrame();
			// The callback is queued at Background priority, below the normal priorities, so work
			// queued before it runs first. The callback then ends the frame so that PushFrame
			// returns.
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(_ => frame.Continue = false), null);
			Dispatcher.PushFrame(frame);
		}

		[Fact]
		public void TheLapTableShowsEachLapsMetricValueAndTheStatistics()
		{
			var table = new TimeRegionsMetricTable { ShowMinimum = true, ShowMaximum = true, TaskSource = NewSource() };
			table.Names.Add(TopSpeed);
			RunDispatcher();

			DataSelectionItem item = table.DataSelectionItems.Single();
			// RegionNames is indexed by region, then column.
			Assert.Equal(new[] { "Lap 1", "Lap 2", "Lap 3" }, Enumerable.Range(0, 3).Select(i => item.RegionNames[i, 0]));
			Table export = table.ToExportTable();
			var cells = export.GetCells(true);
			// In the export cells, row 0 holds the outing caption and row 2 holds the metric row.
			Assert.Equal("sample-outing", cells[0, 1].Text);
			Assert.Equal("Top Speed (kph)", cells[2, 0].Text);
			Assert.Equal(new[] { "160.0", "143.9", "118.7", "118.7", "160.0" }, Enumerable.Range(1, 5).Select(c => cells[2, c].Text));
		}

		[Fact]
		public void TheLapTableLeavesOutTheOutAndInLapsAndOrdersTheLaps()
		{
			var table = new TimeRegionsMetricTable { TaskSource = NewSource() };
			DataSelectionItem item = table.DataSelectionItems.Single();

			table.IncludeOutLaps = false;
			table.IncludeInLaps = false;
			// Leaving out the first (out) lap and the last (in) lap leaves only Lap 2.
			Assert.Equal(new[] { "Lap 2" }, item.TimeRegions.Select(r => r.Description));

			table.IncludeOutLaps = true;
			table.IncludeInLaps = true;
			table.LapOrdering = LapOrdering.Descending;
			Assert.Equal(new[] { "Lap 3", "Lap 2", "Lap 1" }, item.TimeRegions.Select(r => r.Description));

			// Above average: only laps longer than the mean of 4, 4 and 2 seconds.
			table.LapOrdering = LapOrdering.Ascending;
			table.MinimumDuration = MinimumTimeRegionDuration.AboveAverage;
			// The mean is (4 + 4 + 2) / 3, about 3.33 s, so the 4 s laps stay and the 2 s Lap 3 is
			// dropped.
			Assert.Equal(new[] { "Lap 1", "Lap 2" }, item.TimeRegions.Select(r => r.Description));
		}

		[Fact]
		public void TheOutingTableShowsAColumnPerOuting()
		{
			DesignerSingleDataSelectionSource source = NewSource();
			string path = Path.Combine(Path.GetTempPath(), "Metrics.Tests-" + Guid.NewGuid().ToString("N") + ".txt");
			// This outing has no lap markers, and its top speed is 130.
			File.WriteAllText(path, "time Speed[kph]\n0 100\n1 130\n2 110\n");
			var second = (HostDataSelection)source.Task.AddDataSelection();
			second.Outing = new HostOutingFactory().GetOuting(path);
			second.AddDataFactories(new DataFactoryBase<TopSpeedMaths> { ADM = source.Source });
			var table = new OutingComparisonMetricTable { ShowMaximum = true, TaskSource = source };
			table.Names.Add(TopSpeed);
			RunDispatcher();

			var cells = table.ToExportTable().GetCells(true);

			Assert.Equal(new[] { "", "sample-outing", Path.GetFileNameWithoutExtension(path), "Max" }, Enumerable.Range(0, 4).Select(c => cells[0, c].Text));
			// The Max column is the larger of 160 and 130.
			Assert.Equal(new[] { "Top Speed (kph)", "160.0", "130.0", "160.0" }, Enumerable.Range(0, 4).Select(c => cells[1, c].Text));
		}

		[Fact]
		public void TheBetweenEventsTableHasARegionFromEachStartEventToTheNextEndEvent()
		{
			var table = new BetweenEventsMetricTable { TaskSource = NewSource() };
			table.Names.Add(TopSpeed);
			RunDispatcher();
			DataSelectionItem item = table.DataSelectionItems.Single();

			// No events chosen: one placeholder region without a value (shown as "-", exported empty).
			Assert.Equal("No Regions", item.RegionNames[0, 0]);
			// Row 3 is the metric row; its placeholder value exports as an empty cell.
			Assert.Equal("", table.ToExportTable().GetCells(true)[3, 1].Text);
			Assert.Equal("-", table.FormatValue(0, item.GetMetricValue(0, 0)));

			table.SetEvents("Alarms", "Driver");

			var cells = table.ToExportTable().GetCells(true);
			// Each event row holds the event set's name and the event's time.
			Assert.Equal(new[] { "Alarms", "00:02.500" }, new[] { cells[1, 0].Text, cells[1, 1].Text });
			Assert.Equal(new[] { "Driver", "00:06.000" }, new[] { cells[2, 0].Text, cells[2, 1].Text });
			// The metric value over the region between the two events.
			Assert.Equal("160.0", cells[3, 1].Text);
		}

		[Fact]
		public void ASavedLapTableKeepsItsMetricsAndSettingsAndANewerOneIsRefused()
		{
			var table = new TimeRegionsMetricTable { ShowMinimum = true, IncludeOutLaps = false, LapOrdering = LapOrdering.Descending };
			table.Names.Add(TopSpeed);
			var info = new SerializationInfo(typeof(TimeRegionsMetricTable), new FormatterConverter());
			// GetObjectData writes the table into info, and the serialization constructor reads it
			// back.
			table.GetObjectData(info, default(StreamingContext));

			var loaded = new TimeRegionsMetricTable(info, default(StreamingContext));

			Assert.Equal(new[] { TopSpeed }, loaded.Names);
			Assert.True(loaded.ShowMinimum);
			Assert.False(loaded.IncludeOutLaps);
			Assert.Equal(LapOrdering.Descending, loaded.LapOrdering);

			var newer = new SerializationInfo(typeof(TimeRegionsMetricTable), new FormatterConverter());
			foreach (SerializationEntry entry in info)
			{
				// Every entry is copied except LapFileVersion, which is raised to 3. The
				// constructor then refuses that version.
				newer.AddValue(entry.Name, entry.Name == "LapFileVersion" ? 3 : entry.Value, entry.ObjectType);
			}
			Assert.Throws<PersistenceVersionTooNewException>(() => new TimeRegionsMetricTable(newer, default(StreamingContext)));
		}
	}
}
