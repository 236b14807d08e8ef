/*
 * Paints a SplitContainer's splitter bar as a band in the scheme's menu colour, with a one-pixel
 * border-colour line along its top and bottom edges.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    public class CustomSplitContainer : SplitContainer
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = SplitterRectangle;
            using (Brush lightGreyBrush = new SolidBrush(ColorScheme.MenuColor))
                e.Graphics.FillRectangle(lightGreyBrush, rect);
            using (Pen borderPen = new Pen(ColorScheme.BorderColor))
            {
                e.Graphics.DrawLine(borderPen, rect.Left, rect.Top, rect.Right, rect.Top);
                // Rectangle.Bottom is one past the last row, so Bottom - 1 keeps this line inside
                // the bar.
                e.Graphics.DrawLine(borderPen, rect.Left, rect.Bottom - 1, rect.Right, rect.Bottom - 1);
            }
        }
    }
}
