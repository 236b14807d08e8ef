/*
 * TestMaths registers one channel, one event set and one metric in Initialize, each made by a
 * static method whose attribute gives its name and display settings. DataFactoryBase<TestMaths>
 * wraps it as a tool. AddDataFactories then publishes the three items, under their attribute
 * names, into a data selection read from sample-outing.txt. Values are checked against that
 * outing's Speed and Gear channels. The metric's decimal places are looked up in the ADM's metric
 * properties, and disposing the tool raises each Terminating handler exactly once.
 */
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using Xunit;

namespace Toolbox.Tests
{
	/// <summary>
	/// A math tool as the plug-ins write one: a channel, an event set and a metric from attributed creators.
	/// </summary>
	public sealed class TestMaths : DataFactoryMaths
	{
		/// <summary>
		/// Each creator is passed as a method group, so the registration can read the attribute on
		/// that method.
		/// </summary>
		protected override void Initialize()
		{
			AddChannel(DoubleSpeed);
			AddEventSet(GearChange);
			AddMetric(TopSpeed);
		}

		[ChannelInfo("Double Speed", Quantity.Velocity)]
		public static Channel DoubleSpeed()
		{
			return Channel.GetChannel("Speed", Quantity.Velocity) * 2.0;
		}

		[EventSetInfo("Gear Change")]
		public static EventSet GearChange()
		{
			// Events at changes of the Gear channel, with ChangeMode.Both.
			return PiMath.EventAtChange(Channel.GetChannel("Gear"), ChangeMode.Both);
		}

		// Without UserUnits, as the plug-ins (Qualefen.Toolbox.AnalysisTool) declare their metrics.
		[MetricInfo("Top Speed", "The highest speed", Quantity.Velocity, Unit.Kph, 1)]
		public static Scalar TopSpeed()
		{
			return Statistics.Max(Channel.GetChannel("Speed", Quantity.Velocity));
		}
	}

	public class DataFactoryTests
	{
		/// <summary>
		/// Reads with linear interpolation, at seconds from the start of the channel's own data
		/// selection, and fails the test if no value is found.
		/// </summary>
		private static double At(Channel channel, double seconds)
		{
			double value;
			bool exact;
			Assert.True(channel.GetValueAtTime(channel.DataSelection.StartTime + Time.FromSeconds(seconds), InterpolationMode.Linear, out value, out exact));
			return value;
		}

		[Fact]
		public void AMathToolPublishesItsChannelEventSetAndMetricToADataSelection()
		{
			var adm = new HostADM();
			var dataSelection = (HostDataSelection)adm.Tasks.AddNew().AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sample-outing.txt"));
			var tool = new DataFactoryBase<TestMaths> { ADM = adm };

			dataSelection.AddDataFactories(tool);

			var doubleSpeed = new QuantifiedName("Double Speed", Quantity.Velocity);
			var topSpeed = new QuantifiedName("Top Speed", Quantity.Velocity);
			Assert.Contains(doubleSpeed, dataSelection.ChannelNames);
			Assert.Contains("Gear Change", dataSelection.EventNames);
			// The metric list is compared in full, so Top Speed must be the only metric the
			// selection holds.
			Assert.Equal(new[] { topSpeed }, dataSelection.MetricNames);

			Channel speed = dataSelection.GetChannel(new QuantifiedName("Speed", Quantity.Velocity));
			Channel published = dataSelection.GetChannel(doubleSpeed);
			Assert.Equal(doubleSpeed, published.Name);
			// At 1.5 s the published channel is twice the interpolated Speed.
			Assert.Equal(2 * At(speed, 1.5), At(published, 1.5), 6);

			EventSet gearChanges = dataSelection.GetEvents("Gear Change");
			Assert.Equal("Gear Change", gearChanges.Name);
			// The expected times belong to the sample outing's Gear samples. Only the first three
			// changes are compared.
			Assert.Equal(new[] { 0.5, 1.5, 4.0 }, gearChanges.Data.Select(e => Time.ToSeconds(e.Time - dataSelection.StartTime)).Take(3));

			Metric metric = dataSelection.GetMetric(topSpeed);
			double value = 0;
			Assert.True(metric.Data.GetValue(ref value));
			// The sample outing's highest speed is the value at 2.5 s.
			Assert.Equal(At(speed, 2.5), value, 6);
			// The tool hands the metric's display settings on to the ADM's metric properties.
			PropertySet properties = ((PropertyFactory<QuantifiedName>)adm.MetricProperties)[topSpeed];
			// The 1 here is the decimal-places argument of the MetricInfo attribute on TopSpeed.
			Assert.Equal(1, properties.GetPropertyValue(DordaVio.DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces)));
		}

		[Fact]
		public void EachTerminatingHandlerRunsOnceWhenAMathToolIsDisposed()
		{
			var tool = new DataFactoryBase<TestMaths>();
			int first = 0, second = 0;
			((IDataFactory<QuantifiedName, Channel, IDataBlocks>)tool).Terminating += (s, e) => first++;
			((IDataFactory<QuantifiedName, Channel, IDataBlocks>)tool).Terminating += (s, e) => second++;

			// With both handlers attached, a single Dispose must raise Terminating once for each
			// of them.
			tool.Dispose();

			Assert.Equal(1, first);
			Assert.Equal(1, second);
		}
	}
}

