using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace DordaVio.Toolbox.Metrics.Export
{
	/// <summary>
	/// Rows of cells, where a cell with Span greater than 1 covers the slots after it in the same
	/// row.
	/// </summary>
	public abstract class Table : List<TableRow>
	{
		protected Table(string name, bool horizontalLayout, int headerColumnCount)
		{
			Name = name;
			HorizontalLayout = horizontalLayout;
			HeaderColumnCount = headerColumnCount;
		}

		public string Name { get; }

		public bool HorizontalLayout { get; }

		public int HeaderColumnCount { get; }
		
		/// <summary>
		/// Builds a grid sized by the widest row. Vertical layout transposes the grid. Slots
		/// covered by a span stay null.
		/// </summary>
		public TableCell[,] GetCells(bool horizontalLayout)
		{
			int rowCount = Count;
			// Throws when the table has no rows.
			int columnCount = this.Max(r => r.Count);
			TableCell[,] cells = horizontalLayout
				? new TableCell[rowCount, columnCount]
				: new TableCell[columnCount, rowCount];
			for (int i = 0; i < rowCount; ++i)
			{
				TableRow row = this[i];
				for (int j = 0; j < columnCount; ++j)
				{
					if (j < row.Count)
					{
						TableCell cell = row[j];
						if (cell != null)
						{
							if (horizontalLayout)
							{
								cells[i, j] = cell;
							}
							else
							{
								cells[j, i] = cell;
							}
							// Skips the slots covered by this cell's span.
							j += cell.Span - 1;
						}
					}
				}
			}
			return cells;
		}

		public void ExportToTabDelimitedAscii(StringBuilder stringBuilder)
		{
			TableCell[,] cells = GetCells(HorizontalLayout);
			int rowCount = cells.GetLength(0);
			int columnCount = cells.GetLength(1);
			for (int i = 0; i < rowCount; ++i)
			{
				for (int j = 0; j < columnCount; ++j)
				{
					TableCell cell = cells[i, j];
					if (cell != null)
					{
						stringBuilder.Append(cell.Text);
					}
					stringBuilder.Append('\t');
				}
				stringBuilder.AppendLine();
			}
		}

		/// <summary>
		/// Writes every value in one bulk Value2 assignment, then merges and aligns cell by cell.
		/// Each COM range is released so Excel is not held open.
		/// </summary>
		public void ExportToExcel(Excel.Worksheet worksheet, Action<double> progressFeedback)
		{
			worksheet.Name = Name;
			TableCell[,] cells = GetCells(HorizontalLayout);
			int rowCount = cells.GetLength(0);
			int columnCount = cells.GetLength(1);
			Excel.Range cellCollection = worksheet.Cells;
			Excel.Range worksheet1 = cellCollection[1, 1];
			Excel.Range worksheet2 = cellCollection[rowCount, columnCount];
			Excel.Range cellRange = worksheet.Range[worksheet1, worksheet2];
			object[,] outingTypeResults = new object[rowCount, columnCount];
			for (int i = 0; i < rowCount; ++i)
			{
				for (int j = 0; j < columnCount; ++j)
				{
					outingTypeResults[i, j] = cells[i, j]?.Text;
				}
			}
			cellRange.Value2 = outingTypeResults;
			Marshal.ReleaseComObject(worksheet1);
			worksheet1 = null;
			Marshal.ReleaseComObject(worksheet2);
			worksheet2 = null;
			double progress = 0;
			double progressPerOuting = 100.0 / rowCount;
			int rowNumber = 1;
			for (int i = 0; i < rowCount; ++i, ++rowNumber)
			{
				int columnNumber = 1;
				for (int j = 0; j < columnCount; ++j, ++columnNumber)
				{
					TableCell cell = cells[i, j];
					if (cell != null)
					{
						Excel.Range valueCell = cellCollection[rowNumber, columnNumber];
						// A span runs along the row in horizontal layout and down the column in
						// vertical layout, matching how GetCells placed it.
						if (cell.Span > 1)
						{
							Excel.Range lastCell;
							if (HorizontalLayout)
							{
								lastCell = cellCollection[rowNumber, columnNumber + (cell.Span - 1)];
							}
							else
							{
								lastCell = cellCollection[rowNumber + (cell.Span - 1), columnNumber];
							}
							Excel.Range mergedCells = worksheet.Range[valueCell, lastCell];
							mergedCells.Merge();
							Marshal.ReleaseComObject(valueCell);
							valueCell = null;
							Marshal.ReleaseComObject(lastCell);
							lastCell = null;
							valueCell = mergedCells;
						}
						// Alignment follows the direction of the span: horizontal alignment for
						// rows, vertical alignment for columns.
						switch (cell.Align)
						{
							case StringAlignment.Near:
								if (HorizontalLayout)
								{
									valueCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
								}
								else
								{
									valueCell.VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
								}
								break;
							case StringAlignment.Center:
								if (HorizontalLayout)
								{
									valueCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
								}
								else
								{
									valueCell.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
								}
								break;
							case StringAlignment.Far:
								if (HorizontalLayout)
								{
									valueCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
								}
								else
								{
									valueCell.VerticalAlignment = Excel.XlVAlign.xlVAlignBottom;
								}
								break;
						}
						Marshal.ReleaseComObject(valueCell);
						valueCell = null;
					}
				}
				// Progress is reported before it is incremented, so the last report is below 100.
				progressFeedback(progress);
				progress += progressPerOuting;
			}
			Excel.Range allCells = cellRange.Columns;
			allCells.AutoFit();
			Marshal.ReleaseComObject(allCells);
			Marshal.ReleaseComObject(cellRange);
			cellRange = null;
			Marshal.ReleaseComObject(cellCollection);
			cellCollection = null;
		}
	}
}
