/*
 * A minimum time-region length whose seconds members carry their second count as their value, with
 * 0 for none and -1 for above average.
 */
namespace DordaVio.Toolbox.Metrics
{
	public enum MinimumTimeRegionDuration
	{
		None = 0,
		AboveAverage = -1,
		Seconds20 = 20,
		Seconds40 = 40,
		Seconds60 = 60,
	}
}
