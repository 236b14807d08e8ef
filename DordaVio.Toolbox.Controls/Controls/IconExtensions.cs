/*
 * Converts System.Drawing icons to WPF image sources by two routes. ToImageSource goes through a
 * GDI+ bitmap and a GDI bitmap handle and builds a new image on each call. ConvertIcon builds from
 * the icon handle and caches the result per Icon object.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DordaVio.Toolbox.Controls.Controls
{
    public static class IconExtensions
    {
        public static ImageSource ToImageSource(this Icon icon)
        {
            var bitmap = icon.ToBitmap();
            var hBitmap = bitmap.GetHbitmap();

            var wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            // The HBITMAP from GetHbitmap is freed once the WPF bitmap exists; if freeing fails,
            // Win32Exception picks up the error DeleteObject recorded through SetLastError.
            if (!NativeMethods.DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }

            return wpfBitmap;
        }

        private static Dictionary<Icon, BitmapSource> s_iconCache = new Dictionary<Icon, BitmapSource>();

        private static class NativeMethods
        {
            [DllImport("gdi32.dll", SetLastError = true)]
            public static extern bool DeleteObject(IntPtr hObject);
        }

        public static BitmapSource ConvertIcon(this Icon icon)
        {
            if(s_iconCache.ContainsKey(icon))
            {
                return s_iconCache[icon];
            }
            var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            s_iconCache[icon] = bitmapSource;
            return bitmapSource;
        }
    }
}
