/*
 * Draws a tree view's expand/collapse glyph in the current visual style, using the theme that the
 * UxTheme base opens for class "TREEVIEW". It takes the Graphics object's device context, converts
 * both rectangles to native form, draws the glyph part and then hands the context back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DordaVio.Toolbox.Forms
{
    public sealed class TreeViewUxTheme : UxTheme
    {
        #region Part states
        enum UxThemeGLYPHStates
        {
            GLPS_CLOSED = 1,
            GLPS_OPENED = 2,
        }

        enum UxThemeTREEITEMStates
        {
            TREIS_NORMAL = 1,
            TREIS_HOT = 2,
            TREIS_SELECTED = 3,
            TREIS_DISABLED = 4,
            TREIS_SELECTEDNOTFOCUS = 5,
        }

        enum UxThemeTREEVIEWParts
        {
            TVP_TREEITEM = 1,
            TVP_GLYPH = 2,
            TVP_BRANCH = 3,
        }
        #endregion

        #region Construction
        public TreeViewUxTheme( Control control )
            : base( control, "TREEVIEW" )
        {

        }
        #endregion

        public void DrawGlyph( Graphics graphics, bool expanded, Rectangle buttonRectangle, Rectangle clipRectangle )
        {
            IntPtr handle = graphics.GetHdc();
            UxTheme.Rect buttonNativeRect = new UxTheme.Rect( buttonRectangle );
            UxTheme.Rect clipNativeRect = new UxTheme.Rect( clipRectangle );
            // Uses part TVP_GLYPH (2) with state GLPS_OPENED (2) when expanded, otherwise
            // GLPS_CLOSED (1); the drawing is clipped to clipRectangle.
            UxTheme.DrawThemeBackground( ThemeHandle, handle, (int)UxThemeTREEVIEWParts.TVP_GLYPH, expanded ? (int)UxThemeGLYPHStates.GLPS_OPENED : (int)UxThemeGLYPHStates.GLPS_CLOSED, ref buttonNativeRect, ref clipNativeRect );
            // The Graphics object cannot be drawn on again until the device context taken above is
            // released.
            graphics.ReleaseHdc();
        }
    }
}
