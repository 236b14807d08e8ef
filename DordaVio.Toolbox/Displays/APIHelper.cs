/*
 * Classifies a GDI device context handle as screen, printer or metafile output using gdi32 queries
 * for object type and device capabilities. GetGraphicsDrawMode combines the lower-level queries,
 * checking object type before technology and raster capabilities. Rect gives GetClipBox a four-int
 * rectangle to fill and converts implicitly to and from System.Drawing.Rectangle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Displays
{
    public static class APIHelper
	{
        /// <summary>
        /// Field order Left, Top, Right, Bottom matters: GetClipBox fills this struct directly
        /// through its out parameter, so reordering or adding fields changes what the native call
        /// writes into.
        /// </summary>
        [Serializable]
        public struct Rect
        {
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public Rect(int left, int top, int right, int bottom)
			{
				Left = left;
				Top = top;
				Right = right;
				Bottom = bottom;
			}

			/// <summary>
			/// Derived from the edges rather than stored; for example Rect(10, 20, 110, 70) gives
			/// Height 50, Width 100, Size 100x50 and Location (10, 20).
			/// </summary>
			public int Height => Bottom - Top;

            public int Width => Right - Left;
            public Size Size => new Size(Width, Height);
            public Point Location => new Point(Left, Top);

            public Rectangle ToRectangle()
            {
				return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }

			public static Rect FromRectangle(Rectangle rectangle)
			{
				return new Rect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
			}

			public override int GetHashCode()
			{
				// Each shift pair adds up to 32 bits (13/19, 26/6, 7/25), so for non-negative
				// values each term is a 32-bit rotation; for negative values the arithmetic right
				// shift fills with sign bits instead.
				return Left ^ ((Top << 13) | (Top >> 0x13)) ^ ((Width << 0x1a) | (Width >> 6)) ^ ((Height << 7) | (Height >> 0x19));
			}

			/// <summary>
			/// Both conversions go through left, top, right and bottom, so a round trip from Rect
			/// to Rectangle and back keeps all four edges.
			/// </summary>
			public static implicit operator Rectangle(Rect rect)
			{
				return rect.ToRectangle();
			}

			public static implicit operator Rect(Rectangle rect)
			{
				return FromRectangle(rect);
			}
		}
        /// <summary>
        /// Index codes passed as the second argument to GetDeviceCaps.
        /// </summary>
        private enum DeviceCapsType
        {
            Technology = 2,
            RasterCaps = 38
        }
        public enum DeviceCapsTechnologyInfo
        {
            Display = 1,
            Printer = 2,
            Metafile = 5
        }
        private enum DeviceCapsRasterInfo
        {
            BitBlt = 1
        }
        private enum DrawingObjectType : uint
        {
            MetaDC = 4,
            Metafile = 9,
            EnhancedMetaDC = 12,
            EnhancedMetafile = 13
        }
        public enum GraphicsDrawMode
        {
            Screen,
            Metafile,
            Printer
        }

		[DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		private static extern int GetDeviceCaps(IntPtr handle, int index);
		[DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		private static extern uint GetObjectType(IntPtr handle);
		[DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		private static extern int GetClipBox(IntPtr handle, out Rect rectangle);

		public static DeviceCapsTechnologyInfo GetDeviceCapsTechnologyInfo(IntPtr handle)
		{
			return ((DeviceCapsTechnologyInfo)GetDeviceCaps(handle, (int)DeviceCapsType.Technology));
		}
		/// <summary>
		/// True only when the BitBlt bit is set in the raster capability flags; other bits are
		/// ignored.
		/// </summary>
		public static bool IsRasterBitBltCapable(IntPtr handle)
		{
			int mask = (int)DeviceCapsRasterInfo.BitBlt;
			return ((GetDeviceCaps(handle, (int)DeviceCapsType.RasterCaps) & mask) == mask);
		}
		public static bool IsMetafileDrawingObject(IntPtr handle)
		{
			bool retVal = false;
			// Any object type code not listed here leaves the result false.
			switch (GetObjectType(handle))
			{
				case (uint)DrawingObjectType.MetaDC:
				case (uint)DrawingObjectType.Metafile:
				case (uint)DrawingObjectType.EnhancedMetaDC:
				case (uint)DrawingObjectType.EnhancedMetafile:
					retVal = true;
					break;
			}
			return retVal;
		}
		public static Rectangle GetClipBox(IntPtr handle)
		{
			Rect rect;
			GetClipBox(handle, out rect);
			return rect.ToRectangle();
		}
		public static GraphicsDrawMode GetGraphicsDrawMode(IntPtr handle)
		{
			GraphicsDrawMode mode = GraphicsDrawMode.Screen;
			// The object type is checked first, so a metafile handle is reported as Metafile
			// before its device capabilities are read.
			if (IsMetafileDrawingObject(handle))
				mode = GraphicsDrawMode.Metafile;
			else
			{
				DeviceCapsTechnologyInfo info = GetDeviceCapsTechnologyInfo(handle);
				if (info == DeviceCapsTechnologyInfo.Printer)
					mode = GraphicsDrawMode.Printer;
				else if (info == DeviceCapsTechnologyInfo.Metafile)
					mode = GraphicsDrawMode.Metafile;
				else if (info == DeviceCapsTechnologyInfo.Display)
				{
					// A display without BitBlt counts as Metafile; any other technology value
					// throws rather than defaulting to Screen.
					if (IsRasterBitBltCapable(handle))
						mode = GraphicsDrawMode.Screen;
					else
						mode = GraphicsDrawMode.Metafile;
				}
				else
					throw new Exception("Draw mode is unresolved");
			}
			return mode;
		}
	}
}
