using System;
using System.Collections.Generic;
using System.IO;
using AnalysisHost.Model;
using DordaVio.Toolbox.Export.Metrics.Monitoring;
using Xunit;

namespace Tools.Tests
{
	/// <summary>
	/// Export Metrics (DordaVio.Toolbox.Export.Metrics), the part that runs without WPF: the monitor whose events start the
	/// automatic exports. (The configurations name their file paths through a resolver whose
	/// validation results are WPF types, so they do not load under Mono.)
	/// </summary>
	public class MetricExportTests
	{
		[Fact]
		public void TheMonitorFollowsTheDataSelectionsAndReportsANewOutingNumber()
		{
			var adm = new HostADM();
			HostDataSelection dataSelection = PopUpAlarmsTests.NewDataSelection(adm);
			var raised = new List<string>();

			using (var monitor = new AdmMonitor(adm))
			{
				DataSelectionMonitor selection = Assert.Single(monitor.DataSelections);
				selection.OutingChanged += (s, e) => raised.Add("outing");
				selection.OutingNumberChanged += (s, e) => raised.Add("number");

				string path = Path.Combine(Path.GetTempPath(), "Tools.Tests-" + Guid.NewGuid().ToString("N") + ".txt");
				File.WriteAllText(path, "OutingNumber 4\ntime Speed[kph]\n0 100\n1 120\n");
				dataSelection.Outing = new HostOutingFactory().GetOuting(path);
				// The same number again is no change.
				dataSelection.Outing = new HostOutingFactory().GetOuting(path);

				Assert.Equal(new[] { "number", "outing", "outing" }, raised);

				dataSelection.Task.AddDataSelection();
				Assert.Equal(2, monitor.DataSelections.Count);
			}
		}
	}
}
