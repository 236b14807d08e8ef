/*
 * Draws a list of rows as a grid of resizable columns and keeps it in step with a task source.
 * Setting TaskSource subscribes to the source, and OnTaskChanged then takes its current task and
 * that task's ADM and rebuilds the data selection wrappers, calling the virtual and abstract hooks
 * in a fixed order around each connect and disconnect. Almost every state change ends in SetDirty,
 * which invalidates once until the next screen paint clears the flag. Mouse handlers find the
 * column boundary under the cursor, drag it and on release rewrite the fractional column widths.
 * Clicks and arrow keys change the selected row through OnSelectRow, and grid, header, font and
 * widths round-trip through ISerializable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.GridDisplay
{
    public abstract class BaseGridDisplay : Control, ISerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// On screen a row is the font height times 1.3 plus the grid line width, so a 13 px font
        /// gives (int)(16.9 + 1) = 17 px; non-screen drawing uses the 1.2 factor.
        /// </summary>
        private const double RowHeightScale = 1.3;
        private const double PrintingRowHeightScale = 1.2;
        /// <summary>
        /// WndProc reacts only when this message carries an LParam of -1, which Windows sends when
        /// the menu is opened from the keyboard rather than by a mouse click.
        /// </summary>
        private const int WM_CONTEXTMENU = 0x007b;

        /// <summary>
        /// One pixel at 96 DPI; Draw scales it to the device resolution, and the non-screen path
        /// also insets its bounds by it.
        /// </summary>
        public const int GridWidth = 1;
        /// <summary>
        /// Fraction of the control width; with Width 400, no dragged column or its right neighbour
        /// may become narrower than 20 px.
        /// </summary>
        public const double MinimumColumnWidth = 0.05;
        /// <summary>
        /// A boundary at x = 100 counts as hovered for any x from 98 to 102.
        /// </summary>
        private const int MouseOverSensitivityPixels = 2;
        /// <summary>
        /// Reference resolution for scaling GridWidth: at 600 DPI the grid line becomes Ceiling(600
        /// / 96) = 7 px.
        /// </summary>
        private const double ScreenDPI = 96.0;

        /// <summary>
        /// Taken from the first task connected after a disconnect and kept across later task
        /// changes until the source changes or the ADM reports Terminating.
        /// </summary>
        private ADM m_adm;
        private ITaskSource m_taskSource;
        /// <summary>
        /// The same object as m_taskSource when it implements ISingleDataSelectionSource; in that
        /// case data selections come from it, and the task's DataSelectionsChanged and
        /// SortOrderChanged events are not subscribed.
        /// </summary>
        private ISingleDataSelectionSource m_singleDataselectionSource;
        private Task m_task;
        /// <summary>
        /// Mirrors !m_task.AutoMove; set on connect and toggled in m_task_AutoMoveChanged.
        /// </summary>
        private bool m_paused;
        /// <summary>
        /// Wrappers owned by this control; DisconnectFromDataSelections unhooks and disposes each
        /// one before clearing the list.
        /// </summary>
        private List<DataSelectionDataItem> m_dataSelections = new List<DataSelectionDataItem>();
        /// <summary>
        /// Replaced by a fresh copy on each change, so a list taken earlier through SortOrder keeps
        /// the old order.
        /// </summary>
        private List<int> m_sortOrder = new List<int>();
        private ToolStripMenuItem m_layoutSubMenu;
        private ToolStripMenuItem m_showGridToolStripMenuItem;
        private ToolStripMenuItem m_showHeaderToolStripMenuItem;
        private bool m_showGrid = true;
        private Color m_gridColor = Color.FromArgb(0xd0, 0xd0, 0xd0);
        private bool m_showHeader = true;

        /// <summary>
        /// Non-null only while the parent is a ControlHost; its back, fore and grid colours are
        /// copied onto this control.
        /// </summary>
        private ControlHost m_controlHost;
        private bool m_mouseDrag;
        /// <summary>
        /// Index of the column whose right edge is under the cursor, or -1 when no boundary is
        /// hovered.
        /// </summary>
        private int m_mouseColumn = -1;
        /// <summary>
        /// Cursor x while hovering; during a drag, the clamped x where the boundary will be
        /// dropped.
        /// </summary>
        private int m_mouseX;
        private int m_columnCount = 3;
        /// <summary>
        /// Fractions of the control width. Only the first m_columnCount - 1 entries set pixel
        /// widths; the last column fills the remaining space unless its fraction is exactly 0.
        /// </summary>
        private double[] m_columnWidths;
        /// <summary>
        /// True while an Invalidate is pending; cleared by a screen paint so repeated SetDirty
        /// calls between paints invalidate only once.
        /// </summary>
        private bool m_dirty;

        private IContainer components;

        /// <summary>
        /// Starts with equal widths, e.g. 4 columns gives 0.25 each. Draw and CalcColumnPositions
        /// index the last column, so at least one column is needed.
        /// </summary>
        public BaseGridDisplay( int numColumns )
        {
            InitializeComponent();

            // Double buffering with all painting done in OnPaint; OnPaintBackground is left empty
            // because Draw fills the background itself.
            SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true );
            UpdateStyles();

            m_columnCount = numColumns;
            m_columnWidths = new double[m_columnCount];
            for( int c = 0; c < m_columnCount; c++ )
                m_columnWidths[c] = 1.0 / m_columnCount;

            // These virtual calls run overrides before a derived constructor body has run. The
            // menu must exist before OnInit, which sets the items' check marks.
            OnCreateContextMenu();
            OnInit();
        }

        /// <summary>
        /// Runs the normal constructor first so the menu items exist, then lets OnLoadObjectData
        /// overwrite the defaults.
        /// </summary>
        public BaseGridDisplay( int numColumns, SerializationInfo info, StreamingContext context ) : this( numColumns )
        {
            if( info != null )
                OnLoadObjectData( info, context );
        }

        /// <summary>
        /// Setting TaskSource to null unsubscribes from the source and disconnects task and ADM,
        /// which also disposes the data selection wrappers.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( m_controlHost != null )
                {
                    m_controlHost.BackColorChanged -= m_controlHost_BackColorChanged;
                    m_controlHost.ForeColorChanged -= m_controlHost_ForeColorChanged;
                    m_controlHost.GridColorChanged -= m_controlHost_GridColorChanged;
                    m_controlHost = null;
                }
                TaskSource = null;
                DisconnectFromAdm();
            }

            base.Dispose( disposing );
        }

        void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
        {
            if( info != null )
               OnGetObjectData( info, context );
        }

        /// <summary>
        /// Derived classes can add their own entries to the Layout submenu through LayoutSubMenu.
        /// The toggles go through the properties so the check mark, PropertyChanged and repaint all
        /// follow.
        /// </summary>
        protected virtual void OnCreateContextMenu()
        {
            ContextMenuStrip = new ColorSchemeContextMenuStrip();

            m_layoutSubMenu = new ToolStripMenuItem( "Layout" );
            ContextMenuStrip.Items.Add( m_layoutSubMenu );

            m_showGridToolStripMenuItem = new ToolStripMenuItem( "Show &Grid", null, ( s, e ) => { ShowGrid = !ShowGrid; } );
            m_layoutSubMenu.DropDownItems.Add( m_showGridToolStripMenuItem );

            m_showHeaderToolStripMenuItem = new ToolStripMenuItem( "Show &Header", null, ( s, e ) => { ShowHeader = !ShowHeader; } );
            m_layoutSubMenu.DropDownItems.Add( m_showHeaderToolStripMenuItem );
        }

        protected virtual void OnInit()
        {
            m_showGridToolStripMenuItem.Checked = ShowGrid;
            m_showHeaderToolStripMenuItem.Checked = ShowHeader;
        }

        /// <summary>
        /// Widths are stored only for the first m_columnCount - 1 columns, as invariant-culture
        /// strings joined by ';'. For example 0.5, 0.3, 0.2 gives "0.5;0.3", and the last column is
        /// rebuilt from the remaining space when drawing.
        /// </summary>
        protected virtual void OnGetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "showGrid", m_showGrid );
            info.AddValue( "showHeader", m_showHeader );
            info.AddValue( "font", Font, typeof( Font ) );

            string[] colWidth = new string[m_columnCount - 1];
            for( int c = 0; c < m_columnCount - 1; c++ )
                colWidth[c] = m_columnWidths[c].ToString( CultureInfo.InvariantCulture );
            info.AddValue( "columnWidths", string.Join( ";", colWidth ) );
        }

        /// <summary>
        /// A missing key or a parse error is swallowed, keeping whatever was read before it. Widths
        /// are applied only when exactly m_columnCount - 1 values are present. Fields are written
        /// directly, bypassing the setters, so there is no PropertyChanged and no repaint, and the
        /// check marks are synced afterwards by hand.
        /// </summary>
        protected virtual void OnLoadObjectData( SerializationInfo info, StreamingContext context )
        {
            try
            {
                m_showGrid = info.GetBoolean( "showGrid" );
                m_showHeader = info.GetBoolean( "showHeader" );
                Font = info.GetValue( "font", typeof( Font ) ) as Font;

                string columnWidths = info.GetString( "columnWidths" );
                if( !string.IsNullOrEmpty( columnWidths ) )
                {
                    string[] colWidths = columnWidths.Split( ';' );
                    if( colWidths.Length == m_columnCount - 1 )
                    {
                        for( int c = 0; c < m_columnCount - 1; c++ )
                            m_columnWidths[c] = Convert.ToDouble( colWidths[c].Replace( ',', '.' ), CultureInfo.InvariantCulture );
                    }
                }
            }
            catch
            {
            }

            m_showGridToolStripMenuItem.Checked = m_showGrid;
            m_showHeaderToolStripMenuItem.Checked = m_showHeader;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The old source's ADM and task are dropped before its events are unhooked. The cast
        /// decides whether data selections come from the source or from the task. Setting null
        /// leaves the control fully disconnected.
        /// </summary>
        protected ITaskSource TaskSource
        {
            get { return m_taskSource; }
            set
            {
                if( m_taskSource != value )
                {
                    if( m_taskSource != null )
                    {
                        DisconnectFromAdm();

                        m_taskSource.SourceChanged -= m_taskSource_SourceChanged;
                        m_taskSource.TaskChanged -= m_taskSource_TaskChanged;
                        if( m_singleDataselectionSource != null )
                            m_singleDataselectionSource.DataSelectionChanged -= m_singleDataselectionSource_DataSelectionChanged;
                    }

                    m_taskSource = value;
                    m_singleDataselectionSource = value as ISingleDataSelectionSource;

                    if( m_taskSource != null )
                    {
                        m_taskSource.SourceChanged += m_taskSource_SourceChanged;
                        m_taskSource.TaskChanged += m_taskSource_TaskChanged;
                        if( m_singleDataselectionSource != null )
                            m_singleDataselectionSource.DataSelectionChanged += m_singleDataselectionSource_DataSelectionChanged;

                        // Connects at once to whatever task the new source already holds, without
                        // waiting for its TaskChanged event.
                        OnTaskChanged();
                    }
                }
            }
        }

        [Browsable( true )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Category( "Appearance" )]
        public Color GridColor
        {
            get { return m_gridColor; }
            // Also set from the ControlHost in OnParentChanged and m_controlHost_GridColorChanged.
            set
            {
                if( value != m_gridColor )
                {
                    m_gridColor = value;
                    FirePropertyChanged( "GridColor" );
                    SetDirty();
                }
            }
        }

        [Browsable( true )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool ShowGrid
        {
            get { return m_showGrid; }
            // Keeps the Layout menu check mark in step, whether the change came from code, the
            // designer or the menu.
            set
            {
                if( m_showGrid != value )
                {
                    m_showGrid = value;
                    m_showGridToolStripMenuItem.Checked = m_showGrid;
                    FirePropertyChanged( "ShowGrid" );
                    SetDirty();
                }
            }
        }

        [Browsable( true )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Category( "Appearance" )]
        [DisplayName( "Show Header" )]
        [Description( "Whether a header row should be shown" )]
        [DefaultValue( true )]
        public bool ShowHeader
        {
            get { return m_showHeader; }
            // OnShowHeaderChanged runs before PropertyChanged, so a derived class can rebuild its
            // rows before listeners react.
            set
            {
                if( m_showHeader != value )
                {
                    m_showHeader = value;
                    m_showHeaderToolStripMenuItem.Checked = m_showHeader;
                    OnShowHeaderChanged();
                    FirePropertyChanged( "ShowHeader" );
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Default does nothing; derived classes override it to react to the header row being
        /// turned on or off.
        /// </summary>
        protected virtual void OnShowHeaderChanged()
        {
        }

        protected int NumberOfColumns { get { return m_columnCount; } set { m_columnCount = value; } }
        /// <summary>
        /// The live array; writes take effect at the next paint.
        /// </summary>
        protected double[] ColumnWidths { get { return m_columnWidths; } }

        protected bool Paused { get { return m_paused; } }
        protected Task Task { get { return m_task; } }
        protected ADM ADM { get { return m_adm; } }
        /// <summary>
        /// The live list, cleared and refilled on every data selection change.
        /// </summary>
        protected IList<DataSelectionDataItem> DataSelections { get { return m_dataSelections; } }
        protected IList<int> SortOrder { get { return m_sortOrder; } }
        protected override Size DefaultSize { get { return new Size( 320, 240 ); } }
        /// <summary>
        /// OnKeyDown assumes that when ShowHeader is on, the first entry is the header row.
        /// </summary>
        protected abstract IEnumerable<RowEntry> Entries { get; }
        /// <summary>
        /// The first entry flagged IsSelected, or null when nothing is selected.
        /// </summary>
        protected RowEntry SelectedRow { get { return Entries.FirstOrDefault( entry => entry.IsSelected ); } }

        protected ToolStripMenuItem LayoutSubMenu { get { return m_layoutSubMenu; } }

        /// <summary>
        /// A keyboard-opened menu has no mouse position, so it is shown at the control's top-left
        /// corner; mouse-opened menus are left to the base handling.
        /// </summary>
        protected override void WndProc( ref Message m )
        {
            if( m.Msg == WM_CONTEXTMENU && (IntPtr) m.LParam == new IntPtr( -1 ) )
            {
                ContextMenuStrip.Show( this, new Point( 0, 0 ) );
            }
            else
                base.WndProc( ref m );
        }

        /// <summary>
        /// The selection highlight is drawn only while the control has focus, so any focus change
        /// needs a repaint.
        /// </summary>
        protected override void OnGotFocus( EventArgs e )
        {
            SetDirty();
            base.OnGotFocus( e );
        }

        protected override void OnLostFocus( EventArgs e )
        {
            SetDirty();
            base.OnLostFocus( e );
        }

        /// <summary>
        /// On screen it draws the whole client area in the control's colours. Otherwise it uses the
        /// GDI clip box, shrunk by GridWidth, with a point-based copy of the font in fixed white,
        /// black and light gray. The HDC is released before Draw uses the Graphics again. A
        /// zero-sized clip draws nothing.
        /// </summary>
        protected override void OnPaint( PaintEventArgs e )
        {
            IntPtr hdc = e.Graphics.GetHdc();
            APIHelper.GraphicsDrawMode drawMode = APIHelper.GetGraphicsDrawMode( hdc );

            RectangleF clipBounds = e.ClipRectangle;
            if( drawMode != APIHelper.GraphicsDrawMode.Screen )
            {
                Rectangle rect = APIHelper.GetClipBox( hdc );
                clipBounds = new RectangleF( rect.X, rect.Y, rect.Width, rect.Height );
            }
            else
                m_dirty = false;

            e.Graphics.ReleaseHdc( hdc );

            if( clipBounds.Width > 0 && clipBounds.Height > 0 )
            {
                if( drawMode == APIHelper.GraphicsDrawMode.Screen )
                    Draw( e.Graphics, ClientRectangle, Font, BackColor, ForeColor, GridColor, false );
                else
                {
                    Rectangle bounds = new Rectangle( (int)clipBounds.X, (int)clipBounds.Y, (int)clipBounds.Width, (int)clipBounds.Height );
                    bounds.Inflate( -GridWidth, -GridWidth );
                    Font prevFont = Font;
                    // Rebuilt in points so the text scales with the target device's resolution.
                    Font printFont = new Font( prevFont.FontFamily, prevFont.SizeInPoints, prevFont.Style, GraphicsUnit.Point, prevFont.GdiCharSet, prevFont.GdiVerticalFont );
                    Draw( e.Graphics, bounds, printFont, Color.White, Color.Black, Color.LightGray, true );
                }
            }

            base.OnPaint( e );
        }

        protected override void OnPaintBackground( PaintEventArgs args )
        {
            // No need to paint the background since we do that in OnPaint.
        }

        /// <summary>
        /// Fills the background, then lays out one rectangle per column and moves all of them down
        /// one row height for each entry. It stops at the first row whose first cell is not fully
        /// visible, and finally draws the splitter feedback.
        /// </summary>
        private void Draw( Graphics graphics, Rectangle bounds, Font font, Color backColor, Color foreColor, Color gridColor, bool isPrinting )
        {
            if( !isPrinting )
                m_dirty = false;

            using( SolidBrush backBrush = new SolidBrush( backColor ), foreBrush = new SolidBrush( foreColor ) )
            {
                graphics.FillRectangle( backBrush, bounds );

                IEnumerable<RowEntry> rows = Entries;
                if( rows.Any() )
                {
                    int width = bounds.Width;

                    int gridWidth = (int)Math.Ceiling( GridWidth * graphics.DpiX / ScreenDPI );
                    // Example at 96 DPI with a 13 px font on screen: gridWidth 1, rowHeight
                    // (int)(13 * 1.3 + 1) = 17.
                    int rowHeight = (int)( font.GetHeight( graphics ) * ( isPrinting ? PrintingRowHeightScale : RowHeightScale ) + gridWidth );

                    using( Pen gridPen = new Pen( gridColor, gridWidth ) )
                    {
                        int left = 0;
                        Rectangle[] rects = new Rectangle[m_columnCount];

                        int i = 0;
                        for( ; i < m_columnCount - 1; i++ )
                        {
                            // Widths are truncated per column; with width 300 and thirds, the
                            // first two columns get 100 px each.
                            rects[i] = new Rectangle( left, 0, (int)( m_columnWidths[i] * width ), rowHeight );
                            left += rects[i].Width;
                        }
                        // The last column takes the rest minus the grid width, keeping its right
                        // border inside: 300 - 200 - 1 = 99. A zero fraction hides it.
                        int lastColumnWidth = ( m_columnWidths[i] == 0 ) ? 0 : ( width - left - gridWidth );
                        rects[i] = new Rectangle( left, 0, lastColumnWidth, rowHeight );

                        bool haveFocus = ContainsFocus;

                        foreach( RowEntry rowEntry in rows )
                        {
                            // Rows are drawn top-down only while the first cell fits fully in the
                            // visible clip. Later rows are skipped and replaced by a down-pointing
                            // triangle in the bottom-right corner.
                            if( graphics.VisibleClipBounds.Contains( rects[0] ) )
                            {
                                for( i = 0; i < m_columnCount; i++ )
                                {
                                    if( rects[i].Width > 0 )
                                    {
                                        // Selection is drawn inverted: the cell is filled with the
                                        // fore colour and the row paints its text with the back
                                        // brush.
                                        if( haveFocus && rowEntry.IsSelected )
                                        {
                                            // Draw selection
                                            graphics.FillRectangle( foreBrush, rects[i] );
                                            rowEntry.Paint( graphics, font, backBrush, gridPen, rects, i, isPrinting );
                                        }
                                        else
                                            rowEntry.Paint( graphics, font, foreBrush, gridPen, rects, i, isPrinting );

                                        if( m_showGrid )
                                            graphics.DrawRectangle( gridPen, rects[i] );

                                        rects[i].Offset( 0, rowHeight );
                                    }
                                }
                            }
                            else
                            {
                                // The triangle base is the width of "X" times 1.2 and its height
                                // is half a row, placed against the control's own Width and
                                // Height.
                                int scrollDownTriangleBaseSize = (int)( graphics.MeasureString( "X", font ).Width * PrintingRowHeightScale );
                                Point[] scrollDownTriangle =
                                {
                                    new Point( Width - scrollDownTriangleBaseSize - gridWidth - 1, Height - rowHeight / 2 - gridWidth - 1 ),
                                    new Point( Width - scrollDownTriangleBaseSize / 2 - gridWidth - 1, Height - gridWidth - 1 ),
                                    new Point( Width - gridWidth - 1, Height - rowHeight / 2 - gridWidth - 1 )
                                };
                                graphics.FillPolygon( foreBrush, scrollDownTriangle );
                                break;
                            }
                        }

                        // Screen only. A 3 px line marks the hovered boundary, and during a drag a
                        // second line follows the clamped mouse x. With the grid off, the old edge
                        // is not drawn while dragging.
                        if( !isPrinting && m_mouseColumn != -1 )
                        {
                            using( Pen cursorPen = new Pen( ForeColor, 3 ) )
                            {
                                if( m_showGrid || !m_mouseDrag )
                                    graphics.DrawLine( cursorPen, rects[m_mouseColumn].Right, 0, rects[m_mouseColumn].Right, Height );
                                if( m_mouseDrag )
                                    graphics.DrawLine( cursorPen, m_mouseX, 0, m_mouseX, Height );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when x changes. Hovering: it takes the first inner boundary within 2 px, and
        /// the column to its left becomes m_mouseColumn. Dragging: it clamps x so neither the
        /// dragged column nor its right neighbour gets narrower than MinimumColumnWidth. Example
        /// with Width 300 (minimum 15 px) and boundaries [0, 100, 200, 299]: x = 101 hovers column
        /// 0, and dragging it right stops at 200 - 15 = 185.
        /// </summary>
        protected override void OnMouseMove( MouseEventArgs e )
        {
            base.OnMouseMove( e );

            if( e.X != m_mouseX )
            {
                int[] columnCoords = CalcColumnPositions();
                if( !m_mouseDrag )
                {
                    // Tracked while hovering so a drag begun by OnMouseDown starts from the cursor
                    // position.
                    m_mouseX = e.X;

                    int mouseColumn = -1;
                    for( int c = 1; c < m_columnCount; c++ )
                    {
                        if( e.X >= columnCoords[c] - MouseOverSensitivityPixels && e.X <= columnCoords[c] + MouseOverSensitivityPixels )
                        {
                            mouseColumn = c - 1;
                            break;
                        }
                    }

                    if( mouseColumn != m_mouseColumn )
                    {
                        m_mouseColumn = mouseColumn;
                        Cursor = m_mouseColumn == -1 ? Cursors.Default : Cursors.VSplit;
                        SetDirty();
                    }
                }
                else
                {
                    int mouseX = e.X;
                    if( mouseX > m_mouseX )
                        mouseX = Math.Min( (int)( columnCoords[m_mouseColumn + 2] - ( MinimumColumnWidth * Width ) ), mouseX );
                    else if( mouseX < m_mouseX )
                        mouseX = Math.Max( (int)( columnCoords[m_mouseColumn] + ( MinimumColumnWidth * Width ) ), mouseX );

                    if( mouseX != m_mouseX )
                    {
                        m_mouseX = mouseX;
                        SetDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Any button pressed on a hovered boundary starts a drag; elsewhere it selects the row
        /// under the cursor.
        /// </summary>
        protected override void OnMouseDown( MouseEventArgs e )
        {
            base.OnMouseDown( e );

            if( m_mouseColumn != -1 )
            {
                m_mouseDrag = true;
                m_mouseX = e.X;
                SetDirty();
            }
            else
                HitTest( e.Location );
        }

        /// <summary>
        /// The new width is (drop x - column left) / Width, floored at the minimum, and the
        /// difference goes to the next column. Example with Width 300: dropping column 0 at x = 150
        /// gives 0.5, and column 1 drops from 0.333 to 0.167. The last column gets nothing, because
        /// Draw always gives it the remaining space.
        /// </summary>
        protected override void OnMouseUp( MouseEventArgs e )
        {
            base.OnMouseUp( e );

            if( m_mouseDrag )
            {
                m_mouseDrag = false;

                int[] columnCoords = CalcColumnPositions();
                double newColumnWidth = (double)( m_mouseX - columnCoords[m_mouseColumn] ) / Width;
                newColumnWidth = Math.Max( newColumnWidth, MinimumColumnWidth );

                double widthDelta = m_columnWidths[m_mouseColumn] - newColumnWidth;
                m_columnWidths[m_mouseColumn] = newColumnWidth;
                if( m_mouseColumn < m_columnCount - 2 )
                    m_columnWidths[m_mouseColumn + 1] += widthDelta;

                FirePropertyChanged( "ColumnWidths" );
                SetDirty();
            }
        }

        /// <summary>
        /// Leaving the control cancels hover and any drag without changing the column widths.
        /// </summary>
        protected override void OnMouseLeave( EventArgs e )
        {
            base.OnMouseLeave( e );

            if( m_mouseColumn != -1 || m_mouseDrag )
            {
                m_mouseColumn = -1;
                m_mouseDrag = false;
                SetDirty();
            }
        }

        /// <summary>
        /// Marks navigation keys as input keys so they reach OnKeyDown instead of moving focus to
        /// another control.
        /// </summary>
        protected override void OnPreviewKeyDown( PreviewKeyDownEventArgs e )
        {
            switch( e.KeyCode )
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Home:
                case Keys.End:
                    e.IsInputKey = true;
                    break;
                default:
                    base.OnPreviewKeyDown( e );
                    break;
            }
        }

        /// <summary>
        /// The current index is -1 when nothing is selected. SingleOrDefault throws if more than
        /// one row is flagged, which OnSelectRow prevents. Index 0 is pushed to 1 while the header
        /// is shown, so Down from no selection lands on the first data row, and Up from row 1 stays
        /// there. An index out of range, such as Down on the last row, changes nothing. Unhandled
        /// keys go to the base handler.
        /// </summary>
        protected override void OnKeyDown( KeyEventArgs e )
        {
            List<RowEntry> rows = Entries.ToList();
            if( rows.Any() )
            {
                RowEntry row = rows.SingleOrDefault( entry => entry.IsSelected );
                int index = rows.IndexOf( row );
                switch( e.KeyCode )
                {
                    case Keys.Up:
                        e.Handled = true;
                        index--;
                        break;
                    case Keys.Down:
                        e.Handled = true;
                        index++;
                        break;
                    case Keys.Home:
                        e.Handled = true;
                        index = 0;
                        break;
                    case Keys.End:
                        e.Handled = true;
                        index = rows.Count - 1;
                        break;
                }

                if( e.Handled )
                {
                    if( index == 0 && ShowHeader )
                        index++;

                    if( index >= 0 && index < rows.Count )
                        OnSelectRow( rows[index] );
                }
            }

            if( !e.Handled )
            {
                base.OnKeyDown( e );
            }
        }

        /// <summary>
        /// Row height uses the control font and the screen factor with a 1 px grid, matching Draw
        /// at 96 DPI. Rows are stacked from y = 0; a click on the header or below the last row
        /// changes nothing.
        /// </summary>
        private void HitTest( Point location )
        {
            IEnumerable<RowEntry> rows = Entries;
            if( rows.Any() )
            {
                int rowHeight = (int)( Font.Height * RowHeightScale ) + GridWidth;
                Rectangle rect = new Rectangle( 0, 0, Width, rowHeight );

                foreach( RowEntry entry in rows )
                {
                    if( rect.Contains( location ) )
                    {
                        if( entry.IsHeader )
                            break;
                        OnSelectRow( entry );
                        break;
                    }
                    rect.Offset( 0, rowHeight );
                }
            }
        }

        /// <summary>
        /// Compares by reference, so passing null clears every selection. Overrides must call the
        /// base to keep the IsSelected flags consistent.
        /// </summary>
        protected virtual void OnSelectRow( RowEntry rowEntry )
        {
            foreach( RowEntry row in Entries )
            {
                // ReSharper disable once PossibleUnintendedReferenceComparison
                row.IsSelected = ( row == rowEntry );
            }

            SetDirty();
        }

        /// <summary>
        /// Moves the colour subscriptions from the old ControlHost parent to the new one and adopts
        /// its colours at once.
        /// </summary>
        protected override void OnParentChanged( EventArgs e )
        {
            base.OnParentChanged( e );

            if( m_controlHost != null )
            {
                m_controlHost.BackColorChanged -= m_controlHost_BackColorChanged;
                m_controlHost.ForeColorChanged -= m_controlHost_ForeColorChanged;
                m_controlHost.GridColorChanged -= m_controlHost_GridColorChanged;
            }

            m_controlHost = Parent as ControlHost;

            if( m_controlHost != null )
            {
                m_controlHost.BackColorChanged += m_controlHost_BackColorChanged;
                m_controlHost.ForeColorChanged += m_controlHost_ForeColorChanged;
                m_controlHost.GridColorChanged += m_controlHost_GridColorChanged;

                BackColor = m_controlHost.BackColor;
                ForeColor = m_controlHost.ForeColor;
                GridColor = m_controlHost.GridColor;
            }
        }

        /// <summary>
        /// Returns m_columnCount + 1 x positions with the same truncation Draw uses, ending at
        /// Width - 1. For Width 300 and thirds: [0, 100, 200, 299].
        /// </summary>
        private int[] CalcColumnPositions()
        {
            int[] columnCoords = new int[m_columnCount + 1];
            columnCoords[0] = 0;

            int left = 0;
            for( int i = 0; i < m_columnCount - 1; i++ )
            {
                left += (int)( m_columnWidths[i] * Width );
                columnCoords[i + 1] = left;
            }

            columnCoords[m_columnCount] = Width - 1;
            return columnCoords;
        }

        /// <summary>
        /// The task goes first so task cleanup runs while the ADM is still set. m_adm is checked
        /// again because the derived cleanup hooks called in between may already have disconnected
        /// it.
        /// </summary>
        private void DisconnectFromAdm()
        {
            if( m_adm != null )
            {
                DisconnectFromTask();

                if( m_adm != null )
                {
                    OnADMCleanup();

                    m_adm.Terminating -= m_adm_Terminating;
                    m_adm = null;
                }
            }
        }

        /// <summary>
        /// Order matters: data selections are cleared, then OnTaskCleanup runs while m_task is
        /// still set, then the events are unhooked. The selection and sort-order events are
        /// unhooked only in the mode where they were hooked. m_adm is kept.
        /// </summary>
        private void DisconnectFromTask()
        {
            if( m_task != null )
            {
                DisconnectFromDataSelections();

                OnTaskCleanup();

                m_task.AutoMoveChanged -= m_task_AutoMoveChanged;
                m_task.CursorTimeChanged -= m_task_CursorTimeChanged;
                if( m_singleDataselectionSource == null )
                {
                    m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                    m_task.SortOrderChanged -= m_task_SortOrderChanged;
                }
                m_task.Terminating -= m_task_Terminating;
                m_task = null;
            }

            SetDirty();
        }

        /// <summary>
        /// OnDataSelectionsCleanup runs before the wrappers are disposed, so derived classes can
        /// still read them. The sort order is cleared too.
        /// </summary>
        private void DisconnectFromDataSelections()
        {
            OnDataSelectionsCleanup();

            foreach( DataSelectionDataItem dataSelection in m_dataSelections )
            {
                dataSelection.StartTimeChanged -= dataSelection_StartTimeChanged;
                dataSelection.EndTimeChanged -= dataSelection_EndTimeChanged;
                dataSelection.Dispose();
            }
            m_dataSelections.Clear();
            m_sortOrder.Clear();

            SetDirty();
        }

        private void m_controlHost_BackColorChanged( object sender, EventArgs e )
        {
            BackColor = m_controlHost.BackColor;
        }

        private void m_controlHost_ForeColorChanged( object sender, EventArgs e )
        {
            ForeColor = m_controlHost.ForeColor;
        }

        private void m_controlHost_GridColorChanged( object sender, EventArgs e )
        {
            GridColor = m_controlHost.GridColor;
        }

        /// <summary>
        /// A new source may belong to a different ADM, so the ADM is dropped as well; a plain task
        /// change keeps it.
        /// </summary>
        private void m_taskSource_SourceChanged( object sender, EventArgs e )
        {
            DisconnectFromAdm();
            OnTaskChanged();
        }

        private void m_taskSource_TaskChanged( object sender, EventArgs e )
        {
            OnTaskChanged();
        }

        private void m_singleDataselectionSource_DataSelectionChanged( object sender, EventArgs e )
        {
            OnDataSelectionsChanged();
        }

        /// <summary>
        /// Drops the old task, then takes the source's task and, if none is held yet, that task's
        /// ADM. It hooks the task events and sets m_paused. OnTaskSet runs before the data
        /// selections are loaded by OnDataSelectionsChanged.
        /// </summary>
        private void OnTaskChanged()
        {
            DisconnectFromTask();

            if( m_taskSource != null )
            {
                m_task = m_taskSource.Task;
                if( m_task != null )
                {
                    if( m_adm == null )
                    {
                        m_adm = m_task.ADM;
                        m_adm.Terminating += m_adm_Terminating;

                        OnADMSet();
                    }

                    m_task.AutoMoveChanged += m_task_AutoMoveChanged;
                    m_task.CursorTimeChanged += m_task_CursorTimeChanged;
                    if( m_singleDataselectionSource == null )
                    {
                        m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                        m_task.SortOrderChanged += m_task_SortOrderChanged;
                    }
                    m_task.Terminating += m_task_Terminating;

                    m_paused = !m_task.AutoMove;

                    OnTaskSet();

                    OnDataSelectionsChanged();
                }
            }

            SetDirty();
        }

        /// <summary>
        /// Dropping the ADM also drops the task, through DisconnectFromAdm.
        /// </summary>
        private void m_adm_Terminating( object sender, EventArgs e )
        {
            DisconnectFromAdm();
        }

        private void m_task_Terminating( object sender, EventArgs e )
        {
            DisconnectFromTask();
        }

        private void m_task_DataSelectionsChanged( object sender, EventArgs e )
        {
            OnDataSelectionsChanged();
        }

        /// <summary>
        /// Rebuilds the wrappers from scratch. A single-selection source yields zero or one wrapper
        /// and leaves the sort order empty; otherwise the task's sort order is copied and every
        /// task selection is wrapped. OnDataSelectionsSet is called only while a task is connected.
        /// </summary>
        private void OnDataSelectionsChanged()
        {
            DisconnectFromDataSelections();

            if( m_task != null )
            {
                if( m_singleDataselectionSource != null )
                {
                    if( m_singleDataselectionSource.DataSelection != null )
                    {
                        DataSelectionDataItem dataSelection = new DataSelectionDataItem( m_singleDataselectionSource.DataSelection );
                        dataSelection.StartTimeChanged += dataSelection_StartTimeChanged;
                        dataSelection.EndTimeChanged += dataSelection_EndTimeChanged;
                        m_dataSelections.Add( dataSelection );
                    }
                }
                else
                {
                    m_sortOrder = new List<int>( m_task.SortOrder );

                    foreach( DataSelection dataSelection in m_task.DataSelections )
                    {
                        DataSelectionDataItem dataSelectionDataItem = new DataSelectionDataItem( dataSelection );
                        dataSelectionDataItem.StartTimeChanged += dataSelection_StartTimeChanged;
                        dataSelectionDataItem.EndTimeChanged += dataSelection_EndTimeChanged;
                        m_dataSelections.Add( dataSelectionDataItem );
                    }
                }

                OnDataSelectionsSet();
            }

            SetDirty();
        }

        /// <summary>
        /// Called once m_dataSelections holds the new wrappers.
        /// </summary>
        protected abstract void OnDataSelectionsSet();

        /// <summary>
        /// Called before the current wrappers are unhooked, disposed and cleared.
        /// </summary>
        protected abstract void OnDataSelectionsCleanup();

        /// <summary>
        /// Toggles only when AutoMove no longer matches !m_paused, so a repeated event changes
        /// nothing. Example: m_paused false and AutoMove turned false makes m_paused true.
        /// </summary>
        private void m_task_AutoMoveChanged( object sender, EventArgs e )
        {
            if( m_task.AutoMove == m_paused )
            {
                m_paused = !m_paused;
                SetDirty();
            }
        }

        private void m_task_CursorTimeChanged( object sender, EventArgs e )
        {
            SetDirty();
        }

        private void m_task_SortOrderChanged( object sender, EventArgs e )
        {
            m_sortOrder = new List<int>( m_task.SortOrder );
            SetDirty();
        }

        private void dataSelection_EndTimeChanged( object sender, EventArgs e )
        {
            SetDirty();
        }

        private void dataSelection_StartTimeChanged( object sender, EventArgs e )
        {
            SetDirty();
        }

        /// <summary>
        /// Event-handler signature so derived classes can attach it to a menu item; cancelling the
        /// dialog changes nothing.
        /// </summary>
        protected void OnChooseFont( object sender, EventArgs e )
        {
            using( FontDialog fontDialog = new FontDialog { Font = Font } )
                if( fontDialog.ShowDialog( this ) == DialogResult.OK )
                {
                    Font = fontDialog.Font;
                    FirePropertyChanged( "Font" );
                    SetDirty();
                }
        }

        /// <summary>
        /// Coalesces invalidation: only the first call after a screen paint invalidates.
        /// </summary>
        public void SetDirty()
        {
            if( !m_dirty )
            {
                m_dirty = true;
                Invalidate();
            }
        }

        protected void FirePropertyChanged( string property )
        {
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }

        /// <summary>
        /// Called after m_adm is set and its Terminating event hooked.
        /// </summary>
        protected virtual void OnADMSet()
        {
        }

        /// <summary>
        /// Called while m_adm is still set, before its event is unhooked.
        /// </summary>
        protected virtual void OnADMCleanup()
        {
        }

        /// <summary>
        /// Called after the task events are hooked and m_paused is set, before data selections are
        /// loaded.
        /// </summary>
        protected virtual void OnTaskSet()
        {
        }

        /// <summary>
        /// Called after the data selections are cleared, while m_task is still set.
        /// </summary>
        protected virtual void OnTaskCleanup()
        {
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            BackColor = Color.White;
            ForeColor = Color.Black;
            Size = new Size( 320, 240 );
            ResumeLayout( false );
        }
    }
}
