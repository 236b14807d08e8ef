/*
 * Metric settings for time regions: which kinds of lap to include, the lap order, and a minimum
 * region duration.
 */
namespace DordaVio.Toolbox.Metrics
{
	public interface ITimeRegionMetricsSettings : IMetricSettings
	{
		bool IncludeInLaps { get; set; }
		bool IncludeOutLaps { get; set; }
		bool IncludeSlowLaps { get; set; }
		LapOrdering LapOrdering { get; set; }
		MinimumTimeRegionDuration MinimumDuration { get; set; }
	}
}
