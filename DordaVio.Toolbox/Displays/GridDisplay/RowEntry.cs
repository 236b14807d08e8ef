/*
 * One row of the grid, drawn one cell at a time: the display passes all column rectangles plus the
 * index of the cell to paint. IsHeader rows are never selected by a click, and IsSelected is set
 * by the display's OnSelectRow.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays.GridDisplay
{
    public abstract class RowEntry
    {
        public const int LeftBorder = 4;
        public const int RightBorder = 3;

        protected const TextFormatFlags s_headerTextFormatFlags = TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPadding;
        protected const TextFormatFlags s_valueTextFormatFlags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPadding;

        protected static readonly StringFormat s_headerStringFormat = new StringFormat
        {
            FormatFlags = StringFormatFlags.NoWrap,
            Trimming = StringTrimming.EllipsisWord,
            LineAlignment = StringAlignment.Center,
            Alignment = StringAlignment.Near,
        };

        protected static readonly StringFormat s_valueStringFormat = new StringFormat
        {
            FormatFlags = StringFormatFlags.NoWrap,
            Trimming = StringTrimming.EllipsisWord,
            LineAlignment = StringAlignment.Center,
            Alignment = StringAlignment.Far,
        };

        protected RowEntry( bool isHeader )
        {
            IsHeader = isHeader;
        }

        public bool IsHeader { get; private set; }

        public object[] Values { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// foreBrush is the text brush; for the focused, selected row it holds the back colour,
        /// drawn over a cell filled with the fore colour.
        /// </summary>
        public abstract void Paint( Graphics g, Font font, SolidBrush foreBrush, Pen gridPen, Rectangle[] paintRects, int column, bool isPrinting );
    }
}
