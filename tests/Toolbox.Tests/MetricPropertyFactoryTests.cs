/*
 * Tests DordaVio.Toolbox.MetricPropertyFactory when one factory is built over another, a display's
 * over the global one. The display's factory holds only its overrides and survives a
 * BinaryFormatter round trip once Initialise links it to the global again. It reads properties
 * added to the global and shows the global values again after Clear. Its serialization constructor
 * refuses a saved Version of 3.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DordaVio;
using DordaVio.DataAnalysis;
using Xunit;
using MetricPropertyFactory = DordaVio.Toolbox.MetricPropertyFactory;

namespace Toolbox.Tests
{
	public class MetricPropertyFactoryTests
	{
		private static readonly QuantifiedName s_topSpeed = new QuantifiedName("Top Speed", Quantity.Velocity);
		/// <summary>
		/// The display name of the DecimalPlaces property, used as the key in every Get and
		/// SetPropertyValue call here.
		/// </summary>
		private static readonly string s_decimalPlaces = DordaVio.DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);

		[Fact]
		public void ADisplaysOverrideIsSavedWithTheDisplayAndLeavesTheGlobalPropertiesAlone()
		{
			var global = new MetricPropertyFactory();
			var display = new MetricPropertyFactory(global);
			// Read before the override, so the test can show later that the global value did not
			// change.
			object globalDecimalPlaces = global[s_topSpeed].GetPropertyValue(s_decimalPlaces);

			display[s_topSpeed].SetPropertyValue(s_decimalPlaces, 3);

			var formatter = new BinaryFormatter();
			var stream = new MemoryStream();
			formatter.Serialize(stream, display);
			stream.Position = 0;
			var restored = (MetricPropertyFactory)formatter.Deserialize(stream);
			// Initialise links the restored factory to the global again. The reverse, giving the
			// global a display factory, throws InvalidOperationException.
			restored.Initialise(global);

			Assert.True(restored.ContainsKey(s_topSpeed));
			Assert.Equal(3, restored[s_topSpeed].GetPropertyValue(s_decimalPlaces));
			Assert.Equal(globalDecimalPlaces, global[s_topSpeed].GetPropertyValue(s_decimalPlaces));
			Assert.True(restored.CanRevert(s_topSpeed));
			Assert.Throws<InvalidOperationException>(() => global.Initialise(restored));
		}

		[Fact]
		public void ADisplayCanOverrideAMetricWhoseGlobalPropertiesHaveAnAddedProperty()
		{
			var global = new MetricPropertyFactory();
			var display = new MetricPropertyFactory(global);
			// The property is added to the global before the display overrides the metric. The
			// display then shows both its own 5 and the global's "fast".
			global[s_topSpeed].SetPropertyValue("Comment", "fast");

			display[s_topSpeed].SetPropertyValue(s_decimalPlaces, 5);

			Assert.Equal(5, display[s_topSpeed].GetPropertyValue(s_decimalPlaces));
			Assert.Equal("fast", display[s_topSpeed].GetPropertyValue("Comment"));
		}

		[Fact]
		public void ClearingADisplaysOverridesShowsTheGlobalPropertiesAgain()
		{
			var global = new MetricPropertyFactory();
			var display = new MetricPropertyFactory(global);
			object globalDecimalPlaces = global[s_topSpeed].GetPropertyValue(s_decimalPlaces);
			display[s_topSpeed].SetPropertyValue(s_decimalPlaces, 5);

			// Clear removes the override, so ContainsKey turns false, while the indexer still
			// returns the global's values.
			display.Clear();

			Assert.False(display.ContainsKey(s_topSpeed));
			Assert.Equal(globalDecimalPlaces, display[s_topSpeed].GetPropertyValue(s_decimalPlaces));
		}

		[Fact]
		public void PropertiesSavedByANewerVersionAreRefused()
		{
			var info = new SerializationInfo(typeof(MetricPropertyFactory), new FormatterConverter());
			info.AddValue("Version", 3);
			// The non-public (SerializationInfo, StreamingContext) constructor is found by
			// reflection. Exceptions from Invoke arrive wrapped in TargetInvocationException, so
			// the inner one is the one checked.
			ConstructorInfo constructor = typeof(MetricPropertyFactory).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);

			var error = Assert.Throws<TargetInvocationException>(() => constructor.Invoke(new object[] { info, new StreamingContext() }));
			Assert.IsType<SerializationException>(error.InnerException);
		}
	}
}
