using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Forms;
using Xunit;

namespace AnalysisHost.Tests
{
	/// <summary>
	/// The host stand-in's part: the plug-ins it finds in its Controls folder through DordaVio.Host's
	/// discovery, its licence check, which refuses a licensed display before creating it, a tool
	/// over its channel property store, and its shared state.
	/// </summary>
	public class HostTests
	{
		private static Host NewHost(StringWriter output)
		{
			return new Host(NewADM(), output);
		}

		private static ADM NewADM()
		{
			ADM adm = new HostADM();
			adm.Tasks.AddNew().AddDataSelection().Outing = new HostOutingFactory().GetOuting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
			return adm;
		}

		[Fact]
		public void ListsTheDisplaysAndPagesOfThePlugInAssembliesWithTheirLicenceLevels()
		{
			StringWriter output = new StringWriter();

			NewHost(output).List();

			string text = output.ToString();
			Assert.Contains("Time Of Day [" + LicenseLevel.Professional + " licence, Win32] DordaVio.Toolbox.Displays.Times.TimeOfDayDisplay", text);
			Assert.Contains("Time Channels [" + LicenseLevel.Paid + " licence, Win32] DordaVio.Toolbox.Displays.Times.TimeChannelsDisplay", text);
			Assert.Contains("Channels DordaVio.Toolbox.Displays.ChannelSelectionConfigurationPage", text);
		}

		[Fact]
		public void RefusesADisplayAboveItsLicence()
		{
			StringWriter output = new StringWriter();
			Host host = NewHost(output);

			Assert.Equal(LicenseLevel.None, host.Licence);
			Assert.Null(host.OpenDisplay("Time Of Day"));
			Assert.Equal("Display 'Time Of Day' needs a " + LicenseLevel.Professional + " licence; this host has none (No licence): refused." + Environment.NewLine, output.ToString());
		}
	
		/// <summary>
		/// The sample outing turns metric generation on for Speed: the tool (DordaVio.Toolbox.ChannelMetrics, from the host's
		/// Tools folder) works on the channels the ADM's channel property factory lists, and its
		/// statistics are those of the file, in the channel's unit.
		/// </summary>
		[Fact]
		public void ChannelMetricsPublishesTheStatisticsOfTheChannelsWithMetricGenerationOn()
		{
			StringWriter output = new StringWriter();
			ADM adm = NewADM();

			Assert.True(new Host(adm, output).OpenTool("Channel Metrics"));
			adm.Dispose();

			string text = output.ToString();
			Assert.Contains("    Speed Min = 80.0 kph" + Environment.NewLine, text);
			Assert.Contains("    Speed Max = 160.0 kph" + Environment.NewLine, text);
			Assert.Contains("    Speed Mean = 120.0 kph" + Environment.NewLine, text);
		}

		/// <summary>
		/// A channel selected in a page's tree (DordaVio.Toolbox.Forms's, as the Channels page's trees are) is stored
		/// in the host's shared state, where another page's SharedState reads it and is told of it.
		/// </summary>
		[Fact]
		public void AChannelSelectedOnOnePageIsTheSelectedChannelOfAnother()
		{
			DataSelection dataSelection = NewADM().Tasks[0].DataSelections[0];
			SharedState secondPage = new SharedState();
			List<string> changed = new List<string>();
			secondPage.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

			using (BaseMultiSelectTreeView tree = new BaseMultiSelectTreeView(StandardSharedState.SelectedChannel))
			{
				TreeNode channels = tree.Nodes.Add("Channels");
				foreach (QuantifiedName name in dataSelection.ChannelNames)
				{
					channels.Nodes.Add(name.Name, name.Name);
				}
				tree.SelectedNodes.Add(channels.Nodes.Find("EngineSpeed", false)[0]);
			}

			Assert.Equal("EngineSpeed", secondPage[StandardSharedState.SelectedChannel]);
			Assert.Contains(SharedState.GetStandardSharedStateIdentifier(StandardSharedState.SelectedChannel), changed);
		}
	}
}
