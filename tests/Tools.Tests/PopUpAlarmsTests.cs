using System;
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;
using Xunit;

// The host stand-in's ADMs share one global metric property factory, which is not made for use
// from several threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tools.Tests
{
	/// <summary>
	/// Pop-Up Alarms (DordaVio.Toolbox.PopUpAlarms), the part that runs without WPF: the monitor through which the alarm
	/// engine finds the outings to evaluate and the channels' display settings. (The alarm
	/// definitions hold WPF colours and the condition texts come from DordaVio.Toolbox.Controls, whose assembly
	/// attributes name WPF, so neither loads under Mono.)
	/// </summary>
	public class PopUpAlarmsTests
	{
		internal static HostDataSelection NewDataSelection(HostADM adm)
		{
			var dataSelection = (HostDataSelection)adm.Tasks.AddNew().AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
			return dataSelection;
		}

		[Fact]
		public void TheMonitorListsTheChannelsAndPublishesOnlyRealTimeOutings()
		{
			var adm = new HostADM();
			NewDataSelection(adm);

			using (var monitor = new AdmMonitor(adm))
			{
				ChannelDefinition speed = monitor.Channels.Single(c => c.Name.Name == "Speed");
				Assert.Equal(Unit.Kph, speed.Unit);
				Assert.Equal("kph", speed.UserUnit);
				Assert.Null(speed.StatusChannelDefinition);
				// A logged outing has no real-time pop-up alarms, so the engine is given nothing.
				Assert.Empty(monitor.Outings);

				// A task added later is followed too: its channels join the list.
				string path = Path.Combine(Path.GetTempPath(), "Tools.Tests-" + Guid.NewGuid().ToString("N") + ".txt");
				File.WriteAllText(path, "time Brake[bar]\n0 1\n1 2\n");
				adm.Tasks.AddNew().AddDataSelection().Outing = new HostOutingFactory().GetOuting(path);
				Assert.Contains(monitor.Channels, c => c.Name.Name == "Brake");
			}
		}
	}
}
