using System;
using System.IO;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using Xunit;

namespace AnalysisHost.Tests
{
	/// <summary>
	/// The host stand-in's part: the plug-ins it finds in its Controls folder through 031's
	/// discovery, and its licence check, which refuses a licensed display before creating it.
	/// </summary>
	public class HostTests
	{
		private static Host NewHost(StringWriter output)
		{
			ADM adm = new HostADM();
			adm.Tasks.AddNew().AddDataSelection().Outing = new HostOutingFactory().GetOuting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
			return new Host(adm, output);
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
	}
}
