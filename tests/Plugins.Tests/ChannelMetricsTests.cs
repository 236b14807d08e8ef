using System.Runtime.Serialization;
using DordaVio.Toolbox.ChannelMetrics;
using Xunit;

namespace Plugins.Tests
{
	/// <summary>
	/// The Channel Metrics tool (DordaVio.Toolbox.ChannelMetrics) as the host keeps it in a workbook. (Its channels and metrics
	/// come from the native host's channel property factory, which the stand-in cannot provide.)
	/// </summary>
	public class ChannelMetricsTests
	{
		private static SerializationInfo NewInfo()
		{
			return new SerializationInfo(typeof(ChannelMetricsDataFactory), new FormatterConverter());
		}

		[Fact]
		public void ToolSavesItsVersionAndRestoresFromIt()
		{
			SerializationInfo info = NewInfo();
			using (var tool = new ChannelMetricsDataFactory())
			{
				tool.GetObjectData(info, new StreamingContext());
			}

			using (new ChannelMetricsDataFactory(info, new StreamingContext()))
			{
			}
			Assert.Equal(1, info.GetInt32("Version"));
		}

		[Fact]
		public void ToolRefusesStateSavedByANewerVersion()
		{
			SerializationInfo info = NewInfo();
			info.AddValue("Version", 2);

			Assert.Throws<SerializationException>(() => new ChannelMetricsDataFactory(info, new StreamingContext()));
		}
	}
}
