/*
 * Declares P/Invoke bindings to gdi32 so display code can color single pixels on a device context
 * and cut rectangles out of its clipping region.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Displays
{
    // GDI wrappers...
    internal static class GDI
    {
        /// <summary>
        /// crColor is a Win32 COLORREF, with red in the lowest byte, then green, then blue.
        /// </summary>
        [DllImportAttribute("gdi32.dll")]
        internal static extern bool SetPixel(IntPtr hdc, int X, int Y, UInt32 crColor);
        /// <summary>
        /// Returns the resulting clip region type, or zero on error.
        /// </summary>
        [DllImportAttribute("gdi32.dll")]
        internal static extern int ExcludeClipRect(IntPtr hDC,
                                                    int nLeftRect,
                                                    int nTopRect,
                                                    int nRightRect,
                                                    int nBottomRect);
    }
}
