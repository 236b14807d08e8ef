using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays.GridDisplay;
using DordaVio.Toolbox.Displays.Times;
using Xunit;

namespace HostFramework.Tests
{
	/// <summary>
	/// DordaVio.Toolbox.Displays.Times's displays, created directly (as tests begin behind the host's licence check), fed by the
	/// host's display source over the host stand-in's model.
	/// </summary>
	public class TimeDisplaysTests
	{
		/// <summary>
		/// With null, the sample outing beside the test binaries is used; otherwise the text goes
		/// to a freshly named temp file, so no two tests share a file.
		/// </summary>
		internal static Task NewTask(string outingText)
		{
			ADM adm = new HostADM();
			Task task = adm.Tasks.AddNew();
			string path = outingText == null
				? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt")
				: Path.Combine(Path.GetTempPath(), "HostFramework-" + Guid.NewGuid().ToString("N") + ".txt");
			if (outingText != null)
			{
				File.WriteAllText(path, outingText);
			}
			task.AddDataSelection().Outing = new HostOutingFactory().GetOuting(path);
			return task;
		}

		/// <summary>
		/// The rows the display paints (BaseGridDisplay.Draw reads Entries; painting itself needs
		/// gdi32, which Mono does not have).
		/// </summary>
		private static List<RowEntry> Rows(BaseGridDisplay display)
		{
			// Entries is non-public, so it is fetched by reflection, and the cast expects RowEntry
			// items.
			var entries = typeof(BaseGridDisplay).GetProperty("Entries", BindingFlags.Instance | BindingFlags.NonPublic);
			return ((IEnumerable<RowEntry>)entries.GetValue(display, null)).ToList();
		}

		[Fact]
		public void TimeOfDayShowsTheClockTimeOfEachDataSelectionAtTheCursor()
		{
			Task task = NewTask(null);
			// The expected 10:30:02.500 here and 10:30:04.000 after the move imply the sample
			// outing starts at 10:30:00, with the cursor added to that start.
			task.Cursor = Time.FromSeconds(2.5);
			using (var source = new DisplaySource { Source = task.ADM, TaskIndex = 0 })
			using (var display = new TimeOfDayDisplay { Source = source })
			{
				List<RowEntry> rows = Rows(display);

				Assert.Equal(new object[] { "Outing", "Date", "Time" }, rows[0].Values);
				Assert.Equal(new object[] { "sample-outing", new DateTime(2024, 5, 1).ToLongDateString(), "10:30:02.500" }, rows[1].Values);

				// The display is not rebuilt; the next Rows call must already reflect the new
				// cursor.
				task.Cursor = Time.FromSeconds(4);
				Assert.Equal("10:30:04.000", Rows(display)[1].Values[2]);
			}
		}

		[Fact]
		public void TimeOfDayRawFormatShowsTicksAndNoDate()
		{
			Task task = NewTask(null);
			task.Cursor = Time.FromSeconds(1.25);
			using (var source = new DisplaySource { Source = task.ADM, TaskIndex = 0 })
			using (var display = new TimeOfDayDisplay { Source = source, TimeDisplayFormat = TimeOfDayDisplay.HourFormat.Raw })
			{
				long time = task.DataSelections[0].StartTime + task.Cursor;
				RowEntry row = Rows(display)[1];

				Assert.False(display.ShowDate);
				Assert.Equal(string.Empty, row.Values[1]);
				// Ticks run at 10,000,000 per second, so whole seconds come first and then seven
				// fraction digits, e.g. 12,500,000 becomes "1.2500000".
				Assert.Equal(string.Format("{0}.{1:D7}", time / 10000000, time % 10000000), row.Values[2]);
			}
		}

		[Fact]
		public void TimeOfDayShowsNoTimeForAnOutingWithoutADate()
		{
			Task task = NewTask("time Speed[kph]\n0.0 100\n1.0 110\n");
			using (var source = new DisplaySource { Source = task.ADM, TaskIndex = 0 })
			using (var display = new TimeOfDayDisplay { Source = source })
			{
				// The outing has a header and two samples but no date, so the date and time cells
				// both show "-".
				Assert.Equal(new object[] { "-", "-" }, Rows(display)[1].Values.Skip(1).ToArray());
			}
		}
	}
}
