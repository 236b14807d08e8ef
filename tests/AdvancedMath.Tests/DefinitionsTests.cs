/*
 * Checks that channel definitions built the way the basic function editor builds them survive in
 * two ways: binary serialization of the tool with the workbook, and export to and import from a
 * .pxa file through the wizard helpers. The tests also cover refusal of state written by a newer
 * version, renaming or skipping on name conflicts, rejection of files holding an unexpected type,
 * and re-reading a file after its conflict is gone. Each test gets its own temporary script folder
 * holding Speed.cs. All tests share the AdvancedMathManager singleton, so the xUnit collection
 * attribute keeps them from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath;
using Xunit;

namespace AdvancedMath.Tests
{
	/// <summary>
	/// The definitions the basic function editor makes (a named channel that calls a script
	/// function with parameters): kept with the workbook through the tool's ISerializable, and
	/// exported to and imported from a .pxa file through the wizards' helpers.
	/// </summary>
	[Collection("Advanced Math manager")]
	public class DefinitionsTests : IDisposable
	{
		/// <summary>
		/// This is the expected key of the defined channel. DefineFast uses only its Name, while
		/// the assertions compare the whole value against the tool's channel keys.
		/// </summary>
		private static readonly QuantifiedName s_fast = new QuantifiedName("Fast", Quantity.Velocity);

		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets a fresh uniquely named
		/// folder, which Dispose deletes with its contents.
		/// </summary>
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "AdvancedMath.Tests." + Guid.NewGuid().ToString("N"));

		static DefinitionsTests()
		{
			// The flag is cleared once, before any test instance exists, so every tool built here
			// starts with the first-run setting off.
			DordaVio.Toolbox.AdvancedMath.Properties.Settings.Default.AdvancedMathFirstRun = false;
		}

		public DefinitionsTests()
		{
			Directory.CreateDirectory(m_folder);
			// The script has to be in the folder before ScriptTests.NewTool builds from it,
			// because DefineFast later looks up its function Scaled through the manager.
			File.WriteAllText(Path.Combine(m_folder, "Speed.cs"), ScriptTests.Script);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		/// <summary>
		/// "Fast": the script function Scaled of the channel Speed by 3, as the basic function
		/// editor makes it from the function's parameter summary.
		/// </summary>
		private static void DefineFast(AdvancedMathManager manager)
		{
			var fast = new MathDescription(s_fast.Name);
			// Setting the function first gives the description its parameter slots, which are then
			// filled as the channel Speed and the factor 3.
			fast.SetFunction(manager.GetChannelFunction("Scaled"));
			fast.Parameters[0] = new QuantifiedName("Speed", Quantity.Velocity);
			fast.Parameters[1] = 3.0;
			// Assigning a new list replaces any definitions held by the singleton manager, so
			// earlier tests leave nothing behind.
			manager.ChannelMathDescriptions = new List<MathDescription> { fast };
		}

		private static double ValueAtStart(AdvancedMathDataFactory tool, DataSelection dataSelection, QuantifiedName name)
		{
			double value = 0;
			// GetData is reached through the channel-factory interface, and GetValueAtTime reports
			// through its bool result whether a value exists at that time.
			Channel channel = ((IDataFactory<QuantifiedName, Channel, IDataBlocks>)tool).GetData(name);
			Assert.True(channel.GetValueAtTime(dataSelection.StartTime, ref value));
			return value;
		}

		[Fact]
		public void DefinitionsAndScriptFoldersOfTheWorkbookAreSavedAndRestored()
		{
			var formatter = new BinaryFormatter();
			var workbook = new MemoryStream();
			using (AdvancedMathDataFactory tool = ScriptTests.NewTool(m_folder, new HostADM()))
			{
				DefineFast(AdvancedMathManager.GetSingleInstance());
				// The tool is serialized inside the using block and disposed before it is
				// restored, so the stream is the only thing carrying its state across.
				formatter.Serialize(workbook, tool);
			}
			// The stream is rewound so that Deserialize reads from the first serialized byte.
			workbook.Position = 0;

			ADM adm = new HostADM();
			DataSelection dataSelection = ScriptTests.NewDataSelection(adm);
			using (var tool = (AdvancedMathDataFactory)formatter.Deserialize(workbook))
			{
				// The restored tool gets a fresh ADM and is added to a new selection before its
				// folders, keys and values are checked.
				tool.ADM = adm;
				((HostDataSelection)dataSelection).AddDataFactories(tool);

				Assert.Contains(AdvancedMathManager.GetSingleInstance().Settings.Folders, f => f.Source == m_folder);
				Assert.Contains(s_fast, ((IDataFactory<QuantifiedName, Channel, IDataBlocks>)tool).Keys);
				// The restored channel must give 100 (360 / 3.6) at the selection start, to six
				// decimal places.
				Assert.Equal(360 / 3.6, ValueAtStart(tool, dataSelection, s_fast), 6);
			}
		}

		[Fact]
		public void StateSavedByANewerVersionIsRefusedAndTheNextToolStillBuildsTheScripts()
		{
			// The info holds only a Version of 2, and the constructor must refuse it with a
			// SerializationException.
			var info = new SerializationInfo(typeof(AdvancedMathDataFactory), new FormatterConverter());
			info.AddValue("Version", 2);

			Assert.Throws<SerializationException>(() => new AdvancedMathDataFactory(info, new StreamingContext()));
			ADM adm = new HostADM();
			DataSelection dataSelection = ScriptTests.NewDataSelection(adm);
			// After that refusal, a newly built tool must still compile the scripts and offer
			// exactly the metric TopSpeed.
			using (AdvancedMathDataFactory tool = ScriptTests.NewTool(m_folder, adm))
			{
				((HostDataSelection)dataSelection).AddDataFactories(tool);
				Assert.Equal(new[] { ScriptTests.TopSpeed }, ((IDataFactory<QuantifiedName, Metric, Scalar>)tool).Keys);
			}
		}

		/// <summary>
		/// Reads the file as the import wizard's Browse does once its file dialog has closed.
		/// </summary>
		private static ImportWizardHelper Import(string file)
		{
			var import = new ImportWizardHelper { FilePath = file };
			// GetMathDescriptions is non-public and takes no arguments, so reflection invokes it
			// with null, the way the Browse step would.
			typeof(ImportWizardHelper).GetMethod("GetMathDescriptions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(import, null);
			return import;
		}

		[Fact]
		public void ExportedDefinitionsAreImportedAgain()
		{
			string file = Path.Combine(m_folder, "definitions.pxa");
			ADM adm = new HostADM();
			DataSelection dataSelection = ScriptTests.NewDataSelection(adm);
			using (AdvancedMathDataFactory tool = ScriptTests.NewTool(m_folder, adm))
			{
				AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
				DefineFast(manager);
				var export = new ExportWizardHelper { FilePath = file };
				// Only Fast is selected for export, and CreateSummary runs before IsExportValid is
				// checked.
				export.ChannelSelectionPage.ExportableItems.Single(i => i.Name == s_fast.Name).IsSelected = true;
				export.CreateSummary();
				Assert.True(export.IsExportValid);
				Assert.Equal("Successfully exported", export.DoResult());
				// The definitions are cleared after export, so the import that follows meets no
				// name conflict.
				manager.ChannelMathDescriptions = new List<MathDescription>();

				ImportWizardHelper import = Import(file);
				// GetSummary returns true for a readable file and puts the summary text in the out
				// string.
				Assert.True(import.GetSummary(out string summary));
				Assert.Contains("The following channel will be imported:", summary);
				import.DoResult();

				((HostDataSelection)dataSelection).AddDataFactories(tool);
				Assert.Equal(new[] { s_fast.Name }, manager.ExportableChannels);
				Assert.Equal(360 / 3.6, ValueAtStart(tool, dataSelection, s_fast), 6);
			}
		}

		[Fact]
		public void ImportedDefinitionOfAnExistingNameIsRenamedUnlessToldOtherwise()
		{
			string file = Path.Combine(m_folder, "definitions.pxa");
			using (AdvancedMathDataFactory tool = ScriptTests.NewTool(m_folder, new HostADM()))
			{
				AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
				DefineFast(manager);
				// Fast is still defined when the file is read back, so importing it produces
				// exactly one conflict. The channel list is the only non-empty list passed here.
				manager.ExportMathDescriptions(new List<string> { s_fast.Name }, new List<string>(), new List<string>(), file);

				ImportWizardHelper import = Import(file);
				ImportHelper conflict = import.ChannelDataConflicts.Single();
				// By default a conflicting import is renamed, and the suffix _0 gives Fast_0.
				Assert.Equal(ImportAction.Rename, conflict.Action);
				Assert.Equal("Fast_0", conflict.NewName);
				import.CreateSummary();
				import.DoResult();
				Assert.Equal(new[] { "Fast", "Fast_0" }, manager.ExportableChannels.OrderBy(n => n));

				import = Import(file);
				import.ChannelDataConflicts.Single().Action = ImportAction.DoNotImport;
				import.CreateSummary();
				import.DoResult();
				// The second import of the same file is set to DoNotImport, so Fast and Fast_0
				// remain the only two channels.
				Assert.Equal(2, manager.ExportableChannels.Count);
			}
		}

		[Fact]
		public void AFileHoldingATypeNoDefinitionHoldsIsNotRead()
		{
			string file = Path.Combine(m_folder, "other.pxa");
			// The description's parameters hold a System.Version, which is the type named in the
			// test as one that no definition holds.
			var other = new MathDescription("Other") { Parameters = new object[] { new Version(1, 2) } };
			var formatter = new BinaryFormatter();
			using (var stream = new FileStream(file, FileMode.Create))
			{
				// Each object is written as its own serialized item in sequence, with the
				// description placed between the other values.
				foreach (object item in new object[] { 1, 1, other, 0, 0 })
				{
					formatter.Serialize(stream, item);
				}
			}

			ImportWizardHelper import = Import(file);
			// The read is refused as a whole: GetSummary returns false and reports the storage
			// file error text.
			Assert.False(import.GetSummary(out string summary));
			Assert.Equal("Error opening the storage file", summary);
		}

		[Fact]
		public void AFileReadAgainAfterItsConflictIsGoneBringsNoStaleConflict()
		{
			string file = Path.Combine(m_folder, "definitions.pxa");
			using (AdvancedMathDataFactory tool = ScriptTests.NewTool(m_folder, new HostADM()))
			{
				AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
				DefineFast(manager);
				manager.ExportMathDescriptions(new List<string> { s_fast.Name }, new List<string>(), new List<string>(), file);
				ImportWizardHelper import = Import(file);
				// The first read happens while Fast is still defined, so it records one conflict.
				Assert.Single(import.ChannelDataConflicts);
				manager.ChannelMathDescriptions = new List<MathDescription>();

				// The same helper reads the file again after the definitions were cleared, and the
				// earlier conflict must not carry over.
				typeof(ImportWizardHelper).GetMethod("GetMathDescriptions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(import, null);
				import.CreateSummary();
				import.DoResult();

				Assert.Empty(import.ChannelDataConflicts);
				Assert.Equal(new[] { s_fast.Name }, manager.ExportableChannels);
			}
		}
	}
}
