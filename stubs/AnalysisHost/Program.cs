// The stand-in for the native analysis host: the program. It loads the outing given on the command
// line into a task and data selection of its ADM, lists the plug-ins it found, and opens the
// display, configuration page, tool or export engine asked for.
using System;
using System.Windows.Forms;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;

namespace AnalysisHost
{
	internal static class Program
	{
		private const string Usage = "AnalysisHost <outing file> [--display|--page|--tool|--export <name>]";

		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length != 1 && args.Length != 3)
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			Application.EnableVisualStyles();
			using (ADM adm = new HostADM())
			{
				Task task = adm.Tasks.AddNew();
				DataSelection dataSelection = task.AddDataSelection();
				dataSelection.Outing = new HostOutingFactory().GetOuting(args[0]);
				Console.WriteLine("Outing '{0}' in {1}: {2} channels, {3} event sets", dataSelection.Caption, task.Name, dataSelection.ChannelNames.Count, dataSelection.EventNames.Count);
				Host host = new Host(adm, Console.Out);
				if (args.Length == 1)
				{
					host.List();
					return 0;
				}
				Form form = null;
				switch (args[1])
				{
					case "--display":
						form = host.OpenDisplay(args[2]);
						break;
					case "--page":
						form = host.OpenPage(args[2]);
						break;
					case "--tool":
						return host.OpenTool(args[2]) ? 0 : 1;
					case "--export":
						return host.OpenExportEngine(args[2]) ? 0 : 1;
					default:
						Console.Error.WriteLine(Usage);
						return 2;
				}
				if (form == null)
				{
					return 1;
				}
				Application.Run(form);
				return 0;
			}
		}
	}
}
