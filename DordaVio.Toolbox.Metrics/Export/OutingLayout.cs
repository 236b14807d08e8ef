/*
 * The ways a metrics table arranges outings: a block of columns each, interleaved rows sharing the
 * columns, or one column each.
 */
namespace DordaVio.Toolbox.Metrics.Export
{
	public enum OutingLayout
	{
		GroupedColumns,
		GroupedRows,
		SingleColumns
	}
}
