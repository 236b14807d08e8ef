/*
 * Checks data-model behaviour over an outing loaded into a HostADM. Each test builds a fresh
 * HostADM, adds a task and a data selection, and sets its Outing from sample-outing.txt beside the
 * test assembly or from a temporary file. A channel only reads data after its DataSelection is set
 * to a selection that already has the outing. The tests cover interpolation across the outing's
 * two blocks, storage in SI with the file's unit as the display unit, conversion to a requested
 * unit, the channel property store's defaults after Remove and Clear, and the Added and Removed
 * events of the data selection as a channel factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using Xunit;

namespace AnalysisHost.Tests
{
	/// <summary>
	/// The data model's own rules (channel look-ups, unit conversion, a data selection as a data
	/// factory) run over an outing loaded into the host stand-in's task and data selection.
	/// </summary>
	public class DataSelectionTests
	{
		private static readonly QuantifiedName s_oil = new QuantifiedName("OilPressure", Quantity.Pressure);
		private static readonly QuantifiedName s_speed = new QuantifiedName("Speed", Quantity.Velocity);
		/// <summary>
		/// Display name of the standard Unit property, used as the key when reading and writing a
		/// channel's unit.
		/// </summary>
		private static readonly string s_unit = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit);

		/// <summary>
		/// A new HostADM on every call, so no test sees another's channels or properties.
		/// </summary>
		private static DataSelection NewDataSelection()
		{
			ADM adm = new HostADM();
			return adm.Tasks.AddNew().AddDataSelection();
		}

		private static Outing SampleOuting()
		{
			// The sample file must be copied to the test output folder for this path to resolve.
			return new HostOutingFactory().GetOuting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
		}

		[Fact]
		public void ChannelLooksUpValuesAcrossTheBlocksOfTheOuting()
		{
			DataSelection dataSelection = NewDataSelection();
			dataSelection.Outing = SampleOuting();
			Channel oil = Channel.GetChannel(s_oil);
			oil.DataSelection = dataSelection;
			long start = dataSelection.StartTime;
			double value;
			bool exact;

			// The sample's oil pressure is split into two data blocks.
			Assert.Equal(2, oil.Data.Count);
			Assert.True(oil.GetValueAtTime(start + Time.FromSeconds(1.25), InterpolationMode.Linear, out value, out exact));
			Assert.Equal(4.96e5, value, 6);
			// The samples from 3.0 s to 4.0 s are missing: the second block does not join the first.
			Assert.False(oil.GetValueAtTime(start + Time.FromSeconds(3.5), InterpolationMode.Linear, out value, out exact));
			// Connected bridges the gap that Linear refused just above, interpolating between the
			// end of the first block and the start of the second.
			Assert.True(oil.GetValueAtTime(start + Time.FromSeconds(3.5), InterpolationMode.Connected, out value, out exact));
			Assert.Equal(4.405e5, value, 6);
		}

		[Fact]
		public void ChannelDataIsHeldInSIWithTheUnitOfTheFileAsItsDisplayUnit()
		{
			DataSelection dataSelection = NewDataSelection();
			dataSelection.Outing = SampleOuting();
			Channel speed = Channel.GetChannel(s_speed);
			speed.DataSelection = dataSelection;
			double value = 0;

			Assert.True(speed.GetValueAtTime(dataSelection.StartTime, ref value));
			// The file gives 120 kph, which is held as 120 / 3.6 ≈ 33.333 m/s, while the channel
			// properties keep Kph as the unit to show.
			Assert.Equal(120 / 3.6, value, 6);
			Assert.Equal(Unit.Kph, dataSelection.ADM.ChannelProperties[s_speed].GetPropertyValue(ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit)));
		}

		[Fact]
		public void ChannelInAUnitIsConvertedFromSiWhateverUnitTheUserPicked()
		{
			DataSelection dataSelection = NewDataSelection();
			string path = Path.GetTempFileName();
			// One sample of 27.77777778 m/s, that is 100 kph, with the time column and the unit in
			// brackets in the header.
			File.WriteAllText(path, "time Speed[m/s]\n0 27.77777778\n");
			dataSelection.Outing = new HostOutingFactory().GetOuting(path);
			// The user picked mph for Speed, as the alias resolver and channel metrics write it.
			dataSelection.ADM.ChannelProperties[s_speed].SetPropertyValue(ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit), Unit.Mph);
			double value = 0;

			// The channel is asked for in mph: 27.778 m/s × 3600 / 1609.344 ≈ 62.137 mph. Asking
			// again in m/s gives back the SI value.
			Assert.True(dataSelection.GetChannel(s_speed, Unit.Mph).GetValueAtTime(dataSelection.StartTime, ref value));
			Assert.Equal(62.137, value, 3);
			Assert.True(dataSelection.GetChannel(s_speed, Unit.Mps).GetValueAtTime(dataSelection.StartTime, ref value));
			Assert.Equal(27.778, value, 3);
		}

		[Fact]
		public void RemovedChannelPropertiesAreNotHandedOutAgain()
		{
			ADM adm = new HostADM();
			string unit = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit);
			adm.ChannelProperties[s_speed].SetPropertyValue(unit, Unit.Mph);

			// Remove returns true because a property set for Speed existed.
			Assert.True(adm.ChannelProperties.Remove(s_speed));
			// Asked for again, the store makes a new set with its defaults.
			Assert.Equal(Unit.SI, adm.ChannelProperties[s_speed].GetPropertyValue(unit));
		}

		[Fact]
		public void DataSelectionAsChannelFactoryReportsTheChannelsOfEachOuting()
		{
			DataSelection dataSelection = NewDataSelection();
			// The data selection is used only through its channel-factory interface.
			IDataFactory<QuantifiedName, Channel, IDataBlocks> channels = dataSelection;
			List<QuantifiedName> added = new List<QuantifiedName>();
			List<QuantifiedName> removed = new List<QuantifiedName>();
			channels.Added += (sender, e) => added.AddRange(e.Names);
			channels.Removed += (sender, e) => removed.AddRange(e.Names);

			dataSelection.Outing = SampleOuting();
			// The sample outing has six channels. Keys lists them in the same order the Added
			// events reported them.
			Assert.Equal(6, added.Count);
			Assert.Equal(added, channels.Keys);
			Assert.True(channels.Contains(s_speed));
			Assert.Equal(DataState.Valid, channels.GetState(s_speed));

			// Clearing the outing removes every channel, and Removed reports the same names in the
			// same order.
			dataSelection.Outing = null;
			Assert.Equal(added, removed);
			Assert.Empty(channels.Keys);
		}

		/// <summary>
		/// Minimal Property with a fixed name and value, so a property object can be given to the
		/// set's indexer.
		/// </summary>
		private sealed class ValueProperty : Property
		{
			public ValueProperty(string name, object value) { Name = name; Value = value; }
			public override string Name { get; }
			public override object Value { get; }
			public override bool ReadOnly { get { return false; } }
		}

		[Fact]
		public void ChannelPropertySetTakesAPropertyThroughItsIndexerAndClears()
		{
			PropertySet properties = new HostADM().ChannelProperties[s_speed];

			properties[s_unit] = new ValueProperty(s_unit, Unit.Mph);
			Assert.Equal(Unit.Mph, properties.GetPropertyValue(s_unit));

			properties.Clear();
			Assert.Equal(0, properties.Count);
		}

		[Fact]
		public void ClearedChannelPropertiesGiveAFreshSetForAChannel()
		{
			ChannelPropertyFactory factory = new HostADM().ChannelProperties;
			factory[s_speed].SetPropertyValue(s_unit, Unit.Mph);

			factory.Clear();
			// Clear discarded the set holding Mph, so the next look-up creates a new set with the
			// SI default.
			Assert.Equal(Unit.SI, factory[s_speed].GetPropertyValue(s_unit));
		}
	}
}
