using System;
using System.IO;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Dash;
using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;
using Xunit;

namespace Displays.Tests
{
	/// <summary>
	/// The Dash display's WPF-free parts over the host stand-in's data selection: its channels at
	/// the task cursor and the blob loader it shares per data selection.
	/// </summary>
	public class DashTests : IDisposable
	{
		private readonly string m_outingFile = Path.GetTempFileName();
		private readonly DataSelection m_dataSelection;

		public DashTests()
		{
			File.WriteAllText(m_outingFile,
				"time Gear OilWarning Speed[kph]\n" +
				"0.0 3 0 180\n" +
				"0.5 4 0 200\n" +
				"1.0 4 1 210\n" +
				"1.5 5 - 220\n" +
				"2.0 5 - 230\n" +
				"2.5 4 1 240\n");
			ADM adm = new HostADM();
			m_dataSelection = adm.Tasks.AddNew().AddDataSelection();
			m_dataSelection.Outing = new HostOutingFactory().GetOuting(m_outingFile);
		}

		public void Dispose()
		{
			m_dataSelection.ADM.Dispose();
			File.Delete(m_outingFile);
		}

		/// <summary>
		/// As the dash registers a consumed channel: by its name and quantity.
		/// </summary>
		private void Consume(DashChannel channel)
		{
			channel.Channel = m_dataSelection.GetChannel(new QuantifiedName(channel.ChannelName, channel.Quantity));
		}

		private long At(double seconds)
		{
			return m_dataSelection.StartTime + Time.FromSeconds(seconds);
		}

		[Fact]
		public void DashChannelHoldsTheValueAtTheCursorAndCatchesUpWhenShownAgain()
		{
			LightPatternChannel channel = new LightPatternChannel("Gear");
			int changes = 0;
			channel.ValueChanged += (sender, e) => changes++;
			Consume(channel);
			Assert.Null(channel.Value);

			channel.Update(At(0.75));
			Assert.Equal(4.0, channel.Value);

			channel.IsDisplayVisible = false;
			changes = 0;
			channel.Update(At(1.75));
			Assert.Equal(0, changes);
			Assert.Equal(4.0, channel.Value);

			channel.IsDisplayVisible = true;
			Assert.Equal(1, changes);
			Assert.Equal(5.0, channel.Value);
		}

		/// <summary>
		/// A channel shown in a unit, as DashControlChannel sets one from its ICD channel (whose
		/// WPF colour does not load under Mono).
		/// </summary>
		private class KphChannel : DashChannel
		{
			public KphChannel() : base("Speed")
			{
				Quantity = Quantity.Speed;
				DisplayUnit = Unit.Kph;
			}

			protected override void OnValueChanged()
			{
			}
		}

		[Fact]
		public void DashChannelShowsTheFilesValueInItsDisplayUnit()
		{
			KphChannel channel = new KphChannel();
			Consume(channel);

			channel.Update(At(0.75));
			Assert.Equal(200.0, channel.Value.Value, 6);
		}

		[Fact]
		public void AlarmIsRaisedByAnyNonZeroValueAndClearedWithoutData()
		{
			DisplayAlarm alarm = (DisplayAlarm)Activator.CreateInstance(typeof(DisplayAlarm), true);
			alarm.Alarm = "OilWarning";
			AlarmChannel channel = new AlarmChannel(alarm, null);
			Consume(channel);

			channel.Update(At(1.0));
			Assert.True(channel.Triggered);
			channel.Update(At(1.75));
			Assert.False(channel.Triggered);
			channel.Update(At(2.5));
			Assert.True(channel.Triggered);
			channel.Update(At(0.25));
			Assert.False(channel.Triggered);
		}

		[Fact]
		public void DashBlobsComeFromTheDataSelectionWhichHoldsNoIcdData()
		{
			DashDisplayBlobLoader loader = DashDisplayBlobLoader.Get(m_dataSelection);

			Assert.False(loader.ConfiguredDisplays.IsValid);
			Assert.NotEmpty(loader.ConfiguredDisplays.ErrorMessage);
			Assert.Empty(loader.ConfiguredDisplays.Displays);
			// Detached before the data selection ends: the reload a blob queues on its loader's
			// change needs Dispatcher.BeginInvoke, which Mono does not implement.
			loader.ConfiguredDisplays.Dispose();
		}

		[Fact]
		public void BlobLoaderIsSharedPerDataSelectionUntilItsLastRelease()
		{
			DashDisplayBlobLoader loader = DashDisplayBlobLoader.Get(m_dataSelection);
			Assert.Same(loader, DashDisplayBlobLoader.Get(m_dataSelection));

			loader.Release();
			Assert.Same(m_dataSelection, loader.DataSelection);
			loader.Release();
			Assert.Null(loader.DataSelection);

			DashDisplayBlobLoader next = DashDisplayBlobLoader.Get(m_dataSelection);
			Assert.NotSame(loader, next);
			next.Release();
		}
	}
}
