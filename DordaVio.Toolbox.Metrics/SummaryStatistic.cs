/*
 * The kinds of summary statistic: min, max, mean, average, total and duration.
 */
namespace DordaVio.Toolbox.Metrics
{
	public enum SummaryStatistic
	{
		Min, Max, Mean, Average, Total, Duration
	}
}
