/*
 * A selection item that gives access to the MetricTable it stands for.
 */
namespace DordaVio.Toolbox.Metrics
{
	public interface ITableDataSelectionItem
	{
		MetricTable Table { get; }
	}
}
