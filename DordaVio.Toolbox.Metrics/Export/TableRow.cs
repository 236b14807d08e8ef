/*
 * A list of cells forming one row of an export table, which only code in this assembly can create.
 */
using System.Collections.Generic;

namespace DordaVio.Toolbox.Metrics.Export
{
	public class TableRow : List<TableCell>
	{
		internal TableRow()
		{
		}
	}
}
