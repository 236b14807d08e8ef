// Stand-in for the Office Excel interop assembly (not served, and there is no Excel application here):
// the application, workbooks, sheets and ranges that the metrics export calls. A workbook is an
// in-memory ClosedXML workbook; saving hands on to ClosedXML, which writes the .xlsx format only.
// There is no Excel window to show, so making the application visible fails as it does where no
// usable Excel is installed.
using System;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet }

    public enum XlFileFormat { xlWorkbookDefault, xlExcel8 }

    public enum XlSaveAsAccessMode { xlNoChange, xlShared, xlExclusive }

    public enum XlSaveConflictResolution { xlUserResolution, xlLocalSessionChanges, xlOtherSessionChanges }

    public enum XlHAlign { xlHAlignLeft, xlHAlignCenter, xlHAlignRight }

    public enum XlVAlign { xlVAlignTop, xlVAlignCenter, xlVAlignBottom }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }

        public bool DisplayAlerts { get; set; }

        /// <summary>Only a hidden application can be had here: there is no Excel window.</summary>
        public bool Visible
        {
            get { return false; }
            set
            {
                if (value)
                {
                    throw new COMException("There is no Excel application to show.");
                }
            }
        }

        public void Quit()
        {
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        private readonly Application m_application;

        internal Workbooks(Application application)
        {
            m_application = application;
        }

        /// <summary>A new workbook of one blank worksheet.</summary>
        public Workbook Add(object template)
        {
            return new Workbook(m_application);
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook m_workbook = new XLWorkbook();

        internal Workbook(Application application)
        {
            Application = application;
            Worksheets = new Sheets(m_workbook);
            m_workbook.AddWorksheet();
        }

        public Application Application { get; }

        public Sheets Worksheets { get; }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode,
            object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            if (FileFormat is XlFileFormat format && format != XlFileFormat.xlWorkbookDefault)
            {
                throw new COMException("Only the Excel workbook (.xlsx) format can be written here.");
            }
            m_workbook.SaveAs((string)Filename);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            m_workbook.Dispose();
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook m_workbook;

        internal Sheets(XLWorkbook workbook)
        {
            m_workbook = workbook;
        }

        /// <summary>The sheet at a 1-based position.</summary>
        public object this[object index]
        {
            get { return new Worksheet(m_workbook.Worksheet((int)index)); }
        }

        /// <summary>A new worksheet after the <paramref name="After"/> sheet (else at the end).</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            int position = After is Worksheet after ? after.Sheet.Position + 1 : m_workbook.Worksheets.Count + 1;
            return new Worksheet(m_workbook.Worksheets.Add(position));
        }
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        internal IXLWorksheet Sheet { get; }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        /// <summary>All cells of the sheet.</summary>
        public Range Cells
        {
            get { return new Range(Sheet, Sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber)); }
        }

        /// <summary>Indexed as <c>Range[cell1, cell2]</c>: the block from one cell to the other.</summary>
        public Range Range
        {
            get { return Cells; }
        }
    }

    public class Range
    {
        private readonly IXLWorksheet m_sheet;
        private readonly IXLRange m_range;

        internal Range(IXLWorksheet sheet, IXLRange range)
        {
            m_sheet = sheet;
            m_range = range;
        }

        /// <summary>
        /// <c>[row, column]</c> (1-based, from this range's first cell) is one cell;
        /// <c>[range1, range2]</c> is the block from the first cell of one to the last cell of the other.
        /// </summary>
        public Range this[object cell1, object cell2]
        {
            get
            {
                if (cell1 is Range first && cell2 is Range last)
                {
                    return new Range(m_sheet, m_sheet.Range(first.m_range.RangeAddress.FirstAddress,
                        last.m_range.RangeAddress.LastAddress));
                }
                IXLCell cell = m_range.Cell(Convert.ToInt32(cell1), Convert.ToInt32(cell2));
                return new Range(m_sheet, cell.AsRange());
            }
        }

        /// <summary>Sets the cells from a two-dimensional array the size of this range.</summary>
        public object Value2
        {
            set
            {
                var values = (object[,])value;
                for (int i = 0; i < values.GetLength(0); ++i)
                {
                    for (int j = 0; j < values.GetLength(1); ++j)
                    {
                        m_range.Cell(i + 1, j + 1).Value = XLCellValue.FromObject(values[i, j]);
                    }
                }
            }
        }

        public object HorizontalAlignment
        {
            set
            {
                switch ((XlHAlign)value)
                {
                    case XlHAlign.xlHAlignLeft:
                        m_range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                        break;
                    case XlHAlign.xlHAlignCenter:
                        m_range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        break;
                    case XlHAlign.xlHAlignRight:
                        m_range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                        break;
                }
            }
        }

        public object VerticalAlignment
        {
            set
            {
                switch ((XlVAlign)value)
                {
                    case XlVAlign.xlVAlignTop:
                        m_range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                        break;
                    case XlVAlign.xlVAlignCenter:
                        m_range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                        break;
                    case XlVAlign.xlVAlignBottom:
                        m_range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                        break;
                }
            }
        }

        /// <summary>The columns of this range (for <see cref="AutoFit"/>).</summary>
        public Range Columns
        {
            get { return this; }
        }

        public object Merge()
        {
            m_range.Merge();
            return null;
        }

        /// <summary>Fits the widths of this range's columns to their contents.</summary>
        public object AutoFit()
        {
            m_sheet.Columns(m_range.RangeAddress.FirstAddress.ColumnNumber, m_range.RangeAddress.LastAddress.ColumnNumber)
                .AdjustToContents();
            return null;
        }
    }
}
