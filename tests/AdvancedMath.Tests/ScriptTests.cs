using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath;
using Xunit;

namespace AdvancedMath.Tests
{
	/// <summary>
	/// The Advanced Math tool as the host joins it: user C# scripts in a script folder are compiled
	/// by the tool's manager (CodeDom) and their metrics and channels published to a data selection
	/// of the stand-in's model. The manager is one per process, so these tests run one at a time.
	/// </summary>
	[Collection("Advanced Math manager")]
	public class ScriptTests : IDisposable
	{
		/// <summary>
		/// Speed is in SI units, m/s, so 150.0 / 3.6 in FastEntry is 150 kph.
		/// </summary>
		internal const string Script = @"
using DordaVio;
using DordaVio.DataAnalysis;

public class TestMetrics : MetricCreators
{
	[MetricInfo(""Top Speed"", ""The highest speed"", Quantity.Velocity, Unit.Kph, 1)]
	public static Scalar TopSpeed() { return Statistics.Max(Channel.GetChannel(""Speed"", Quantity.Velocity)); }
}

public class TestChannels : ChannelCreators
{
	[ChannelInfo(""Double Speed"", Quantity.Velocity)]
	public static Channel DoubleSpeed() { return Channel.GetChannel(""Speed"", Quantity.Velocity) * 2.0; }
}

public class TestEvents : EventSetCreators
{
	[EventSetInfo(""Fast Entry"")]
	public static EventSet FastEntry() { return PiMath.EventAtValue(Channel.GetChannel(""Speed"", Quantity.Velocity), 150.0 / 3.6, 1000.0, true); }
}

public static class TestFunctions
{
	[ChannelFunction(""Scaled"", Quantity.Velocity)]
	public static Channel Scaled([ChannelParameter(Quantity.Velocity)] QuantifiedName channel, double factor)
	{
		return Channel.GetChannel(channel) * factor;
	}
}
";

		/// <summary>
		/// These names must match the names in the script's MetricInfo and ChannelInfo attributes.
		/// </summary>
		internal static readonly QuantifiedName TopSpeed = new QuantifiedName("Top Speed", Quantity.Velocity);
		internal static readonly QuantifiedName DoubleSpeed = new QuantifiedName("Double Speed", Quantity.Velocity);

		/// <summary>
		/// Each test instance gets its own temporary folder, deleted in Dispose.
		/// </summary>
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "AdvancedMath.Tests." + Guid.NewGuid().ToString("N"));

		public ScriptTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		/// <summary>
		/// The tests begin behind the first run, which looks for an earlier version's settings
		/// beside the entry assembly (the test host has none) and makes the user's first script
		/// folder.
		/// </summary>
		static ScriptTests()
		{
			// Settings.Default is process-wide, so this one flag covers every test that follows.
			DordaVio.Toolbox.AdvancedMath.Properties.Settings.Default.AdvancedMathFirstRun = false;
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		/// <summary>
		/// A tool whose manager builds the scripts of the folder (a folder of this workbook) once it
		/// is given the ADM.
		/// </summary>
		internal static AdvancedMathDataFactory NewTool(string folder, ADM adm)
		{
			var tool = new AdvancedMathDataFactory();
			// The folder is added to the one manager's settings. ThisWorkbook keeps it out of the
			// user's settings, as SettingsTests checks.
			AdvancedMathManager.GetSingleInstance().Settings.AddFolder(new FolderProperties("Scripts", folder) { FolderUse = FolderProperties.FolderUsage.ThisWorkbook });
			// The build happens when the ADM is set, so the folder must be added before this line.
			tool.ADM = adm;
			return tool;
		}

		internal static DataSelection NewDataSelection(ADM adm)
		{
			DataSelection dataSelection = adm.Tasks.AddNew().AddDataSelection();
			// sample-outing.txt is read from the test output folder.
			dataSelection.Outing = new HostOutingFactory().GetOuting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
			return dataSelection;
		}

		[Fact]
		public void ScriptMetricChannelAndEventSetArePublishedToTheDataSelection()
		{
			File.WriteAllText(Path.Combine(m_folder, "Speed.cs"), Script);
			ADM adm = new HostADM();
			DataSelection dataSelection = NewDataSelection(adm);

			using (AdvancedMathDataFactory tool = NewTool(m_folder, adm))
			{
				((HostDataSelection)dataSelection).AddDataFactories(tool);

				Assert.False(AdvancedMathManager.GetSingleInstance().CompilerErrors.HasErrors);
				var metrics = (IDataFactory<QuantifiedName, Metric, Scalar>)tool;
				var channels = (IDataFactory<QuantifiedName, Channel, IDataBlocks>)tool;
				Assert.Equal(new[] { TopSpeed }, metrics.Keys);
				Assert.Equal(new[] { DoubleSpeed }, channels.Keys);

				double value = 0;
				Assert.True(metrics.GetData(TopSpeed).Data.GetValue(ref value));
				// The maximum is 160 kph, read back in SI as 160 / 3.6 m/s.
				Assert.Equal(160 / 3.6, value, 6);
				Assert.True(channels.GetData(DoubleSpeed).GetValueAtTime(dataSelection.StartTime, ref value));
				// Speed at the start is 120 kph. Doubled, that is 240 / 3.6 m/s.
				Assert.Equal(240 / 3.6, value, 6);
				var events = (IDataFactory<string, EventSet, IList<Event>>)tool;
				Assert.Equal(new[] { "Fast Entry" }, events.Keys);
				// Exactly one event is expected: the first time Speed reaches 150 kph, 1.5 s after
				// the start.
				Assert.Equal(new[] { dataSelection.StartTime + Time.FromSeconds(1.5) }, events.GetData("Fast Entry").Data.Select(e => e.Time));
			}
		}

		[Fact]
		public void AScriptChannelOfAChannelNamedInAnyQuantityHasItsData()
		{
			// GetChannel is given a name with no quantity, yet it must find Speed.
			File.WriteAllText(Path.Combine(m_folder, "Any.cs"), @"
using DordaVio; using DordaVio.DataAnalysis;
public class AnyChannels : ChannelCreators
{
	[ChannelInfo(""Any Speed"", Quantity.Velocity)]
	public static Channel AnySpeed() { return Channel.GetChannel(""Speed""); }
}");
			string outing = Path.Combine(m_folder, "outing.txt");
			// This file holds Speed in m/s: 30 at 0 s and 40 at 1 s. The value at 1 s is therefore
			// 40 with no conversion.
			File.WriteAllText(outing, "time Speed[m/s]\n0 30\n1 40\n");
			ADM adm = new HostADM();
			DataSelection dataSelection = adm.Tasks.AddNew().AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(outing);

			using (AdvancedMathDataFactory tool = NewTool(m_folder, adm))
			{
				((HostDataSelection)dataSelection).AddDataFactories(tool);
				Channel anySpeed = ((IDataFactory<QuantifiedName, Channel, IDataBlocks>)tool).GetData(new QuantifiedName("Any Speed", Quantity.Velocity));

				double value = 0;
				Assert.True(anySpeed.GetValueAtTime(dataSelection.StartTime + Time.FromSeconds(1), ref value));
				Assert.Equal(40, value, 6);
			}
		}

		[Fact]
		public void FolderSetNotToBuildIsLeftOut()
		{
			File.WriteAllText(Path.Combine(m_folder, "Speed.cs"), Script);
			ADM adm = new HostADM();

			using (var tool = new AdvancedMathDataFactory())
			{
				AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
				// With Build set to No, the folder is skipped: no metrics and no channels.
				manager.Settings.AddFolder(new FolderProperties("Scripts", m_folder) { FolderUse = FolderProperties.FolderUsage.ThisWorkbook, Build = FolderProperties.BuildFolder.No });
				tool.ADM = adm;

				Assert.Empty(manager.MetricNames);
				Assert.Empty(manager.AdvancedMathChannels);
			}
		}

		[Fact]
		public void CompilerErrorsAreKeptWithTheirFileAndNothingIsPublished()
		{
			string file = Path.Combine(m_folder, "Broken.cs");
			File.WriteAllText(file, "public class Broken : DordaVio.DataAnalysis.MetricCreators {\n int x = ; }\n");
			ADM adm = new HostADM();

			using (AdvancedMathDataFactory tool = NewTool(m_folder, adm))
			{
				var errors = AdvancedMathManager.GetSingleInstance().CompilerErrors.Cast<System.CodeDom.Compiler.CompilerError>().Where(e => !e.IsWarning).ToList();
				Assert.NotEmpty(errors);
				Assert.Equal(2, errors[0].Line);
				// Both paths are made full before comparing, so relative and absolute forms of the
				// same file compare equal.
				Assert.Equal(Path.GetFullPath(file), Path.GetFullPath(errors[0].FileName));
				Assert.Empty(((IDataFactory<QuantifiedName, Metric, Scalar>)tool).Keys);
			}
		}

		[Fact]
		public void TwoMetricsOfOneNameGiveAnErrorAndOnlyOneIsPublished()
		{
			File.WriteAllText(Path.Combine(m_folder, "Speed.cs"), Script);
			// A second file declares another "Top Speed". The manager must report it and keep only
			// one.
			File.WriteAllText(Path.Combine(m_folder, "Again.cs"), @"
using DordaVio; using DordaVio.DataAnalysis;
public class MoreMetrics : MetricCreators
{
	[MetricInfo(""Top Speed"", ""Again"", Quantity.Velocity, Unit.Kph, 1)]
	public static Scalar TopSpeed() { return Statistics.Min(Channel.GetChannel(""Speed"", Quantity.Velocity)); }
}");
			ADM adm = new HostADM();

			using (AdvancedMathDataFactory tool = NewTool(m_folder, adm))
			{
				AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
				Assert.Contains(manager.CompilerErrors.Cast<System.CodeDom.Compiler.CompilerError>(), e => e.ErrorText == "Duplicate metric name \"Top Speed\".");
				Assert.Equal(new[] { "Top Speed" }, manager.MetricNames);
			}
		}
	}

	/// <summary>
	/// The manager is one per process, so every class in this collection runs one after another.
	/// </summary>
	[CollectionDefinition("Advanced Math manager", DisableParallelization = true)]
	public class ManagerCollection
	{
	}
}
