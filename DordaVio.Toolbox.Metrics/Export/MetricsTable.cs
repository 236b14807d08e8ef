/*
 * Describes a metrics grid: outing header rows, then region header rows, then metric rows, with
 * metric names in column 0 after the header columns. It reads one outing's region names and metric
 * values back out of that grid for export. GetRegions and GetMetrics both call GetColumnOffset
 * first, to find where the outing's columns start. They then call GetRegionCount to find how many
 * columns the outing covers. Both counts depend on OutingLayout, so the grid passed in must be
 * arranged the way that layout describes.
 */
using System.Collections.Generic;

namespace DordaVio.Toolbox.Metrics.Export
{
	internal class MetricsTable : Table
	{
		internal MetricsTable(string name, bool horizontalLayout, int headerColumnCount, OutingLayout outingLayout, int outingHeaderRowCount, MetricOuting[] outings, int regionHeaderRowCount)
			: base(name, horizontalLayout, headerColumnCount)
		{
			OutingLayout = outingLayout;
			OutingHeaderRowCount = outingHeaderRowCount;
			Outings = outings;
			RegionHeaderRowCount = regionHeaderRowCount;
		}

		public OutingLayout OutingLayout { get; }

		public int OutingHeaderRowCount { get; }

		public MetricOuting[] Outings { get; }

		public int RegionHeaderRowCount { get; }

		/// <summary>
		/// Returns one quoted name per region of the outing. Through regionDescription it also
		/// returns the column-0 labels of the region header rows, joined with " - ". With no region
		/// header rows the description is empty and regions are numbered instead, so two regions
		/// give '0' and '1'.
		/// </summary>
		public string[] GetRegions(TableCell[,] cells, int outing, out string regionDescription)
		{
			int columnOffset = GetColumnOffset(outing, out int itemsThisOuting);
			int regionCount = GetRegionCount(cells, itemsThisOuting);
			List<string> regionDescriptions = new List<string>();
			for (int i = 0; i < RegionHeaderRowCount; ++i)
			{
				regionDescriptions.Add(cells[OutingHeaderRowCount + i, 0].Text);
			}
			regionDescription = string.Join(" - ", regionDescriptions);
			string[] regions = new string[regionCount];
			bool namedRegions = (RegionHeaderRowCount > 0);
			for (int i = 0; i < regionCount; ++i)
			{
				if (namedRegions)
				{
					List<string> regionRows = new List<string>();
					for (int j = 0; j < RegionHeaderRowCount; ++j)
					{
						// A statistic header has one sub-row; the sub-rows below it are empty.
						TableCell cell = cells[OutingHeaderRowCount + j, columnOffset + i];
						if (cell != null)
						{
							regionRows.Add(cell.Text);
						}
					}
					// The header texts of one column are joined and wrapped in single quotes; rows
					// "Lap" and "3" give 'Lap - 3'.
					regions[i] = "'" + string.Join(" - ", regionRows) + "'";
				}
				else
				{
					regions[i] = string.Format("'{0}'", i);
				}
			}
			return regions;
		}

		/// <summary>
		/// GroupedColumns gives the outing its own block of columns. GroupedRows shares every
		/// non-header column among all outings. SingleColumns gives each outing exactly one column.
		/// </summary>
		private int GetRegionCount(TableCell[,] cells, int itemsThisOuting)
		{
			int regionCount;
			switch (OutingLayout)
			{
				case OutingLayout.GroupedColumns:
					regionCount = itemsThisOuting;
					break;
				case OutingLayout.GroupedRows:
					regionCount = cells.GetLength(1) - HeaderColumnCount;
					break;
				case OutingLayout.SingleColumns:
					regionCount = 1;
					break;
				default:
					throw new UnexpectedEnumValueException("OutingLayout", (int)OutingLayout, typeof(OutingLayout));
			}
			return regionCount;
		}

		/// <summary>
		/// Starts just past the header columns and steps over the columns of each earlier outing.
		/// Example with one header column and outings of counts 3, 2 and 4, for outing 2:
		/// GroupedColumns gives 1+3+2 = 6, SingleColumns gives 1+2 = 3, and GroupedRows stays at 1.
		/// </summary>
		private int GetColumnOffset(int outing, out int itemsThisOuting)
		{
			int columnOffset = HeaderColumnCount;
			itemsThisOuting = Outings[outing].Count;
			for (int i = 0; i < outing; ++i)
			{
				switch (OutingLayout)
				{
					case OutingLayout.GroupedRows:
						// None
						break;
					case OutingLayout.GroupedColumns:
						// Each earlier outing adds its own count.
						columnOffset += Outings[i].Count;
						break;
					case OutingLayout.SingleColumns:
						++columnOffset;
						break;
					default:
						throw new UnexpectedEnumValueException("OutingLayout", (int)OutingLayout, typeof(OutingLayout));
				}
			}
			return columnOffset;
		}

		/// <summary>
		/// Returns values indexed [region, metric] as text, with empty strings for missing cells,
		/// plus the metric name cells from column 0. In GroupedRows each metric has one row per
		/// outing, interleaved in outing order. In the other layouts each metric has a single row.
		/// </summary>
		public string[,] GetMetrics(TableCell[,] cells, int outing, out MetricNameCell[] metricNames)
		{
			int columnOffset = GetColumnOffset(outing, out int itemsThisOuting);
			int regionCount = GetRegionCount(cells, itemsThisOuting);
			int rowCount = cells.GetLength(0);
			int firstMetricRow = OutingHeaderRowCount + RegionHeaderRowCount;
			int metricCount;
			switch (OutingLayout)
			{
				case OutingLayout.GroupedColumns:
				case OutingLayout.SingleColumns:
					metricCount = rowCount - firstMetricRow;
					break;
				case OutingLayout.GroupedRows:
					// Example: two header rows, eight rows in all and three outings give (8 - 2) /
					// 3 = 2 metrics.
					metricCount = (rowCount - firstMetricRow) / Outings.Length;
					break;
				default:
					throw new UnexpectedEnumValueException("OutingLayout", (int)OutingLayout, typeof(OutingLayout));
			}
			metricNames = new MetricNameCell[metricCount];
			int rowSkip = OutingLayout == OutingLayout.GroupedRows ? Outings.Length : 1;
			for (int i = firstMetricRow, j = 0; i < rowCount; i += rowSkip, j++)
			{
				// Column 0 of each metric row must hold a MetricNameCell, or the cast throws.
				MetricNameCell metric = (MetricNameCell)cells[i, 0];
				metricNames[j] = metric;
			}
			if (OutingLayout == OutingLayout.GroupedRows)
			{
				// Moves to this outing's row within each group. With three outings and metric rows
				// starting at 2, outing 1 reads rows 3 and 6.
				firstMetricRow += outing;
			}
			string[,] results = new string[regionCount, metricCount];
			for (int i = 0; i < regionCount; ++i)
			{
				int column = columnOffset + i;
				for (int j = firstMetricRow, k = 0; j < rowCount; j += rowSkip, k++)
				{
					results[i, k] = cells[j, column]?.Text ?? string.Empty;
				}
			}
			return results;
		}
	}
}
