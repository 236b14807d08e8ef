/*
 * Extension helpers for icons that call Win32 through P/Invoke. The greyscale helper gets an
 * icon's colour and mask bitmaps and works on locked bitmap memory with pointers. It inverts grey
 * pixels, makes masked pixels transparent, and builds a new native icon from the result.
 * Icon.FromHandle does not free that new handle, and the DestroyIcon extension releases it. A
 * separate helper fingerprints an icon as an MD5 hex string of its serialized bytes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;

namespace DordaVio.Toolbox.Displays
{
    static class IconExtensions
    {
        /// <summary>
        /// Sequential layout makes the managed fields marshal in the same order as the Win32
        /// ICONINFO structure. The two bitmap handles are created by GetIconInfo for the caller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ICONINFO
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [DllImport("gdi32.dll", SetLastError = true)]
        static extern bool DeleteObject(IntPtr hObject);
        [DllImport("user32.dll")]
        static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Sentinel colour written into masked pixels, which MakeTransparent later turns
        /// transparent.
        /// </summary>
        private readonly static int s_magenta = Color.Magenta.ToArgb();
        /// <summary>
        /// Returns the original icon unchanged when GetIconInfo fails or the colour bitmap is not
        /// 32 bits per pixel.
        /// </summary>
        internal static unsafe Icon InvertGreyscale(this Icon icon)
        {
            var iconReturn = icon;
            var iconInfo = new ICONINFO();
            if (GetIconInfo(icon.Handle, out iconInfo))
            {
                using (Bitmap bmpColor = Image.FromHbitmap(iconInfo.hbmColor))
                using (Bitmap bmpMask = Image.FromHbitmap(iconInfo.hbmMask))
                {
                    // The bitmap handles from GetIconInfo belong to the caller, so they are
                    // deleted once wrapped. The loop then uses only the Bitmap objects.
                    DeleteObject(iconInfo.hbmColor);
                    DeleteObject(iconInfo.hbmMask);
                    // The loop reads and writes each pixel as a 4-byte int, which only holds for a
                    // 32bpp colour bitmap.
                    if (Image.GetPixelFormatSize(bmpColor.PixelFormat) == 32)
                    {
                        Rectangle bounds = new Rectangle(0, 0, bmpColor.Width, bmpColor.Height);
                        BitmapData colorBmpData = bmpColor.LockBits(bounds, ImageLockMode.ReadWrite, bmpColor.PixelFormat);
                        // The indexing below reads the mask as one bit per pixel, with the most
                        // significant bit first.
                        BitmapData maskBmpData = bmpMask.LockBits(bounds, ImageLockMode.ReadOnly, bmpMask.PixelFormat);

                        byte* pixels = (byte*)colorBmpData.Scan0.ToPointer();
                        byte* mask = (byte*)maskBmpData.Scan0.ToPointer();
                        for (int yy = 0; yy <= (colorBmpData.Height - 1); yy++) // Lines
                        {
                            for (int xx = 0; xx <= (colorBmpData.Width - 1); xx++) // Pixels
                            {
                                // For example, with xx=10, yy=2 and a colour stride of 128, the
                                // colour offset is 2*128+40=296; the mask byte is 2*maskStride+1
                                // and the bit is 128>>2=32.
                                int xColor = (yy * colorBmpData.Stride) + (4 * xx);
                                int xMask = (yy * maskBmpData.Stride) + (xx >> 3);
                                byte PixelMask = (byte)(128 >> (xx & 7));

                                // A set mask bit sends the pixel to the magenta branch. A clear
                                // bit keeps it for inversion.
                                bool isMasked = (mask[xMask] & PixelMask) != 0;
                                if (!isMasked)
                                {
                                    // On little-endian memory, the BGRA bytes read as an int match
                                    // the ARGB int that Color.FromArgb expects. For example, an
                                    // opaque grey of 40,40,40 becomes 215,215,215 with its alpha
                                    // kept.
                                    Color curColor = Color.FromArgb(*((int*)&pixels[xColor]));
                                    // only operate on greyscale
                                    if (curColor.R == curColor.G && curColor.G == curColor.B)
                                    {
                                        *((int*)&pixels[xColor]) = Color.FromArgb(curColor.A, 255 - curColor.R, 255 - curColor.G, 255 - curColor.B).ToArgb();
                                    }
                                }
                                // ensure mask locations become transparent
                                else
                                {
                                    *((int*)&pixels[xColor]) = IconExtensions.s_magenta;
                                }
                            }
                        }
                        // Bits are unlocked before MakeTransparent, which works through the Bitmap
                        // object.
                        bmpColor.UnlockBits(colorBmpData);
                        bmpColor.MakeTransparent(Color.Magenta);

                        bmpMask.UnlockBits(maskBmpData);
                        // GetHicon creates a new native icon that Icon.FromHandle does not own, so
                        // it outlives bmpColor's disposal and needs the DestroyIcon extension to
                        // free it.
                        iconReturn = Icon.FromHandle(bmpColor.GetHicon());
                    }
                }
            }
            return iconReturn;
        }

        internal static void DestroyIcon(this System.Drawing.Icon icon)
        {
            // The Icon object still refers to this handle after the call.
            DestroyIcon(icon.Handle);
        }

        /// <summary>
        /// Serializes the icon with IconConverter, hashes the bytes with MD5 and writes each of the
        /// 16 digest bytes as two uppercase hex digits, for example 0x0A as "0A". The result is a
        /// 32-character string.
        /// </summary>
        internal static String GetHash(this Icon icon)
        {
            var hash = string.Empty;
            var iconConverter = new IconConverter();
            // get a byte array representing the icon image
            var bytes = (byte[])iconConverter.ConvertTo(icon, typeof(byte[]));
            // calculate the MD5 hash of the bytes
            using (var alg = new MD5CryptoServiceProvider())
            {
                byte[] hash_byte = alg.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash_byte)
                {
                    sb.Append(b.ToString("X2"));
                }
                hash = sb.ToString();
            }
            return hash;
        }
    }
}
