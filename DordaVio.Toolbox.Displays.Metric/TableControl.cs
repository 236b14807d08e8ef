namespace DordaVio.Toolbox.Displays
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Excel;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Runtime.InteropServices;
    using Font = System.Drawing.Font;
    using Point = System.Drawing.Point;
    using Rectangle = System.Drawing.Rectangle;

    /// <summary>
    /// This is an old Metric Display Control Host that displays rows of data in a table format.
    /// </summary>
    abstract class TableControl: MetricControlHost
    {
        enum ScrollState
        {
            None,
            Horizontal,
            Vertical
        }

        bool m_displayMetricsInvalid;
        /// <summary>
        /// Every cell edge, sub-row separator and scroll bar border is one grid pixel, and all
        /// pixel maths assumes this width.
        /// </summary>
        protected const int GridWidth = 1;
        Color m_gridColour = Color.Empty;
        LayoutMode m_layout;
        bool m_showGrid;
        
        Size m_sizeCell;
        int[] m_fixedCellWidths;
        int[] m_fixedCellHeights;

        Rectangle m_innerTableRectangle;
        Rectangle m_horizontalScrollRegionRectangle;
        Rectangle m_horizontalScrollBarRectangle;
        Rectangle m_verticalScrollRegionRectangle;
        Rectangle m_verticalScrollBarRectangle;
        Rectangle m_bounds;

        Size m_scrollableSize;
        Size m_visibleSize;
        Size m_fixedPixelsSize;
        Size m_fixedCellsSize;
        Size m_tableCellsSize;

        const double m_scrollBarWidthInches = 0.07291666666666667;
        const double m_cellPaddingInches = 0.020833333333333332;
        /// <summary>
        /// These defaults are only used before the first metrics pass, which replaces them with
        /// DPI-based values.
        /// </summary>
        int m_scrollBarWidth = 7; // scrollBarWidthInches * Xdpi, ceil
        int m_cellPadding = 2; // cellPaddingInches * Xdpi, ceil

        /// <summary>
        /// Index of the first scrollable cell shown on each screen axis. It includes the fixed
        /// cells, so its smallest value is the fixed count.
        /// </summary>
        Point m_startCellPoint;
        int m_fixedRows;
        int m_fixedColumns;

        ScrollState m_scrollState;

        Point m_scrollStartPoint;
        Point m_scrollPoint;

        bool m_outOfScrollRange;
        /// <summary>
        /// These are pixel tolerances around the scroll bar during a drag. See OnMouseMove.
        /// </summary>
        const int m_perpendicularScrollRange = 50;
        const int m_parallelScrollRange = 25;

        Brush m_foregroundBrush;
        Pen m_foregroundPen;

        Brush m_gridBrush;
        Pen m_gridPen;

        Control m_parent;
        ControlHost m_controlHost;

        /// <summary>
        /// Constructor
        /// </summary>
        protected TableControl()
        {
            Initialise();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        protected TableControl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Initialise();
        }

        /// <summary>
        /// Initialise the display
        /// </summary>
        void Initialise()
        {
            // Cached metrics start invalid, so the first paint measures everything.
            m_scrollState = ScrollState.None;
            InvalidateTable(false);
            m_startCellPoint = new Point();
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The parent handler and host colour handlers are removed, so neither keeps this
                // control alive after disposal.
                if (m_parent != null)
                {
                    m_parent.ParentChanged -= m_parent_ParentChanged;
                    m_parent = null;
                }
                ControlHost = null;
                // Setting these to null disposes the cached GDI objects through the private
                // setters.
                ForegroundBrush = null;
                ForegroundPen = null;
                GridBrush = null;
                GridPen = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets/sets the number of fixed rows
        /// </summary>
        public int FixedRows
        {
            get { return m_fixedRows; }
            set
            {
                m_fixedRows = value;
                // In horizontal layout fixed rows are on the Y axis, and in vertical layout on X.
                // The scroll start is reset to the first row after the fixed ones.
                if (m_layout == LayoutMode.Horizontal)
                    m_startCellPoint.Y = m_fixedRows;
                else
                    m_startCellPoint.X = m_fixedRows;
                InvalidateTable(false);
            }
        }

        /// <summary>
        /// Gets/sets the number of fixed columns
        /// </summary>
        public int FixedColumns
        {
            get { return m_fixedColumns; }
            set
            {
                m_fixedColumns = value;
                // Fixed columns are on X in horizontal layout and on Y in vertical layout, and the
                // scroll start is reset to just after them.
                if (m_layout == LayoutMode.Horizontal)
                    m_startCellPoint.X = m_fixedColumns;
                else
                    m_startCellPoint.Y = m_fixedColumns;
                InvalidateTable(false);
            }
        }

        /// <summary>
        /// Gets the foreground brush
        /// </summary>
        public Brush ForegroundBrush
        {
            get
            {
                if (m_foregroundBrush == null)
                    ForegroundBrush = new SolidBrush(ForeColor);
                return m_foregroundBrush;
            }
            private set
            {
                if (m_foregroundBrush != null)
                {
                    m_foregroundBrush.Dispose();
                    m_foregroundBrush = null;
                }
                m_foregroundBrush = value;
            }
        }

        /// <summary>
        /// Gets the foreground pen
        /// </summary>
        public Pen ForegroundPen
        {
            get
            {
                if (m_foregroundPen == null)
                    ForegroundPen = new Pen(ForeColor, GridWidth);
                return m_foregroundPen;
            }
            private set
            {
                if (m_foregroundPen != null)
                {
                    m_foregroundPen.Dispose();
                    m_foregroundPen = null;
                }
                m_foregroundPen = value;
            }
        }

        /// <summary>
        /// Gets the grid pen
        /// </summary>
        public Pen GridPen
        {
            get
            {
                if (m_gridPen == null)
                    GridPen = new Pen(GridColor, GridWidth);
                return m_gridPen;
            }
            private set
            {
                if (m_gridPen != null)
                {
                    m_gridPen.Dispose();
                    m_gridPen = null;
                }
                m_gridPen = value;
            }
        }

        /// <summary>
        /// Gets the grid brush
        /// </summary>
        public Brush GridBrush
        {
            get
            {
                if (m_gridBrush == null)
                    GridBrush = new SolidBrush(GridColor);
                return m_gridBrush;
            }
            private set
            {
                if (m_gridBrush != null)
                {
                    m_gridBrush.Dispose();
                    m_gridBrush = null;
                }
                m_gridBrush = value;
            }
        }

        /// <summary>
        /// Gets/sets the grid colour
        /// </summary>
        [ComVisible(true)]
        public Color GridColor
        {
            get { return m_gridColour; }
            set
            {
                if (m_gridColour != value)
                {
                    // Dropping the cached brush and pen makes the getters rebuild them in the new
                    // colour. Setting the same colour keeps them.
                    GridBrush = null;
                    GridPen = null;
                    m_gridColour = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the grid is shown.
        /// </summary>
        public virtual bool ShowGrid
        {
            get { return m_showGrid; }
            set
            {
                m_showGrid = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets/sets the display layout mode for the table.
        /// </summary>
        public LayoutMode LayoutMode
        {
            get { return m_layout; }
            set
            {
                // A layout change swaps the axes, so the cached metrics are thrown away.
                m_layout = value;
                InvalidateTable(false);
            }
        }

        ControlHost ControlHost
        {
            set
            {
                // Setting the same host again does nothing, and colours are copied only when the
                // host changes.
                if (value != m_controlHost)
                {
                    if (m_controlHost != null)
                    {
                        // The old host's handlers are removed so the old host keeps no reference
                        // to this control.
                        m_controlHost.BackColorChanged -= m_controlHost_BackColorChanged;
                        m_controlHost.ForeColorChanged -= m_controlHost_ForeColorChanged;
                        m_controlHost.GridColorChanged -= m_controlHost_GridColorChanged;
                    }
                    m_controlHost = value;
                    if (m_controlHost != null)
                    {
                        m_controlHost.BackColorChanged += m_controlHost_BackColorChanged;
                        m_controlHost.ForeColorChanged += m_controlHost_ForeColorChanged;
                        m_controlHost.GridColorChanged += m_controlHost_GridColorChanged;

                        // Colours are copied straight away so the control matches the new host
                        // before any change event arrives.
                        BackColor = m_controlHost.BackColor;
                        ForeColor = m_controlHost.ForeColor;
                        GridColor = m_controlHost.GridColor;
                    }
                }
            }
        }


        /// <summary>
        /// Derived classes should override this to get the cell icon size, in pixels, for the specified cell.
        /// </summary>
        /// <param name="cell">The cell index</param>
        /// <param name="row">The row index</param>
        /// <returns>The width/height of a square icon</returns>
        protected virtual int OnCellIconSize(int cell, int row)
        {
            return 0;
        }

        /// <summary>
        /// Derived classes that override OnCellIconSize need to override this and draw the icon
        /// </summary>
        /// <param name="g">The graphics object for drawing</param>
        /// <param name="cellRect">The extents of the cell</param>
        /// <param name="cell">Cell index</param>
        /// <param name="row">Row index</param>
        protected virtual void OnDrawCellIcon(Graphics g, Rectangle cellRect, int cell, int row)
        {
            return;
        }

        /// <summary>
        /// Derived classes should override this to get the spanning factor. Overriding this
        /// function, and returning a factor greater than 1 means that there is no need to override
        /// OnMeasureCell because the table control will assume that a cell has the same size as
        /// sizeCell(where row and column  are same as the two first parameters of OnMeasureCell).
        /// </summary>
        /// <param name="cell">Cell index</param>
        /// <param name="row">Row index</param>
        /// <returns>The span factor(1 or more)</returns>
        protected virtual int OnCellSpan(int cell, int row)
        {
            return 1;
        }

        /// <summary>
        /// Overridable returns the numer of sub-rows that this cell has.
        /// Sub-rows behave similar to cells in that they are under the same fixed header
        /// but have a different vertical axis position and range, however all sub-rows
        /// share the same range on the horizontal axis.
        /// sub-rows are useful when you wish to display more data per cell without
        /// having to extend the width of the cell.
        /// </summary>
        /// <param name="cell">The cell</param>
        /// <param name="row">The row the cell belongs to</param>
        /// <returns>The number of subrows each cell contains</returns>
        protected virtual int OnCellSubRows(int cell, int row)
        {
            return 1;
        }

        /// <summary>
        /// Derived classes should override this to supply the text content for the specified cell, and
        /// text alignment and background colour information if desired.
        /// This version actually has 6 parameters because it accepts a subRow parameter. This is useful
        /// when you want to divide the cell into a number of sub rows, each sub row should have the same
        /// text alignment and background colour characteristics.
        /// </summary>
        /// <param name="cell">Cell index</param>
        /// <param name="row">Row index</param>
        /// <param name="subRow">The sub row index</param>
        /// <param name="exporting">true, if this is being exorted</param>
        /// <param name="text">The text for the cell</param>
        /// <param name="align">The alignment for the text.</param>
        /// <param name="backgroundColour">The background colour for the cell</param>
        protected abstract void OnCellText(int cell, int row, int subRow, bool exporting, out string text, out StringAlignment align, out Color backgroundColour);

        /// <summary>
        /// Derived classes should override this to supply the number of rows.
        /// </summary>
        /// <returns>The row count</returns>
        protected abstract int OnRowCount();

        /// <summary>
        /// Derived classes should override this to supply the cell count for the specified row.
        /// </summary>
        /// <param name="row">Row index</param>
        /// <returns>The cell count</returns>
        protected abstract int OnCellCount(int row);

        /// <summary>
        /// Derived classes should override this function in order to setup the Excel Grid prior
        /// to data insertion.
        /// </summary>
        /// <param name="sheet">The Excel worksheet to operate on</param>
        /// <param name="row">The initial row index you can safely insert this row.</param>
        protected virtual void OnStartExcelExport(Worksheet sheet, ref int row)
        {
        }

        /// <summary>
        /// Derived classes should override this function in order to setup the Excel Grid prior
        /// to data insertion.
        /// </summary>
        /// <param name="sheet">The Excel worksheet to operate on</param>
        /// <param name="row">Set a new value to the row index to adjust where the next row will be inserted. This should be ((n * SubRows) + StartRow)</param>
        protected virtual void OnEndExcelExport(Worksheet sheet, ref int row)
        {
        }

        /// <summary>
        /// Derived classes should override this method to do any nessicary setup before copying
        /// to the clipboard.  The stringBulder to which to copy the data is provided.  Changes
        /// to this will be copied to the clipboard.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        protected virtual void OnStartTextExport(StringBuilder stringBuilder)
        {
        }

        /// <summary>
        /// Derived classes should override this method to do any nessicary teardown after copying
        /// to the clipboard.  The stringBulder to which to copy the data is provided.  Any changes
        /// to this will be appended to the clipboard.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        protected virtual void OnEndTextExport(StringBuilder stringBuilder)
        {
        }

        bool IsExcelInteropInstalled()
        {
            bool result = false;
            // The check looks only at assemblies this one references, and counts interop as
            // present when that reference actually loads.
            AssemblyName[] referenced = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            foreach (AssemblyName name in referenced)
            {
                if (name.Name == "Microsoft.Office.Interop.Excel")
                {
                    // attempt to load the assembly to ensure it is available
                    try
                    {
                        Assembly referencedAssembly = Assembly.Load(name);
                        result = true;
                    }
                    catch (FileNotFoundException) // Interop assembly was not available.
                    {
                        // A failed load moves on to the remaining references and leaves the result
                        // false.
                        continue;
                    }
                    catch (FileLoadException)
                    {
                        // Interop assembly was not available.
                        continue;
                    }
                    // Stop at the first interop reference that loads.
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Exports the table control horizontally to excel
        /// </summary>
        protected void ExportToExcel()
        {
            // we need to detect if interop has been installed
            // and proceed only if it has.
            if (IsExcelInteropInstalled())
            {
                // Interop types are used only in this separate method, so they are not needed
                // unless the check passed.
                PerformExportToExcel();
            }
            else
            {
                MessageBox.Show("Could not export to Excel.\n A supported version of Excel and the Excel Interop is required to use this functionality", "Export To Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// this function will perform the excel interop.
        /// it has been seperated out so that the exporttoexcel function doesnt contain expensive interop instruction
        /// which would otherwise attempt to load interop regardless of whether it has been installed or not.
        /// </summary>
        void PerformExportToExcel()
        {
            try
            {
                ApplicationClass excelApplication = new ApplicationClass();
                if (excelApplication != null)
                {
                    // Excel is shown before filling, so it stays open for the user after the
                    // export.
                    excelApplication.Visible = true;

                    Workbooks workbooks = excelApplication.Workbooks;
                    if (workbooks != null)
                    {
                        Workbook workbook = workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        // The new single-sheet workbook has its sheet at index 1.
                        Worksheet sheet = (Worksheet)workbook.Worksheets[1];

                        // Spreadsheet rows and columns start at 1. OnStartExcelExport may move the
                        // start down to leave room for headings.
                        int row = 1;
                        OnStartExcelExport(sheet, ref row);

                        int rowCount = OnRowCount();
                        for (int tableRow = 0; tableRow < rowCount; tableRow++)
                        {
                            ExportRowToExcel(sheet, ref row, tableRow);
                        }

                        OnEndExcelExport(sheet, ref row);

                        // Columns are fitted once, after all rows and the end hook have written.
                        sheet.Columns.AutoFit();
                    }
                }
            }
            catch (COMException)
            {
                MessageBox.Show("Could not export to Excel.\n A supported version of Excel is required to use this functionality", "Export To Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void ExportRowToExcel(Worksheet sheet, ref int excelRow, int tableRow)
        {
            // When the layout is vertical, table rows are written as spreadsheet columns, so the
            // sheet reads the same way as the screen.
            bool horizontal = LayoutMode == LayoutMode.Vertical;

            int cellCount = OnCellCount(tableRow);

            // One spreadsheet line is used per sub-row, so the row takes as many lines as its
            // deepest cell. A row with no cells takes none.
            int subRows = 0;

            for (int cell = 0; cell < cellCount; cell++)
            {
                int tempSubRows = OnCellSubRows(cell, tableRow);
                if (tempSubRows > subRows)
                    subRows = tempSubRows;
            }

            int excelColumnCount = 0;

            for (int i = 0; i < subRows; i++)
            {
                int cellsStart = 0;

                for (int cell = 0; cell < cellCount; cell++)
                {
                    int cellspan = OnCellSpan(cell, tableRow);

                    if (cellspan > 1)
                    {
                        Range rangeStart, rangeEnd;

                        if (!horizontal)
                        {
                            rangeStart = (Range)sheet.Cells[excelRow + i, cellsStart + 1];
                            rangeEnd = (Range)sheet.Cells[excelRow + i, cellsStart + cellspan];
                        }
                        else
                        {
                            rangeStart = (Range)sheet.Cells[cellsStart + 1, excelRow + i];
                            rangeEnd = (Range)sheet.Cells[cellsStart + cellspan, excelRow + i];
                        }
                        Range range = sheet.get_Range(rangeStart, rangeEnd);
                        // Merge(true) merges each line of the range on its own, so a spanning cell
                        // becomes one merged cell per sub-row.
                        range.Merge(true);
                    }

                    // Positions advance by span, so cells after a spanning one land in the columns
                    // after the merge.
                    cellsStart += cellspan;
                }

                // The total spanned width sizes the value array and the target range below.
                excelColumnCount = cellsStart;
            }

            for (int i = 0; i < subRows; i++)
            {
                // The whole line is filled with one array assignment, so each sub-row needs a
                // single interop call instead of one per cell.
                Array my2DArray;
                if (!horizontal)
                {
                    int[] dimensions = { 1, excelColumnCount };
                    my2DArray = Array.CreateInstance(typeof(object), dimensions);
                }
                else
                {
                    int[] dimensions = { excelColumnCount, 1 };
                    my2DArray = Array.CreateInstance(typeof(object), dimensions);
                }

                int arrayColumn = 0;

                for (int cell = 0; cell < cellCount; cell++)
                {
                    int cellspan = OnCellSpan(cell, tableRow);
                    string text = "";

                    // A cell with fewer sub-rows than the row leaves its lower lines empty.
                    if (i < OnCellSubRows(cell, tableRow))
                    {
                        StringAlignment align;
                        Color back;
                        OnCellText(cell, tableRow, i, true, out text, out align, out back);
                    }

                    object val = null;
                    try
                    {
                        // Text that parses as a number is stored as a double so the sheet treats
                        // it as numeric. The parse follows the current culture.
                        double dbl = double.Parse(text);
                        val = dbl;
                    }
                    catch (FormatException)
                    {
                        val = text;
                    }

                    if (!horizontal)
                        my2DArray.SetValue(val, 0, arrayColumn);
                    else
                        my2DArray.SetValue(val, arrayColumn, 0);

                    // Only the first column of a span gets the value, which is where a merged
                    // range shows it.
                    arrayColumn += cellspan;
                }

                Range start, end;
                if (!horizontal)
                {
                    start = (Range)sheet.Cells[excelRow + i, 1];
                    end = (Range)sheet.Cells[excelRow + i, excelColumnCount];
                }
                else
                {
                    start = (Range)sheet.Cells[1, excelRow + i];
                    end = (Range)sheet.Cells[excelColumnCount, excelRow + i];
                }
                Range range = sheet.get_Range(start, end);
                range.Value2 = my2DArray;
            }

            // excelRow comes back advanced past every line this row used, ready for the next row
            // or for OnEndExcelExport.
            excelRow = excelRow + subRows;
        }

        /// <summary>
        /// Copies the table control as tab delimited text.
        /// </summary>
        protected void CopyAsText()
        {
            StringBuilder stringBuilder = new StringBuilder(1024);

            OnStartTextExport(stringBuilder);

            // Horizontal layout copies rows as lines. Vertical layout turns the table so each
            // screen column becomes a line.
            if (LayoutMode != LayoutMode.Vertical)
            {
                int rowCount = OnRowCount();
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    ExportRowAsText(stringBuilder, rowIndex);
                }
            }
            else
            {
                ExportInvertedTableAsText(stringBuilder);
            }

            OnEndTextExport(stringBuilder);

            // The text goes on the clipboard as a plain string.
            Clipboard.SetDataObject(stringBuilder.ToString());
        }

        void ExportInvertedTableAsText(StringBuilder stringBuilder)
        {
            // we want to get the maximum number of cells per row
            // store that in a variable maxCellCount
            // also calculate the max number of subrows
            // keep a index factor to say: this cell has how many subrows
            // we need the same information for sub rows too.
            int rowCount = OnRowCount();

            int maxCellCount = 0;

            // The deepest sub-row count is kept per row.
            int[] maxSubRowCount = new int[rowCount];

            // create a 2d array that has as points the row and the cell
            // counting the spanning also

            for(int row=0; row < rowCount; row++)
            {
                int cellCount = OnCellCount(row);

                int spanCount = 0;
                int localMaxSubRowCount = 0;

                for (int cell = 0; cell < cellCount; cell++)
                {
                    // Width is counted in spanned columns so spanning cells keep later cells in
                    // their columns.
                    spanCount += OnCellSpan(cell, row);
                    int subRowCount = OnCellSubRows(cell, row);
                    if (subRowCount > localMaxSubRowCount)
                        localMaxSubRowCount = subRowCount;
                }

                if (spanCount > maxCellCount)
                    maxCellCount = spanCount;

                maxSubRowCount[row] = localMaxSubRowCount;
            }
            // The grid maps each spanned column of each row to its cell index. Unused trailing
            // slots stay 0.
            int[,] table = new int[rowCount, maxCellCount];

            for (int row = 0; row < rowCount; row++)
            {
                // the number of cells in this row
                int cellCount = OnCellCount(row);
                // so lets build an inverted matrix of the rows
                int cellIndex = 0;

                for (int cell = 0; cell < cellCount; cell++)
                {
                    int spanFactor = OnCellSpan(cell, row);
                    // A cell with span 2 fills its slot with its index and the next slot with -1,
                    // which marks a continuation.
                    table[row, cellIndex++] = cell;
                    for (int i = 1; i < spanFactor; i++)
                        table[row, cellIndex++] = -1;
                }
            }
            // notes:
            // cells that span are repeated and have a -1
            // therefore when i encounter a -1, then i copy blanks instead.

            for (int i = 0; i < maxCellCount; i++)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    int cell = table[row, i];
                    if (cell >= 0)
                    {
                        //now get the text for this cell
                        int subRowCount = OnCellSubRows(cell, row);

                        // Every sub-row of a cell is written one after another on the same line,
                        // each followed by a tab.
                        for (int j = 0; j < subRowCount; j++)
                        {
                            StringAlignment alignment;
                            string text;
                            Color backColour;
                            OnCellText(cell, row, j, true, out text, out alignment, out backColour);
                            stringBuilder.Append(text);
                            stringBuilder.Append("\t");
                        }

                    }
                    else
                    {
                        // A continuation slot writes one empty field, so later cells stay aligned.
                        stringBuilder.Append("\t");
                    }

                }
                // Lines end with a bare newline, unlike ExportRowAsText, which uses
                // Environment.NewLine.
                stringBuilder.Append("\n");
            }
        }

        void ExportRowAsText(StringBuilder stringBuilder, int row)
        {
            int cellCount = OnCellCount(row);

            int maxSubRowCount = 0;

            for (int cell = 0; cell < cellCount; cell++)
            {
                int cellSubRowCount = OnCellSubRows(cell,row);
                if (cellSubRowCount > maxSubRowCount)
                    maxSubRowCount = cellSubRowCount;
            }

            // Each sub-row becomes its own text line, like the spreadsheet export.
            for (int subRow = 0; subRow < maxSubRowCount; subRow++)
            {
                for (int cell = 0; cell < cellCount; cell++)
                {
                    string text = "";

                    if (subRow < OnCellSubRows(cell, row))
                    {
                        int cellspan = OnCellSpan(cell, row);
                        StringAlignment align;
                        Color back;
                        OnCellText(cell, row, subRow, true, out text, out align, out back);
                        stringBuilder.Append(text);

                        // this next bit is to handle the excel export of cells that span. The data
                        // must be filled in the correct location otherwise alignment will be screwed as
                        // well as spanning. So we add a coulpe of additional tabs here.
                        for (int i = 0; i < cellspan; i++)
                        {
                            stringBuilder.Append("\t");
                        }
                    }
                    else
                    {
                        // A cell without this sub-row still writes one tab, so the cells after it
                        // do not move left.
                        stringBuilder.Append("\t");
                    }
                }
                stringBuilder.Append(Environment.NewLine);
            }
        }
        /// <summary>
        /// called when the parent has changed or been removed
        /// </summary>
        /// <param name="e">The event args</param>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (m_parent != null)
            {
                // The handler is taken off the old parent so it no longer retargets this control.
                m_parent.ParentChanged-= m_parent_ParentChanged;
            }
            m_parent = Parent;
            // The colour host is the grandparent. The parent's ParentChanged is watched so the
            // host is found if the parent is placed into it later.
            if (m_parent != null)
            {
                m_parent.ParentChanged += m_parent_ParentChanged;
            }
            // we need to hook in order to watch for colour changes.
            ControlHost = m_parent?.Parent as ControlHost;
        }

        void m_parent_ParentChanged(object sender, EventArgs e)
        {
            // we need to hook in order to watch for colour changes.
            ControlHost = m_parent.Parent as ControlHost;
        }

        void m_controlHost_BackColorChanged(object sender, EventArgs e)
        {
            // we need to hook in order to watch for colour changes.
            BackColor = m_controlHost.BackColor;
        }


        void m_controlHost_ForeColorChanged(object sender, EventArgs e)
        {
            // foreground brush and pen have to be lazyly instantiated.
            ForegroundBrush = null;
            // Clearing disposes the cached brush and pen, and the getters rebuild them with the
            // new ForeColor on next use.
            ForegroundPen = null;
            ForeColor = m_controlHost.ForeColor;
        }

        void m_controlHost_GridColorChanged(object sender, EventArgs e)
        {
            GridColor = m_controlHost.GridColor;
        }

        /// <summary>
        /// returns the number of rows
        /// </summary>
        /// <returns></returns>
        protected int RowCount()
        {
            return OnRowCount();
        }

        /// <summary>
        /// returns the number of cells per row
        /// </summary>
        /// <param name="row">row index</param>
        /// <returns></returns>
        protected int CellCount(int row)
        {
            return OnCellCount(row);
        }

        /// <summary>
        /// Invalidate the display data on the table
        /// </summary>
        public virtual void InvalidateTable(bool redrawOnly)
        {
            // With redrawOnly true the cached sizes are kept and only a repaint is asked for. With
            // false every cell is re-measured at the next paint.
            if (!redrawOnly)
                m_displayMetricsInvalid = true;
            Invalidate();
        }

        void DrawHScroll(Graphics graphics, Rectangle bounds)
        {
            graphics.DrawRectangle(ForegroundPen, m_horizontalScrollRegionRectangle);
            graphics.FillRectangle(GridBrush, m_horizontalScrollBarRectangle);
            graphics.DrawRectangle(ForegroundPen, m_horizontalScrollBarRectangle);
        }

        void DrawVScroll(Graphics graphics, Rectangle boundsRect)
        {
            graphics.DrawRectangle(ForegroundPen, m_verticalScrollRegionRectangle);
            graphics.FillRectangle(GridBrush, m_verticalScrollBarRectangle);
            graphics.DrawRectangle(ForegroundPen, m_verticalScrollBarRectangle);
        }

        int ScrollHorizontally(int move)
        {
            // Clamp the move so the thumb stays inside its track. The clamped amount is returned,
            // and drag code adds it to m_scrollPoint so the pointer and thumb stay in step.
            if (move > 0)
                move = Math.Min(m_horizontalScrollRegionRectangle.Right - m_horizontalScrollBarRectangle.Right, move);
            else if (move < 0)
                move = Math.Max(m_horizontalScrollRegionRectangle.Left - m_horizontalScrollBarRectangle.Left, move);

            m_horizontalScrollBarRectangle.Offset(move, 0);

            if (move != 0)
            {
                float center = m_horizontalScrollBarRectangle.Left - m_horizontalScrollRegionRectangle.Left;
                float total = m_scrollableSize.Width;
                float scrollBarWidth = m_horizontalScrollRegionRectangle.Width;
                // The drag position becomes a fraction of the track. This calls the float
                // overload, which turns the fraction into a start cell.
                float ratio = center / scrollBarWidth;
                ScrollHorizontally(ratio);
            }

            return move;
        }

        int ScrollVertically(int move)
        {
            if (move > 0)
                move = Math.Min(m_verticalScrollRegionRectangle.Bottom - m_verticalScrollBarRectangle.Bottom, move);
            else if (move < 0)
                move = Math.Max(m_verticalScrollRegionRectangle.Top - m_verticalScrollBarRectangle.Top, move);

            m_verticalScrollBarRectangle.Offset(0, move);

            if (move != 0)
            {
                float center = m_verticalScrollBarRectangle.Top - m_verticalScrollRegionRectangle.Top;
                float total = m_scrollableSize.Height;
                float scrollBarWidth = m_verticalScrollRegionRectangle.Height;
                float ratio = center / scrollBarWidth;
                // The float argument picks the ratio overload, not this int overload, so this is
                // not recursion.
                ScrollVertically(ratio);
            }

            // return the amount moved
            return move;
        }

        void CancelScrolling()
        {
            if (m_scrollState != ScrollState.None)
            {
                // The out-of-range flag is cleared as well, so the next drag starts in range.
                m_scrollState = ScrollState.None;
                m_outOfScrollRange = false;
            }
        }

        void MoveDown()
        {
            // Arrow keys page by a whole thumb length, not by one cell.
            ScrollVertically(m_verticalScrollBarRectangle.Height);
        }

        void MoveUp()
        {
            ScrollVertically(m_verticalScrollBarRectangle.Height * -1);
        }

        void MoveRight()
        {
            ScrollHorizontally(m_horizontalScrollBarRectangle.Width);
        }

        void MoveLeft()
        {
            ScrollHorizontally(m_horizontalScrollBarRectangle.Width * -1);
        }

        void ScrollHorizontally(float ratio)
        {
            // Fraction times the number of scrollable cells, rounded, then shifted past the fixed
            // cells. For example, a thumb 35 px into a 200 px track with 18 scrollable cells gives
            // 0.175 * 18 = 3.15, so 3, and with 2 fixed columns the start index is 5.
            float visibleCells = m_tableCellsSize.Width - m_fixedCellsSize.Width;
            float cells = ratio * visibleCells;
            // Math.Round uses banker's rounding, so an exact .5 goes to the even cell.
            m_startCellPoint.X = (int)Math.Round(cells);

            m_startCellPoint.X += m_fixedCellsSize.Width;
            Invalidate(true);
        }

        void ScrollVertically(float ratio)
        {
            float visibleCells = m_tableCellsSize.Height - m_fixedCellsSize.Height;
            float cells = ratio * visibleCells;
            m_startCellPoint.Y = (int)Math.Round(cells);

            m_startCellPoint.Y += m_fixedCellsSize.Height;
            Invalidate(true);
        }

        void CalculateHorizontalScrollBar()
        {
            // When there is no scrollable width, the track and thumb are empty, so hit tests and
            // drawing ignore them.
            if (m_scrollableSize.Width > 0)
            {
                // The track runs from the end of the fixed columns to the table edge, just under
                // the table, one grid pixel below.
                m_horizontalScrollRegionRectangle = new Rectangle(m_fixedPixelsSize.Width, m_innerTableRectangle.Bottom + GridWidth, m_innerTableRectangle.Width - m_fixedPixelsSize.Width, m_scrollBarWidth - GridWidth);

                // Pull the start cell back while the last page would run past the scrollable
                // extent, so a resize or a shorter table leaves no empty space at the end. It
                // stops at the first scrollable cell.
                while ((m_startCellPoint.X - m_fixedCellsSize.Width) * (m_sizeCell.Width + GridWidth) + m_visibleSize.Width > m_scrollableSize.Width && m_startCellPoint.X > m_fixedCellsSize.Width)
                {
                    --m_startCellPoint.X;
                }

                if (m_startCellPoint.X < m_fixedCellsSize.Width)
                    m_startCellPoint.X = m_fixedCellsSize.Width;

                float position = m_startCellPoint.X - m_fixedCellsSize.Width;
                float itemWidth = m_sizeCell.Width + GridWidth;
                float frameWidth = m_visibleSize.Width;
                float totalWidth = m_scrollableSize.Width;
                    
                m_horizontalScrollBarRectangle = m_horizontalScrollRegionRectangle;
                // The thumb offset maps the first scrolled cell onto the region. Starting 3 cells
                // in with a 31 px pitch gives 3 * 31 * 200 / 572 ≈ 32.5, which rounds to 33 px.
                m_horizontalScrollBarRectangle.Offset((int)Math.Round(position * itemWidth * frameWidth / totalWidth), 0);
                // Thumb length is in proportion to visible over total. With 200 px visible and 572
                // px total it is 200 * 200 / 572 ≈ 69.9, which rounds to 70 px.
                m_horizontalScrollBarRectangle.Width = (int)Math.Round(frameWidth * frameWidth / totalWidth);
            }
            else
            {
                m_horizontalScrollRegionRectangle = Rectangle.Empty;
                m_horizontalScrollBarRectangle = Rectangle.Empty;
            }
        }

        void CalculateVerticalScrollBar()
        {
            if (m_scrollableSize.Height > 0)
            {
                // The vertical track starts below the fixed rows and sits right of the table.
                m_verticalScrollRegionRectangle = new Rectangle(m_innerTableRectangle.Right + GridWidth, m_fixedPixelsSize.Height, m_scrollBarWidth - GridWidth, m_innerTableRectangle.Height - m_fixedPixelsSize.Height);

                // Same pull-back as the horizontal bar, but on the row axis, so the last page
                // stays filled after a resize.
                while ((m_startCellPoint.Y - m_fixedCellsSize.Height) * (m_sizeCell.Height + GridWidth) + m_visibleSize.Height > m_scrollableSize.Height && m_startCellPoint.Y > m_fixedCellsSize.Height)
                {
                    --m_startCellPoint.Y;
                }

                if (m_startCellPoint.Y < m_fixedCellsSize.Height)
                    m_startCellPoint.Y = m_fixedCellsSize.Height;

                float position = m_startCellPoint.Y - m_fixedCellsSize.Height;
                float itemHeight = m_sizeCell.Height + GridWidth;
                float frameHeight = m_visibleSize.Height;
                float totalHeight = m_scrollableSize.Height;
                    
                m_verticalScrollBarRectangle = m_verticalScrollRegionRectangle;
                m_verticalScrollBarRectangle.Offset(0, (int)Math.Round(position * itemHeight * frameHeight / totalHeight));
                m_verticalScrollBarRectangle.Height = (int)Math.Round(frameHeight * frameHeight / totalHeight);
            }
            else
            {
                m_verticalScrollRegionRectangle = Rectangle.Empty;
                m_verticalScrollBarRectangle = Rectangle.Empty;
            }
        }

        void OnMeasureSubCell(int cell, int row, int subRow, out Size size, Graphics graphics, Font font)
        {
            string text;
            StringAlignment align;
            Color back;

            OnCellText(cell, row, subRow, false, out text, out align, out back);
            SizeF size2 = graphics.MeasureString(text, font);
            // Height is fixed at 1.2 times the font line height, whatever the text, so every
            // sub-row has the same height. Only the width comes from measuring.
            size2.Height = font.GetHeight(graphics) * 1.2f; // 1.2 times the font height instead of the measured one.
            // Padding is added on both sides of the text. Ceiling keeps fractional widths from
            // clipping the last glyph.
            size = new Size((int)Math.Ceiling(size2.Width) + 2 * m_cellPadding, (int)Math.Ceiling(size2.Height));
        }

        void OnMeasureCell(int cell, int row, out Size size, Graphics graphics, Font font)
        {
            size = new Size(0, 0);

            int subTotal = OnCellSubRows(cell, row);

            for(int subRow = 0; subRow < subTotal; ++subRow)
            {
                Size subSize;
                OnMeasureSubCell(cell, row, subRow, out subSize, graphics, font);

                if (subSize.Width > size.Width)
                    size.Width = subSize.Width;

                if (subSize.Height > size.Height)
                    size.Height = subSize.Height;
            }

            int iconSize = OnCellIconSize(cell, row);

            if (iconSize > 0)
            {
                // The icon sits left of the text with one padding gap, and a tall icon can set the
                // cell height.
                size.Width += iconSize + m_cellPadding;
                if (iconSize > size.Height)
                    size.Height = iconSize;
            }

            if (m_layout == LayoutMode.Horizontal)
            {
                // Sub-rows are stacked along the row axis with one grid pixel between them. For
                // example, a 20 px tallest sub-row with 3 sub-rows gives 20 * 3 + 2 = 62 px.
                size.Height = size.Height * subTotal + (subTotal - 1);
            }
            else
            {
                // In vertical layout sub-rows sit side by side, so width grows instead, with one
                // pixel between neighbours.
                size.Width = size.Width * subTotal + (subTotal - 1);
            }
        }

        void DrawTable(Graphics graphics, Rectangle boundsRect, Font font)
        {
            int rowCount = OnRowCount();

            Rectangle rowRect = m_innerTableRectangle;

            for (int row = 0; row < rowCount; ++row)
            {
                // Rows drawn are the fixed rows and the rows from the scroll start onward. Rows
                // scrolled off are skipped without moving rowRect, so the first drawn scrollable
                // row lands right after the fixed ones.
                bool partOfNotVisibleRegion = row < m_fixedRows;
                if (m_layout == LayoutMode.Horizontal)
                    partOfNotVisibleRegion = partOfNotVisibleRegion || row >= m_startCellPoint.Y;
                else
                    partOfNotVisibleRegion = partOfNotVisibleRegion || row >= m_startCellPoint.X;

                if (partOfNotVisibleRegion)
                {
                    if (m_layout == LayoutMode.Horizontal)
                        rowRect.Height = row < m_fixedRows ? m_fixedCellHeights[row] + GridWidth : m_sizeCell.Height + GridWidth;
                    else
                        rowRect.Width = row < m_fixedRows ? m_fixedCellWidths[row] + GridWidth : m_sizeCell.Width + GridWidth;

                    Rectangle realRowRect = rowRect;
                    // The clip is one pixel larger than the row, so the grid line on the far edge
                    // is not clipped away.
                    realRowRect.Height += GridWidth;
                    realRowRect.Width += GridWidth;

                    if (m_layout == LayoutMode.Horizontal)
                    {
                        if (realRowRect.Bottom > m_innerTableRectangle.Bottom)
                        {
                            // A row cut by the table edge is clipped to the inner table plus the
                            // grid pixel, so it cannot paint into the scroll bar strip.
                            realRowRect.Height -= realRowRect.Bottom - m_innerTableRectangle.Bottom - GridWidth;
                        }
                    }
                    else if (realRowRect.Right > m_innerTableRectangle.Right)
                    {
                        realRowRect.Width -= realRowRect.Right - m_innerTableRectangle.Right - GridWidth;
                    }

                    // Rows outside the area being painted are skipped, which is what keeps partial
                    // repaints cheap.
                    if (graphics.ClipBounds.IntersectsWith(realRowRect))
                    {
                        // The caller's clip is saved and put back so later rows and the scroll
                        // bars see the original clip.
                        Region clipRegion = graphics.Clip;
                        graphics.Clip = new Region(realRowRect);
                        DrawRow(row, graphics, rowRect, font);
                        graphics.Clip = clipRegion;
                    }

                    if (m_layout == LayoutMode.Horizontal)
                    {
                        rowRect.Offset(0, rowRect.Height);
                        // Once a row starts past the table edge, the remaining rows cannot be
                        // visible.
                        if (rowRect.Top > m_innerTableRectangle.Bottom)
                            break;
                    }
                    else
                    {
                        rowRect.Offset(rowRect.Width, 0);
                        if (rowRect.Left > m_innerTableRectangle.Right)
                            break;
                    }
                }
            }
        }

        void DrawRow(int row, Graphics graphics, Rectangle bounds, Font font)
        {
            int cellCount = OnCellCount(row);

            int cell = 0;

            int cellIndex = 0;

            Rectangle cellRect = bounds;

            // Fixed cells are drawn first at their own widths. cellIndex counts spanned columns,
            // not cells, so a spanning header advances it by its span.
            while (cell < cellCount && cellIndex < m_fixedColumns)
            {
                int rowSpan = OnCellSpan(cell, row);
                if (m_layout == LayoutMode.Horizontal)
                {
                    cellRect.Width = 0;
                    for (int span = 0; span < rowSpan; ++span)
                        cellRect.Width += m_fixedCellWidths[cellIndex + span] + GridWidth;
                }
                else
                {
                    cellRect.Height = 0;
                    for (int span = 0; span < rowSpan; ++span)
                        cellRect.Height += m_fixedCellHeights[cellIndex + span] + GridWidth;
                }

                DrawCell(graphics, cellRect, cell, row, font);

                if (m_layout == LayoutMode.Horizontal)
                    cellRect.Offset(cellRect.Width, 0);
                else
                    cellRect.Offset(0, cellRect.Height);

                ++cell;
                cellIndex += rowSpan;
            }

            Region previousClip = graphics.Clip;

            RectangleF clipRectangle = graphics.ClipBounds;

            if (m_layout == LayoutMode.Horizontal)
            {
                // The clip now starts where the fixed cells end. Scrolled cells are shifted back
                // under the fixed area, and this keeps them from painting over it.
                float move = cellRect.Left - clipRectangle.Left;
                clipRectangle.Offset(move, 0);
                clipRectangle.Width -= move;

                graphics.Clip = new Region(clipRectangle);
            }
            else
            {
                float move = cellRect.Top - clipRectangle.Top;
                clipRectangle.Offset(0, move);
                clipRectangle.Height -= move;

                graphics.Clip = new Region(clipRectangle);
            }

            if (m_layout == LayoutMode.Horizontal)
            {
                // Scrolled cells are moved back by the pitch of every cell before the start index.
                // For example, start 5 with 2 fixed columns and a 31 px pitch shifts them back 93
                // px, so cell 5 lands right after the fixed columns.
                int scroll = (m_startCellPoint.X - cellIndex) * (m_sizeCell.Width + GridWidth);
                cellRect.Offset(scroll * -1, 0);
            }
            else
            {
                int scroll = (m_startCellPoint.Y - cellIndex) * (m_sizeCell.Height + GridWidth);
                cellRect.Offset(0, scroll * -1);
            }

            for (; cell < cellCount; ++cell)
            {
                int rowSpan = OnCellSpan(cell, row);

                if (m_layout == LayoutMode.Horizontal)
                    cellRect.Width = rowSpan * (m_sizeCell.Width + GridWidth);
                else
                    cellRect.Height = rowSpan * (m_sizeCell.Height + GridWidth);

                DrawCell(graphics, cellRect, cell, row, font);

                if (m_layout == LayoutMode.Horizontal)
                    cellRect.Offset(cellRect.Width, 0);
                else
                    cellRect.Offset(0, cellRect.Height);

                cellIndex += rowSpan;
            }

            // The clip narrowed above is restored for the caller.
            graphics.Clip = previousClip;
        }

        void DrawCell(Graphics graphics, Rectangle cellRect, int cell, int row, Font font)
        {
            if (ShowGrid)
                graphics.DrawRectangle(GridPen, cellRect);

            // Cell content is inset by the grid pixel so fills do not cover the grid lines drawn
            // at the cell edge.
            Rectangle realCellRect = cellRect;
            realCellRect.Width -= GridWidth;
            realCellRect.Height -= GridWidth;
            realCellRect.Offset(GridWidth, GridWidth);

            int iconSize = OnCellIconSize(cell, row);

            string text;
            StringAlignment align;

            int subRows = OnCellSubRows(cell, row);

            Rectangle subRect = realCellRect;

            if (m_layout == LayoutMode.Horizontal)
                subRect.Height = subRows != 0 ? (realCellRect.Height - (subRows - 1)) / subRows : 0;
            else
                subRect.Width = subRows != 0 ? (realCellRect.Width - (subRows - 1)) / subRows : 0;

            // One sixth of the sub-row height is kept free above and below the text. For example,
            // 20 px gives 3 px.
            int rowGap = subRect.Height / 6;

            for (int subRow = 0; subRow < subRows; ++subRow)
            {
                Color backColour;
                OnCellText(cell, row, subRow, false, out text, out align, out backColour);

                // Transparent means the derived class wants no fill, so the background painted by
                // Draw shows through.
                if (backColour != Color.Transparent)
                {
                    graphics.FillRectangle(new SolidBrush(backColour), subRect);
                }

                Rectangle textRect = subRect;
                // The text starts after the icon and one grid pixel of inset.
                textRect.Offset(iconSize + GridWidth * 2, rowGap);
                textRect.Width -= GridWidth * 4 + iconSize;
                textRect.Height -= rowGap * 2;
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = align;
                stringFormat.LineAlignment = StringAlignment.Center;

                graphics.DrawString(text, font, ForegroundBrush, textRect, stringFormat);

                // A filled sub-row would paint over the separator, so the grid line between
                // sub-rows is drawn again after the fill.
                if (ShowGrid && backColour != Color.Transparent)
                {
                    if (m_layout == LayoutMode.Horizontal)
                        graphics.DrawLine(GridPen, subRect.Left, subRect.Bottom, subRect.Right, subRect.Bottom);
                    else
                        graphics.DrawLine(GridPen, subRect.Right, subRect.Top, subRect.Right, subRect.Bottom);
                }

                if (m_layout == LayoutMode.Horizontal)
                    subRect.Offset(0, subRect.Height + GridWidth);
                else
                    subRect.Offset(subRect.Width + GridWidth, 0);
            }
            // The icon is drawn after the sub-rows so background fills do not cover it.
            if (iconSize > 0)
            {
                Rectangle iconRect = realCellRect;
                iconRect.Offset(m_cellPadding, 0);
                iconRect.Width = iconSize;
                // instead of using an icon, we use this function to call on the derived class to draw the icon
                OnDrawCellIcon(graphics, iconRect, cell, row);
            }
        }

        void GetDisplayMetrics(Rectangle bounds, Graphics graphics, Font font)
        {
            // A resize or a different target rectangle, such as a capture, forces a full
            // re-measure.
            if (bounds != m_bounds)
            {
                m_bounds = bounds;
                m_displayMetricsInvalid = true;
            }

            if (m_displayMetricsInvalid)
                CalculateDisplayMetrics(graphics, font);
            // The flag is cleared even when it was already clear, so one recompute serves until
            // the next invalidation.
            m_displayMetricsInvalid = false;
        }

        void CalculateDisplayMetrics(Graphics graphics, Font font)
        {
            // Scroll bar width and padding follow the device DPI, rounded up. For example, at 144
            // dpi that gives 11 px and 3 px.
            m_scrollBarWidth = (int)Math.Ceiling(m_scrollBarWidthInches * graphics.DpiX);
            m_cellPadding = (int)Math.Ceiling(m_cellPaddingInches * graphics.DpiX);

            if (m_layout == LayoutMode.Horizontal)
            {
                m_fixedCellsSize = new Size(FixedColumns, FixedRows);
                m_sizeCell = new Size();
                // The fixed size arrays are rebuilt on every recompute, so changing FixedRows or
                // FixedColumns takes effect at the next paint.
                m_fixedCellHeights = new int[m_fixedCellsSize.Height];
                m_fixedCellWidths = new int[m_fixedCellsSize.Width];

                int maxColumns = 0;
                int rowCount = OnRowCount();
                for (int row = 0; row < rowCount; ++row)
                {
                    int cellCount = OnCellCount(row);

                    if (cellCount > maxColumns)
                        maxColumns = cellCount;

                    int maxHeight = 0;

                    int widthIndex = 0;

                    for (int cell = 0; cell < cellCount; ++cell)
                    {
                        Size size;
                        int span = OnCellSpan(cell, row);
                        OnMeasureCell(cell, row, out size, graphics, font);
                        int width = size.Width;
                        // A spanning cell's width is shared across the columns it covers, rounded
                        // up by one grid pixel when it does not divide evenly. For example, 61 px
                        // over span 2 gives 31 each, while 60 px gives 30.
                        if ((width % span) == 0)
                            width /= span;
                        else
                            width = width / span + GridWidth;

                        if (widthIndex < m_fixedCellsSize.Width)
                        {
                            if (width > m_fixedCellWidths[cell])
                                m_fixedCellWidths[cell] = width;
                        }
                        else if (width > m_sizeCell.Width)
                            m_sizeCell.Width = width;

                        int height = size.Height;
                        if (height > maxHeight)
                            maxHeight = height;

                        widthIndex += span;
                    }

                    if (row < m_fixedCellsSize.Height)
                        m_fixedCellHeights[row] = maxHeight;
                    else if (maxHeight > m_sizeCell.Height)
                        m_sizeCell.Height = maxHeight;
                }

                // Table width is the widest row's cell count, not its spanned width.
                m_tableCellsSize = new Size(maxColumns, rowCount);
            }
            else
            {
                // Fixed rows become screen columns and fixed columns become screen rows when the
                // layout is vertical.
                m_fixedCellsSize = new Size(FixedRows, FixedColumns);
                m_sizeCell = new Size();
                m_fixedCellHeights = new int[m_fixedCellsSize.Height];
                m_fixedCellWidths = new int[m_fixedCellsSize.Width];

                int maxRows = 0;
                int cellCount = OnRowCount();
                for (int cell = 0; cell < cellCount; ++cell)
                {
                    int rowCount = OnCellCount(cell);

                    if (rowCount > maxRows)
                        maxRows = rowCount;

                    int maxWidth = 0;

                    for (int row = 0; row < rowCount; ++row)
                    {
                        Size size;
                        // In vertical layout the outer loop walks table rows, which are drawn as
                        // screen columns. The arguments are therefore passed as (row, cell) to
                        // reach the same table cell the horizontal branch measures as (cell, row).
                        int span = OnCellSpan(row, cell);
                        OnMeasureCell(row, cell, out size, graphics, font);
                        int height = size.Height;
                        // Same sharing as the horizontal case, but applied to height, because in
                        // vertical layout spans run down the screen.
                        if ((height % span) == 0)
                            height /= span;
                        else
                            height = height / span + GridWidth;

                        if (row < m_fixedCellsSize.Height)
                        {
                            if (height > m_fixedCellHeights[row])
                                m_fixedCellHeights[row] = height;
                        }
                        else if (height > m_sizeCell.Height)
                            m_sizeCell.Height = height;

                        int width = size.Width;
                        if (width > maxWidth)
                            maxWidth = width;
                    }

                    if (cell < m_fixedCellsSize.Width)
                        m_fixedCellWidths[cell] = maxWidth;
                    else if (maxWidth > m_sizeCell.Width)
                        m_sizeCell.Width = maxWidth;
                }

                m_tableCellsSize = new Size(cellCount, maxRows);
            }

            CalculateTableMetrics();
        }

        void CalculateTableMetrics()
        {
            int fixedWidth = 0;
            for (int column = 0; column < m_fixedCellsSize.Width; ++column)
                fixedWidth += m_fixedCellWidths[column] + GridWidth;
            int fixedHeight = 0;
            for (int row = 0; row < m_fixedCellsSize.Height; ++row)
                fixedHeight += m_fixedCellHeights[row] + GridWidth;
            m_fixedPixelsSize = new Size(fixedWidth, fixedHeight);
            int widthPixels = (m_tableCellsSize.Width - m_fixedCellsSize.Width) * (m_sizeCell.Width + GridWidth) + fixedWidth;
            int heightPixels = (m_tableCellsSize.Height - m_fixedCellsSize.Height) * (m_sizeCell.Height + GridWidth) + fixedHeight;

            // The table takes only the space it needs, plus the scroll bar strip and a grid pixel,
            // up to the control bounds.
            Rectangle objectRect = new Rectangle(m_bounds.Location, new Size(Math.Min(widthPixels + m_scrollBarWidth + GridWidth, m_bounds.Width), Math.Min(heightPixels + m_scrollBarWidth + GridWidth, m_bounds.Height)));

            m_innerTableRectangle = objectRect;

            // The scroll bar strip is taken off the right and bottom, whether or not that bar is
            // used.
            m_innerTableRectangle.Width -= (m_scrollBarWidth + GridWidth);
            m_innerTableRectangle.Height -= (m_scrollBarWidth + GridWidth);

            // The visible size is the scrollable window, excluding fixed headers.
            m_visibleSize = new Size(m_innerTableRectangle.Width - m_fixedPixelsSize.Width, m_innerTableRectangle.Height - m_fixedPixelsSize.Height);
            // Scrollable extent in pixels is the pitch of every scrollable cell that does not fit
            // on the first page, plus the visible width itself. For example, with 20 cells, 2
            // fixed, a 30 px cell plus 1 px grid (31 px pitch) and 200 px visible: 200 / 31 = 6
            // whole cells fit, so (20 - 2 - 6) * 31 + 200 = 572 px. The integer division means a
            // partly visible cell still counts as off the page.
            m_scrollableSize = new Size((m_tableCellsSize.Width - m_fixedCellsSize.Width - m_visibleSize.Width / (m_sizeCell.Width + GridWidth)) * (m_sizeCell.Width + GridWidth) + m_visibleSize.Width,
                                        (m_tableCellsSize.Height - m_fixedCellsSize.Height - m_visibleSize.Height / (m_sizeCell.Height + GridWidth)) * (m_sizeCell.Height + GridWidth) + m_visibleSize.Height);

            // The scroll bars are worked out last because they depend on every size above.
            CalculateHorizontalScrollBar();
            CalculateVerticalScrollBar();
        }

        /// <summary>
        /// Draw the control onto the passed in Graphics object
        /// </summary>
        /// <param name="args"></param>
        protected override void OnPaint(PaintEventArgs args)
        {
            // If this is being drawn by Windows to a normal Graphics object, ClipRectangle will
            // be the entire display.  The use of Clip below decreases time to paint by a lot,
            // but has the side effect that when we draw the grid lines, they are offscreen.
            // To fix this, we expand the Clip rectangle as required.  If this is being drawn
            // to a Metafile, we do not want to draw all of the lists..

            // First, check for a Metafile.  We can still use ScrollState == None with CaptureControl,
            // as it is still possible for a scroll started by clicking on the scroll bar to finish
            // after CaptureControl is pressed.  ScrollState == None just means that we are
            // not currently sampling and we can take the regular path.
            // Calling the next function has a side effect.  If a windows form is being
            // rendered remotely using Remote Desktop, and this function is called to capture
            // the windows form, then it will fail to draw the form onto the remote desktop. I tried
            // using IsRemotelyDrawn flag to make sure I didnt call GetClipBox if I really didnt need
            // to, but it didnt help
            IntPtr graphicsHandle = args.Graphics.GetHdc();
            // The device context mode decides whether this is a normal screen paint or a capture
            // into a metafile or printer.
            var drawMode = APIHelper.GetGraphicsDrawMode(graphicsHandle);

            RectangleF drawnRectangle = args.ClipRectangle;

            if (drawMode != APIHelper.GraphicsDrawMode.DrawModeNormal)
            {
                Rectangle clipBox = APIHelper.GetClipBox(graphicsHandle);
                drawnRectangle = new RectangleF(clipBox.X, clipBox.Y, clipBox.Width, clipBox.Height);
            }

            // The HDC has to be released before any GDI+ drawing on this Graphics, because GDI+
            // cannot draw while the handle is held.
            args.Graphics.ReleaseHdc(graphicsHandle);

            // An empty paint area gives a zero-sized bitmap, which Bitmap refuses, so nothing is
            // drawn.
            if (drawnRectangle.Width > 0 && drawnRectangle.Height > 0)
            {
                if (drawMode == APIHelper.GraphicsDrawMode.DrawModeNormal)
                {
                    // Draw the table into a temporary Bitmap object, and then draw the resulting Bitmap
                    // onto the original Graphics object.  This is essential to prevent the use
                    // of Shadow Double Buffering, which can lead to problems on some cards.
                    Bitmap tempBitmap = new Bitmap((int)drawnRectangle.Width, (int)drawnRectangle.Height);
                    Graphics tempGraphics = Graphics.FromImage(tempBitmap);
                    // The translate lets Draw work in control coordinates while writing only the
                    // invalidated part into the small bitmap.
                    tempGraphics.TranslateTransform(drawnRectangle.Left * -1, drawnRectangle.Top * -1);
                    Draw(tempGraphics, ClientRectangle, Font, BackColor);

                    args.Graphics.DrawImage(tempBitmap, drawnRectangle.Left, drawnRectangle.Top);
                    // The temporary Graphics and Bitmap are per paint and are released here.
                    tempGraphics.Dispose();
                    tempBitmap.Dispose();
                }
                else
                {
                    Rectangle tempClipRect = new Rectangle((int)drawnRectangle.X, (int)drawnRectangle.Y, (int)drawnRectangle.Width, (int)drawnRectangle.Height);
                    // Need to shrink the clip rect slightly to draw the grid lines
                    tempClipRect.Inflate(-GridWidth, -GridWidth);

                    // When drawing in a metafile, a copy of the font is created in points.
                    Font oldFont = Font;
                    // The copy is built in points so text keeps its size whatever units the
                    // capture device uses.
                    Font newFont = new Font(oldFont.FontFamily, oldFont.SizeInPoints, oldFont.Style, GraphicsUnit.Point, oldFont.GdiCharSet, oldFont.GdiVerticalFont);

                    Brush oldForeBrush = m_foregroundBrush;
                    // The fields are swapped directly, not through the property setters, because
                    // the setters would dispose the on-screen brushes and pens. The originals are
                    // put back below.
                    m_foregroundBrush = new SolidBrush(Color.Black);

                    Pen oldForePen = m_foregroundPen;
                    m_foregroundPen = new Pen(Color.Black, 1);

                    Brush oldGridBrush = m_gridBrush;
                    m_gridBrush = new SolidBrush(Color.LightGray);

                    Pen oldGridPen = m_gridPen;
                    m_gridPen = new Pen(Color.LightGray, 1);

                    // Captures always render black on white with light grey grid lines, not the
                    // host colours.
                    Draw(args.Graphics, tempClipRect, newFont, Color.White);

                    // Only the temporary capture brushes and pens are disposed. The swapped-out
                    // originals are restored unchanged.
                    m_foregroundBrush.Dispose();
                    m_foregroundBrush = oldForeBrush;
                    m_foregroundPen.Dispose();
                    m_foregroundPen = oldForePen;

                    m_gridBrush.Dispose();
                    m_gridBrush = oldGridBrush;
                    m_gridPen.Dispose();
                    m_gridPen = oldGridPen;
                }
            }

            // The base handler runs after the table is drawn, so Paint subscribers draw on top.
            base.OnPaint(args);
        }

        /// <summary>
        /// Called when the control background is being drawn
        /// </summary>
        /// <param name="args">The paint event args</param>
        protected override void OnPaintBackground(PaintEventArgs args)
        {
            // Do not allow the background to be cleared
        }

        void Draw(Graphics graphics, Rectangle bounds, Font font, Color backColor)
        {
            // Metrics are recomputed only when bounds change or something invalidated them, so
            // ordinary repaints skip measuring every cell.
            GetDisplayMetrics(bounds, graphics, font);

            RectangleF clipRectangle = graphics.ClipBounds;

            // The background fill is limited to both the clip and the bounds. OnPaintBackground
            // does nothing, so this fill is the only clearing.
            clipRectangle.Intersect(bounds);
            using (SolidBrush background = new SolidBrush(backColor))
            {
                graphics.FillRectangle(background, clipRectangle);
            }
            DrawTable(graphics, bounds, font);
            // The scroll bars are drawn last so no cell spills over them.
            DrawHScroll(graphics, bounds);
            DrawVScroll(graphics, bounds);
        }

        /// <summary>
        /// Called when the control size changes
        /// </summary>
        /// <param name="e">The event args</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // A size change invalidates the cached layout, because the visible size and scroll
            // bars depend on the bounds.
            InvalidateTable(false);
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Called when the font changes
        /// </summary>
        /// <param name="e">The event args</param>
        protected override void OnFontChanged(EventArgs e)
        {
            // A font change alters every measured cell size.
            InvalidateTable(false);
            base.OnFontChanged(e);
        }

        /// <summary>
        /// Called when the user clicks the mouse
        /// </summary>
        /// <param name="e">The mouse event args</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A Graphics is needed to measure cells, so up-to-date metrics can exist before a
            // click is tested against the scroll bars.
            GetDisplayMetrics(ClientRectangle, CreateGraphics(), Font);
            if (e.Button == MouseButtons.Left)
            {
                if (m_horizontalScrollRegionRectangle.Contains(e.X, e.Y))
                {
                    // Only a press on the thumb starts a drag. Presses elsewhere on the track are
                    // handled as page steps in OnMouseUp.
                    if (m_horizontalScrollBarRectangle.Contains(e.X, e.Y))
                    {
                        m_scrollState = ScrollState.Horizontal;
                        m_scrollStartPoint = m_scrollPoint = new Point(e.X, e.Y);
                    }
                }
                else if (m_verticalScrollRegionRectangle.Contains(e.X, e.Y))
                {
                    if (m_verticalScrollBarRectangle.Contains(e.X, e.Y))
                    {
                        m_scrollState = ScrollState.Vertical;
                        m_scrollStartPoint = m_scrollPoint = new Point(e.X, e.Y);
                    }
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Called when the user releases the mouse
        /// </summary>
        /// <param name="e">The mouse event args</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A release that ends a drag does not also page-step.
            if (m_scrollState == ScrollState.None)
            {
                GetDisplayMetrics(ClientRectangle,CreateGraphics(), Font);
                if (e.Button == MouseButtons.Left)
                {
                    if (m_horizontalScrollRegionRectangle.Contains(e.X, e.Y))
                    {
                        // Clicking beyond the thumb pages by one thumb length, clamped to the
                        // track.
                        if (e.X > m_horizontalScrollBarRectangle.Right)
                        {
                            ScrollHorizontally(m_horizontalScrollBarRectangle.Width);
                        }
                        else if (e.X < m_horizontalScrollBarRectangle.Left)
                        {
                            ScrollHorizontally(m_horizontalScrollBarRectangle.Width* -1);
                        }
                    }
                    else if (m_verticalScrollRegionRectangle.Contains(e.X, e.Y))
                    {
                        if (e.Y > m_verticalScrollBarRectangle.Bottom)
                        {
                            ScrollVertically(m_verticalScrollBarRectangle.Height);
                        }
                        else if (e.Y < m_verticalScrollBarRectangle.Top)
                        {
                            ScrollVertically(m_verticalScrollBarRectangle.Height* -1);
                        }
                    }
                }
            }
            else
            {
                CancelScrolling();
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Called when the user presses a key
        /// </summary>
        /// <param name="e">The key event args</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only plain keys are handled. Keys with modifiers pass on unhandled.
            if (e.Modifiers == 0)
            {
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Next:
                        ScrollVertically(m_verticalScrollBarRectangle.Height);
                        break;
                    case Keys.Prior:
                        ScrollVertically(m_verticalScrollBarRectangle.Height * -1);
                        break;
                    case Keys.Home:
                        // Home moves the thumb by its distance to the track top, which is the same
                        // as scrolling to the first row.
                        ScrollVertically(m_verticalScrollRegionRectangle.Top - m_verticalScrollBarRectangle.Top);
                        break;
                    case Keys.End:
                        // End moves the thumb to the track end, which is the last page.
                        ScrollVertically(m_verticalScrollRegionRectangle.Bottom - m_verticalScrollBarRectangle.Bottom);
                        break;
                    case Keys.Left:
                        MoveLeft();
                        break;
                    case Keys.Right:
                        MoveRight();
                        break;
                    case Keys.Up:
                        MoveUp();
                        break;
                    case Keys.Down:
                        MoveDown();
                        break;
                    default:
                        // Unknown keys stay unhandled so the base class and the form still see
                        // them.
                        e.Handled = false;
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Called when the control looses focus
        /// </summary>
        /// <param name="e">The event</param>
        protected override void OnLostFocus(EventArgs e)
        {
            // Losing focus mid-drag ends the drag, so a later move does not keep scrolling.
            CancelScrolling();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Called when there is mouse wheel movement
        /// </summary>
        /// <param name="e">The event</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // One wheel notch is 120. Turning the wheel toward the user gives a positive value,
            // which pages down.
            int move = -e.Delta;
            if (move > 0)
                MoveDown();
            else
                MoveUp();
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Called when the mouse is moved
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            switch (m_scrollState)
            {
                case ScrollState.Horizontal:
                    // If the pointer goes more than 50 px off the bar, or 25 px past either end of
                    // the track, the thumb jumps back to where the drag began, the way system
                    // scroll bars do.
                    if (Math.Abs(e.Y - m_scrollStartPoint.Y) > m_perpendicularScrollRange
                        || e.X - m_horizontalScrollRegionRectangle.Right > m_parallelScrollRange
                        || m_horizontalScrollRegionRectangle.Left - e.X > m_parallelScrollRange)
                    {
                        if (!m_outOfScrollRange)
                        {
                            int move = m_scrollStartPoint.X - m_scrollPoint.X;
                            // m_scrollPoint is reset only if the thumb moved back, so a clamped
                            // return does not lose the pointer position.
                            if (ScrollHorizontally(move) != 0)
                                m_scrollPoint = m_scrollStartPoint;
                        }
                        m_outOfScrollRange = true;
                    }
                    else
                    {
                        int move;
                        if (!m_outOfScrollRange)
                            move = e.X - m_scrollPoint.X;
                        else
                        {
                            // On re-entering the band, the move is measured from the drag start,
                            // because the thumb was sent back there.
                            move = e.X - m_scrollStartPoint.X;
                            m_outOfScrollRange = false;
                        }
                        // The clamped move is added, not the pointer move, so the thumb does not
                        // drift from the pointer at the track ends.
                        m_scrollPoint.X += ScrollHorizontally(move);

                    }

                    Invalidate(true);
                    break;
                case ScrollState.Vertical:
                    if (Math.Abs(e.X - m_scrollStartPoint.X) > m_perpendicularScrollRange
                        || e.Y - m_verticalScrollRegionRectangle.Bottom > m_parallelScrollRange
                        || m_verticalScrollRegionRectangle.Top - e.Y > m_parallelScrollRange)
                    {
                        if (!m_outOfScrollRange)
                        {
                            int move = m_scrollStartPoint.Y - m_scrollPoint.Y;
                            // Same snap back as the horizontal drag, on the vertical thumb.
                            if (ScrollVertically(move) != 0)
                                m_scrollPoint = m_scrollStartPoint;
                        }
                        m_outOfScrollRange = true;
                    }
                    else
                    {
                        int move;

                        if (!m_outOfScrollRange)
                        {
                            move = e.Y - m_scrollPoint.Y;
                        }
                        else
                        {
                            // The vertical drag also resumes from its start point after leaving
                            // the band.
                            move = e.Y - m_scrollStartPoint.Y;
                            m_outOfScrollRange = false;
                        }
                        m_scrollPoint.Y += ScrollVertically(move);
                    }

                    Invalidate(true);
                    break;
            }
            base.OnMouseMove(e);
        }
    }
}
