/*
 * Holds an export table as a list of rows of cells and writes it out as tab-separated text or into
 * an Excel worksheet. GetCells turns the rows into a rectangular grid, transposed when the layout
 * is vertical. Both writers work on that grid, so spans and empty slots come out the same way in
 * each. CopyToClipboard is the shared step the exporters use when they don't write a file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
// The alias is not named Excel: this namespace's own Excel class would hide it.
using ExcelInterop = Microsoft.Office.Interop.Excel;

namespace DordaVio.Toolbox.Metrics.Export
{
	/// <summary>
	/// Rows may differ in length. HeaderColumnCount is only stored here, for derived tables to
	/// read.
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
		/// The grid has one row per table row and as many columns as the longest row, or the
		/// transpose when horizontalLayout is false. Slots without a cell stay null. It needs at
		/// least one row, because Max throws on an empty sequence.
		/// </summary>
		public TableCell[,] GetCells(bool horizontalLayout)
		{
			int rowCount = Count;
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
							// A spanning cell skips the row entries it covers, and those slots
							// stay null. Example: entries A (span 2), x, B put A at column 0 and B
							// at column 2, and x is never read.
							j += cell.Span - 1;
						}
					}
				}
			}
			return cells;
		}

		/// <summary>
		/// Puts an export on the clipboard, which must be done from an STA thread such as the WPF UI
		/// thread. Kept out of the exporters' own methods (and never inlined into them) so that their
		/// file path also runs where WPF is not available.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void CopyToClipboard(string text)
		{
			System.Windows.Clipboard.SetDataObject(text);
		}

		/// <summary>
		/// Every field ends with a tab, including the last one, and every row ends with a line
		/// break. Null slots therefore keep later values in their own columns.
		/// </summary>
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
		/// Writes all values in one assignment, then visits each cell to merge spans and set
		/// alignment, releasing each Range it takes. Progress is reported once per row before it
		/// steps, so four rows report 0, 25, 50 and 75.
		/// </summary>
		public void ExportToExcel(ExcelInterop.Worksheet worksheet, Action<double> progressFeedback)
		{
			worksheet.Name = Name;
			TableCell[,] cells = GetCells(HorizontalLayout);
			int rowCount = cells.GetLength(0);
			int columnCount = cells.GetLength(1);
			ExcelInterop.Range cellCollection = worksheet.Cells;
			// Excel cells are 1-based, so the grid's corners are (1, 1) and (rowCount,
			// columnCount).
			ExcelInterop.Range worksheet1 = cellCollection[1, 1];
			ExcelInterop.Range worksheet2 = cellCollection[rowCount, columnCount];
			ExcelInterop.Range cellRange = worksheet.Range[worksheet1, worksheet2];
			object[,] outingTypeResults = new object[rowCount, columnCount];
			for (int i = 0; i < rowCount; ++i)
			{
				for (int j = 0; j < columnCount; ++j)
				{
					outingTypeResults[i, j] = cells[i, j]?.Text;
				}
			}
			// A single Value2 assignment of a 2D array fills the whole range, rather than one call
			// per cell.
			cellRange.Value2 = outingTypeResults;
			Excel.ReleaseComObject(worksheet1);
			worksheet1 = null;
			Excel.ReleaseComObject(worksheet2);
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
						ExcelInterop.Range valueCell = cellCollection[rowNumber, columnNumber];
						// Spans run across columns in the horizontal layout and down rows in the
						// vertical one, matching where GetCells placed the cell.
						if (cell.Span > 1)
						{
							ExcelInterop.Range lastCell;
							if (HorizontalLayout)
							{
								lastCell = cellCollection[rowNumber, columnNumber + (cell.Span - 1)];
							}
							else
							{
								lastCell = cellCollection[rowNumber + (cell.Span - 1), columnNumber];
							}
							ExcelInterop.Range mergedCells = worksheet.Range[valueCell, lastCell];
							mergedCells.Merge();
							Excel.ReleaseComObject(valueCell);
							valueCell = null;
							Excel.ReleaseComObject(lastCell);
							lastCell = null;
							// The merged range takes over as the cell to align, and it is released
							// below in the corner cell's place.
							valueCell = mergedCells;
						}
						// Alignment goes on the horizontal axis for horizontal tables and on the
						// vertical axis otherwise. Near, Center and Far map to left, center and
						// right, or to top, center and bottom.
						switch (cell.Align)
						{
							case StringAlignment.Near:
								if (HorizontalLayout)
								{
									valueCell.HorizontalAlignment = ExcelInterop.XlHAlign.xlHAlignLeft;
								}
								else
								{
									valueCell.VerticalAlignment = ExcelInterop.XlVAlign.xlVAlignTop;
								}
								break;
							case StringAlignment.Center:
								if (HorizontalLayout)
								{
									valueCell.HorizontalAlignment = ExcelInterop.XlHAlign.xlHAlignCenter;
								}
								else
								{
									valueCell.VerticalAlignment = ExcelInterop.XlVAlign.xlVAlignCenter;
								}
								break;
							case StringAlignment.Far:
								if (HorizontalLayout)
								{
									valueCell.HorizontalAlignment = ExcelInterop.XlHAlign.xlHAlignRight;
								}
								else
								{
									valueCell.VerticalAlignment = ExcelInterop.XlVAlign.xlVAlignBottom;
								}
								break;
						}
						Excel.ReleaseComObject(valueCell);
						valueCell = null;
					}
				}
				progressFeedback(progress);
				progress += progressPerOuting;
			}
			// Column widths are fitted only after all values and merges are in place.
			ExcelInterop.Range allCells = cellRange.Columns;
			allCells.AutoFit();
			Excel.ReleaseComObject(allCells);
			Excel.ReleaseComObject(cellRange);
			cellRange = null;
			Excel.ReleaseComObject(cellCollection);
			cellCollection = null;
		}
	}
}
