using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Toolbar button that draws a tinted copy of its image according to hover, checked, disabled
    /// and dark-mode state.
    /// </summary>
    class CustomToolStripButton : ToolStripButton
    {
        // NOTE: These constants are only good because of current color scheme. If it ever changes, update them appropriately
        private const double HotOffset = 0, ColdOffset = 0, DarkColdOffset = -16.0, DisabledOffset = +192.0, DarkDisabledOffset = +64.0;
        /// <summary>
        /// Each channel is scaled by gain and then shifted by offset. For example, a channel of 200
        /// when disabled gives 200*0.25+192 = 242 in light mode and 200*0.25+64 = 114 in dark mode.
        /// </summary>
        private const double HotGain = 1.0, ColdGain = +0.95, DisabledGain = 0.25;

        protected override void OnPaint(PaintEventArgs e)
        {
            bool darkMode = ColorScheme.IsDarkMode;

            // Checked buttons get the hot background and offset, but only Selected uses the hot
            // gain.
            bool hot = Selected || Checked;
            Rectangle bounds = ContentRectangle;
            // A negative offset results when the image is larger than the content rectangle.
            int xOffset = (int)(((bounds.Width - Image.Width) / 2) + 0.5), yOffset = (int)(((bounds.Height - Image.Height) / 2) + 0.5);

            using (Image image = CreateImage(
                    Image, darkMode,
                    Enabled ? (Selected ? HotGain : ColdGain) : DisabledGain,
                    Enabled ? (hot ? HotOffset : (darkMode ? DarkColdOffset : ColdOffset)) : (darkMode ? DarkDisabledOffset : DisabledOffset)))
            using (Brush brush = new SolidBrush(hot ? (Selected ? ColorScheme.HighlightColor : (Checked ? ColorScheme.CheckedColor : ColorScheme.BorderColor)) : ColorScheme.MenuColor))
            {
                // Fills the whole clip rectangle, so the background also covers any area outside
                // the content rectangle.
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
                e.Graphics.DrawImage(image, bounds.Left + xOffset, bounds.Top + yOffset);
            }
        }

        /// <summary>
        /// Always returns a new bitmap that the caller disposes, and the source is never written.
        /// Only grey pixels (R == G == B) are inverted, and fully transparent pixels are left as
        /// they are.
        /// </summary>
        private static Image CreateImage(Image source, bool bInvert, double dGain, double dOffset)
        {
            // Start by simply creating a new 32bpp ARGB bitmap
            Bitmap image = CreateNonIndexedBitmap(source);

            // Now, if we don't need to perform any adjustments, no further work is needed.
            bool bAdjust = dGain != 1.0 || dOffset != 0.0;
            if (bInvert || bAdjust)
            {
                // Runt through each pixel....
                for (int x = 0; x < source.Width; x++)
                {
                    for (int y = 0; y < source.Height; y++)
                    {
                        // Get the pixel
                        Color color = image.GetPixel(x, y);
                        if (color.A != 0)
                        {
                            // Invert the image if desired
                            if (bInvert && color.R == color.G && color.G == color.B)
                            {
                                // The following inverts the colors of each pixel in the image
                                color = Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
                            }

                            // Then apply the percentage and offset, saturate casting each to avoid overflows (this has no
                            // effect if bAdjust is false)
                            if (bAdjust)
                                color = Color.FromArgb(color.A, SaturateCast((color.R * dGain) + dOffset), SaturateCast((color.G * dGain) + dOffset), SaturateCast((color.B * dGain) + dOffset));

                            // And store the resulting color back in the image
                            image.SetPixel(x, y, color);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Redraws the image as 32bpp ARGB, because SetPixel throws on indexed pixel formats.
        /// </summary>
        private static Bitmap CreateNonIndexedBitmap(Image src)
        {
            Bitmap dst = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(dst))
            {
                graphics.DrawImage(src, 0, 0);
            }
            return dst;
        }

        /// <summary>
        /// Clamps to 0..255 and truncates toward zero. For example, 300.0 becomes 255, -16.0
        /// becomes 0 and 242.9 becomes 242.
        /// </summary>
        private static int SaturateCast(double value)
        {
            return (int)Math.Max(0.0, Math.Min(value, 255.0));
        }
    }
}
