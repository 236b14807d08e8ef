/*
 * While open, the popup handles cursor queries on its placement target by moving HorizontalOffset
 * a tenth of a unit and back. That makes WPF re-run the popup's placement on each query. The
 * handler is removed on close.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DordaVio.Toolbox.Controls.Controls
{
    public class SliderPopup : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            PlacementTarget.QueryCursor += PlacementTarget_QueryCursor;
            base.OnOpened(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            PlacementTarget.QueryCursor -= PlacementTarget_QueryCursor;
            base.OnClosed(e);
        }


        void PlacementTarget_QueryCursor(object sender, QueryCursorEventArgs e)
        {
            HorizontalOffset += 0.1;
            HorizontalOffset += -0.1;
        }
    }
}
