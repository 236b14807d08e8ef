/*
 * Settings that expose the metrics to calculate as an array of quantified names.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Metrics
{
	public interface IMetricSettings
	{
		QuantifiedName[] Metrics { get; }
	}
}
