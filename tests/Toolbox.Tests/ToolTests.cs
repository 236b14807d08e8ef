/*
 * TestExportEngine builds one command group: an enabled Export command that records the data
 * selection it was run on, and a disabled command. The test runs both against a new data
 * selection, then disposes the ADM. The engine must then drop it, with OnADMChanged counting both
 * the setting and the clearing of ADM.
 */
using System;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Export;
using Xunit;

namespace Toolbox.Tests
{
	public class ToolTests
	{
		/// <summary>
		/// An export engine as DordaVio.Toolbox.Export.Metrics's is built: data selection commands in a group.
		/// </summary>
		private sealed class TestExportEngine : ExportEngine
		{
			/// <summary>
			/// Set only by the Export command.
			/// </summary>
			public DataSelection Exported;
			/// <summary>
			/// Counts OnADMChanged calls.
			/// </summary>
			public int AdmChanges;

			public TestExportEngine()
			{
				var group = new CommandGroup();
				group.AddCommand(new DataSelectionCommand("Export", ds => { Exported = ds; return true; }).Proxy);
				// Disabled, so Execute returns false even though its delegate would return true.
				group.AddCommand(new DataSelectionCommand("No Configurations", ds => true) { Enabled = false }.Proxy);
				// The group's proxy is the first entry of DataSelectionCommands.
				AddDataSelectionCommandGroup(group.Proxy);
			}

			protected override void OnADMChanged()
			{
				AdmChanges++;
			}
		}

		[Fact]
		public void AnExportEngineRunsItsDataSelectionCommandsAndLetsGoOfATerminatingADM()
		{
			var adm = new HostADM();
			DataSelection dataSelection = adm.Tasks.AddNew().AddDataSelection();
			var engine = new TestExportEngine { ADM = adm };

			var commands = engine.DataSelectionCommands[0].Commands;
			Assert.True(((IDataSelectionCommand)commands[0]).Execute(dataSelection));
			Assert.Same(dataSelection, engine.Exported);
			engine.Exported = null;
			Assert.False(((IDataSelectionCommand)commands[1]).Execute(dataSelection));
			Assert.Null(engine.Exported);

			adm.Dispose();
			Assert.Null(engine.ADM);
			// One change is setting ADM in the initializer, the other is clearing it when the ADM
			// is disposed. A null command name is refused.
			Assert.Equal(2, engine.AdmChanges);
			Assert.Throws<ArgumentNullException>(() => new DataSelectionCommand(null, ds => true));
		}
	}
}
