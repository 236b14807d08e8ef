/*
 * Runs the sample outing's lap table through the Excel, XML, MATLAB and tab-delimited exporters
 * and reads back what each one wrote. LapTables supplies the outing information tables first and
 * the metric table last, and each export goes to a fresh file name under a Metrics.Tests folder in
 * the temp directory. A successful export returns true. A refused one returns false with its
 * reason in the out message, which the tests also pass as the failure text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AnalysisHost.Model;
using ClosedXML.Excel;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Metrics;
using DordaVio.Toolbox.Metrics.Export;
using Xunit;

namespace Metrics.Tests
{
	/// <summary>
	/// The exports of a metric display: the outing information tables, then the metric table, as
	/// MetricDisplay.ExportTables hands them to each exporter.
	/// </summary>
	public class MetricExportTests
	{
		/// <summary>
		/// The table shows the minimum and maximum as well as each lap. RunDispatcher must run
		/// after the metric is added so the queued change is handled before the tables are built.
		/// The outing information tables come first; the workbook's sheet order follows this order.
		/// </summary>
		private static Table[] LapTables()
		{
			var table = new TimeRegionsMetricTable { ShowMinimum = true, ShowMaximum = true, TaskSource = MetricTablesTests.NewSource() };
			table.Names.Add(MetricTablesTests.TopSpeed);
			MetricTablesTests.RunDispatcher();
			return table.ToOutingInfoTables().Concat(new[] { table.ToExportTable() }).ToArray();
		}

		private static string NewPath(string extension)
		{
			// A GUID file name keeps the files of separate tests and runs apart.
			return Path.Combine(Path.GetTempPath(), "Metrics.Tests", Guid.NewGuid().ToString("N") + extension);
		}

		[Fact]
		public void TheExcelFileExportWritesAWorksheetPerTable()
		{
			string path = NewPath(".xlsx");
			string message;

			// The second argument true asks for a file. False, as the refusal test shows, asks to
			// show the data in Excel. The progress callback is ignored.
			Assert.True(Excel.Export(LapTables(), true, path, FileFormat.Excel, _ => { }, out message), message);

			using (var workbook = new XLWorkbook(path))
			{
				Assert.Equal(new[] { "Outing Information", "Metric Data" }, workbook.Worksheets.Select(w => w.Name));
				IXLWorksheet info = workbook.Worksheet("Outing Information");
				Assert.Equal("Caption", info.Cell(1, 1).GetString());
				Assert.Equal("sample-outing", info.Cell(1, 2).GetString());
				IXLWorksheet metrics = workbook.Worksheet("Metric Data");
				// The outing's caption spans its three laps and two statistics.
				Assert.Equal("sample-outing", metrics.Cell(1, 2).GetString());
				// Columns B to F are five cells: three laps plus the Min and Max columns.
				Assert.Equal("B1:F1", metrics.MergedRanges.Single().RangeAddress.ToString());
				Assert.Equal(new[] { "Lap 1", "Lap 2", "Lap 3", "Min", "Max" }, Enumerable.Range(2, 5).Select(c => metrics.Cell(2, c).GetString()));
				// The laps give 160.0, 143.9 and 118.7. Min is therefore 118.7 and Max 160.0.
				Assert.Equal(new[] { "Top Speed (kph)", "160.0", "143.9", "118.7", "118.7", "160.0" }, Enumerable.Range(1, 6).Select(c => metrics.Cell(3, c).GetString()));
			}
		}

		[Fact]
		public void TheOutingInformationLabelsEachPropertyByItsFirstName()
		{
			// The first table holds the outing information, with each property's label in column
			// 0.
			var cells = LapTables()[0].GetCells(true);

			// Track Name and Outing Number have aliases (Venue, Number) of the same value.
			Assert.Equal(new[] { "Caption", "Source", "Driver Name", "Track Name", "Outing Number", "Outing Date Time" },
				Enumerable.Range(0, cells.GetLength(0)).Select(r => cells[r, 0].Text));
		}

		[Fact]
		public void TheExcelExportRefusesWhatItCannotDo()
		{
			string message;
			// There is no Excel application here to show the data in.
			Assert.False(Excel.Export(LapTables(), false, string.Empty, FileFormat.Excel, _ => { }, out message));
			Assert.Equal("A supported version of Excel is required to use this functionality.", message);
			// An empty path is refused even when a file is asked for.
			Assert.False(Excel.Export(LapTables(), true, string.Empty, FileFormat.Excel, _ => { }, out message));
			Assert.Equal("Invalid file path", message);
			// The Excel exporter refuses a MATLAB format even with a valid path.
			Assert.False(Excel.Export(LapTables(), true, NewPath(".m"), FileFormat.Matlab, _ => { }, out message));
			Assert.Equal("Invalid file format", message);
		}

		[Fact]
		public void TheXmlExportWritesEachOutingsPropertiesRegionsAndResults()
		{
			string path = NewPath(".xml");
			string message;

			Assert.True(Xml.Export(LapTables(), true, path, FileFormat.Xml, _ => { }, out message), message);

			// The export document's elements are in this namespace; its attributes are not.
			XNamespace ns = "http://schemas.qualefen.com/tbx.metricsexport/v1";
			XElement outing = XDocument.Load(path).Root.Element(ns + "Outing");
			Assert.Equal("sample-outing", (string)outing.Attribute("Caption"));
			Assert.Contains("Snetterton", outing.Element(ns + "Properties").Elements().Select(p => (string)p.Attribute("Value")));
			// Region names are written inside single quotes.
			Assert.Equal(new[] { "'Lap 1'", "'Lap 2'", "'Lap 3'", "'Min'", "'Max'" }, outing.Element(ns + "Regions").Elements().Select(r => (string)r.Attribute("Name")));
			XElement metric = outing.Element(ns + "Metrics").Element(ns + "Metric");
			Assert.Equal("Top Speed", (string)metric.Attribute("Name"));
			Assert.Equal("kph", (string)metric.Attribute("Unit"));
			Assert.Equal(new[] { "160.0", "143.9", "118.7", "118.7", "160.0" }, metric.Elements().Select(r => (string)r.Attribute("Value")));
		}

		[Fact]
		public void TheXmlExportReadsEachOutingsOwnColumnsWhenTheirLapCountsDiffer()
		{
			DesignerSingleDataSelectionSource source = MetricTablesTests.NewSource();
			string second = Path.Combine(Path.GetTempPath(), "Metrics.Tests-" + Guid.NewGuid().ToString("N") + ".txt");
			// The single marker at 1 s splits this outing into two laps, while the sample outing
			// has three.
			File.WriteAllText(second, "lap 1\ntime Speed[kph]\n0 100\n1 130\n2 110\n");
			var dataSelection = (HostDataSelection)source.Task.AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(second);
			dataSelection.AddDataFactories(new DataFactoryBase<TopSpeedMaths> { ADM = source.Source });
			var table = new TimeRegionsMetricTable { ShowMinimum = true, ShowMaximum = true, TaskSource = source };
			table.Names.Add(MetricTablesTests.TopSpeed);
			MetricTablesTests.RunDispatcher();
			string path = NewPath(".xml");
			string message;

			Assert.True(Xml.Export(table.ToOutingInfoTables().Concat(new[] { table.ToExportTable() }).ToArray(), true, path, FileFormat.Xml, _ => { }, out message), message);

			XNamespace ns = "http://schemas.qualefen.com/tbx.metricsexport/v1";
			// The last Outing element is this second outing. It lists only its own two laps before
			// Min and Max.
			XElement outing = XDocument.Load(path).Root.Elements(ns + "Outing").Last();
			Assert.Equal(new[] { "'Lap 1'", "'Lap 2'", "'Min'", "'Max'" }, outing.Element(ns + "Regions").Elements().Select(r => (string)r.Attribute("Name")));
		}

		[Fact]
		public void TheXmlExportNamesTheStatisticRegionsOfABetweenEventsTableOnce()
		{
			var table = new BetweenEventsMetricTable { ShowMinimum = true, TaskSource = MetricTablesTests.NewSource() };
			table.Names.Add(MetricTablesTests.TopSpeed);
			MetricTablesTests.RunDispatcher();
			// Events are chosen after the dispatcher has run, once the metric is in the table.
			table.SetEvents("Alarms", "Driver");
			string path = NewPath(".xml");
			string message;

			Assert.True(Xml.Export(table.ToOutingInfoTables().Concat(new[] { table.ToExportTable() }).ToArray(), true, path, FileFormat.Xml, _ => { }, out message), message);

			XNamespace ns = "http://schemas.qualefen.com/tbx.metricsexport/v1";
			XElement regions = XDocument.Load(path).Root.Element(ns + "Outing").Element(ns + "Regions");
			// The one region between the events is named by its start and end times, 2.5 s and 6
			// s. Min follows it once.
			Assert.Equal(new[] { "'00:02.500 - 00:06.000'", "'Min'" }, regions.Elements().Select(r => (string)r.Attribute("Name")));
		}

		[Fact]
		public void TheMatlabExportWritesAStructPerOuting()
		{
			string path = NewPath(".m");
			string message;

			Assert.True(Matlab.Export(LapTables(), true, path, FileFormat.Matlab, _ => { }, out message), message);

			string script = File.ReadAllText(path);
			Assert.StartsWith("Outings = {", script);
			Assert.Contains("'Caption', 'sample-outing', ...", script);
			Assert.Contains("'Properties', table(categorical({'Caption';'Source';'Driver Name';'Track Name';'Outing Number';'Outing Date Time'}),{'sample-outing';", script);
			// Each lap and statistic is a one-value column, and the metric's name with its unit
			// names the row.
			Assert.Contains("'Metrics', table([160.0],[143.9],[118.7],[118.7],[160.0], 'VariableNames',{'Lap 1';'Lap 2';'Lap 3';'Min';'Max'}, 'RowNames', {'Top Speed (kph)'})...", script);
		}

		[Fact]
		public void TheMatlabExportDoublesTheQuoteInACaption()
		{
			var adm = new HostADM();
			var dataSelection = (HostDataSelection)adm.Tasks.AddNew().AddDataSelection();
			// The apostrophe in the file name ends up in the outing's caption, which is the file
			// name without its extension.
			string outing = Path.Combine(Path.GetTempPath(), "Sam's run " + Guid.NewGuid().ToString("N") + ".txt");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"), outing);
			dataSelection.Outing = new HostOutingFactory().GetOuting(outing);
			dataSelection.AddDataFactories(new DataFactoryBase<TopSpeedMaths> { ADM = adm });
			var table = new TimeRegionsMetricTable { TaskSource = new DesignerSingleDataSelectionSource { Source = adm, TaskIndex = 0, DataSelectionIndex = 0 } };
			table.Names.Add(MetricTablesTests.TopSpeed);
			MetricTablesTests.RunDispatcher();
			string path = NewPath(".m");
			string message;

			Assert.True(Matlab.Export(table.ToOutingInfoTables().Concat(new[] { table.ToExportTable() }).ToArray(), true, path, FileFormat.Matlab, _ => { }, out message), message);

			// MATLAB writes a quote inside a quoted string as two quotes, so "Sam's run" becomes
			// 'Sam''s run'.
			string caption = "'" + Path.GetFileNameWithoutExtension(outing).Replace("'", "''") + "'";
			string script = File.ReadAllText(path);
			Assert.Contains("'Caption', " + caption + ", ...", script);
			Assert.Contains("{'Caption';'Source';'Driver Name';'Track Name';'Outing Number';'Outing Date Time'}),{" + caption + ";", script);
		}

		[Fact]
		public void TheAsciiExportWritesTabDelimitedTables()
		{
			string path = NewPath(".txt");
			string message;

			Assert.True(TabDelimitedAscii.Export(LapTables(), true, path, FileFormat.TabDelimitedAscii, _ => { }, out message), message);

			string[] lines = File.ReadAllLines(path);
			// Every cell is followed by a tab, including the last one in a line.
			Assert.Equal("Caption\tsample-outing\t", lines[0]);
			Assert.Contains("Top Speed (kph)\t160.0\t143.9\t118.7\t118.7\t160.0\t", lines);
		}

		[Fact]
		public void AFileFormatIsKnownByTheExtensionOfItsPath()
		{
			FileFormat format;
			// The extension is matched regardless of case, so .XLS selects the older Excel format.
			Assert.True(FileFormatExtensions.FromFilePath(@"C:\Exports\Laps.XLS", out format));
			Assert.Equal(FileFormat.ExcelXls, format);
			// An unknown extension returns false and sets the format to Excel.
			Assert.False(FileFormatExtensions.FromFilePath("Laps.csv", out format));
			Assert.Equal(FileFormat.Excel, format);
			// Filter gives the format's file-dialog filter string.
			Assert.Equal("Tab delimited ASCII (*.txt)|*.txt", FileFormat.TabDelimitedAscii.Filter());
		}
	}
}
