/*
 * Wraps the user32 entry points so that callers pass a WinForms control and the wrappers use its
 * Handle, which creates the native window if it does not exist yet. Style edits read the current
 * window long, clear the bits to remove, set the bits to add and write the result back.
 * Pointer-sized window-long writes choose the 64-bit or 32-bit export from IntPtr.Size. Scroll
 * state is read into a SCROLLINFO whose cbSize and fMask the caller fills in before the call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Forms
{
    /// <summary>
    /// The user32 calls, constants and structures that <see cref="SkinScrollWnd"/> uses to subclass
    /// the hosted control and read its scroll state.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// An instance handed to native code as a window procedure must stay referenced from
        /// managed code for as long as the window can call it, or the garbage collector may collect
        /// the delegate.
        /// </summary>
        internal delegate IntPtr WndProcDelegate(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        internal enum SystemMetric { SM_CXVSCROLL = 2, SM_CXBORDER = 5, SM_CXEDGE = 45 }

        /// <summary>
        /// The indexes are negative offsets and are passed to the window-long calls as plain ints.
        /// </summary>
        internal enum WindowLongFlags { GWL_WNDPROC = -4, GWL_STYLE = -16, GWL_EXSTYLE = -20 }

        internal enum WindowStyles
        {
            /// <summary>
            /// Style bits are combined with OR; ModifyStyle takes them as ints through a cast.
            /// </summary>
            WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000, WS_BORDER = 0x00800000,
            WS_VSCROLL = 0x00200000, WS_HSCROLL = 0x00100000
        }

        internal enum ControlStylesEx { WS_EX_CLIENTEDGE = 0x200 }

        internal enum WindowsMessages
        {
            WM_DESTROY = 0x0002, WM_ERASEBKGND = 0x0014, WM_NCCALCSIZE = 0x0083, WM_HSCROLL = 0x0114, WM_VSCROLL = 0x0115
        }

        internal enum ScrollBarType { SB_HORZ = 0, SB_VERT = 1 }

        /// <summary>Tree view message and extended style that turn on the native double buffering.</summary>
        internal const int TVM_SETEXTENDEDSTYLE = 0x112C;
        internal const int TVS_EX_DOUBLEBUFFER = 0x0004;

        /// <summary>
        /// SIF_ALL is 0x1 | 0x2 | 0x4 | 0x10 = 0x17, so one mask asks for the range, page, position
        /// and track position together.
        /// </summary>
        [Flags]
        internal enum SCROLLINFO_Mask : uint { SIF_RANGE = 0x1, SIF_PAGE = 0x2, SIF_POS = 0x4, SIF_TRACKPOS = 0x10, SIF_ALL = 0x17 }

        /// <summary>
        /// Sequential layout marshals the seven 4-byte fields in declared order, so cbSize must be
        /// set to Marshal.SizeOf of this struct, which is 28 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SCROLLINFO
        {
            public uint cbSize;
            public uint fMask;
            public int nMin;
            public int nMax;
            public uint nPage;
            public int nPos;
            public int nTrackPos;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int left, top, right, bottom;

            /// <summary>
            /// For example, left 2, top 3, right 12 and bottom 8 give X 2, Y 3, Width 10 and Height
            /// 5.
            /// </summary>
            public static explicit operator Rectangle(RECT rect)
            {
                return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NCCALCSIZE_PARAMS
        {
            /// <summary>
            /// ByValArray with SizeConst 3 lays the three rectangles inline (48 bytes) ahead of the
            /// pointer, matching the native layout of the WM_NCCALCSIZE parameter block.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public RECT[] rgrc;
            public IntPtr lppos;
        }

        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric metric);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int value);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int index, IntPtr value);

        /// <summary>
        /// A 32-bit user32 exports no SetWindowLongPtr, so the 32-bit path binds to SetWindowLong
        /// with pointer-sized arguments, which are 4 bytes in that process.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern IntPtr SetWindowLongPtr32(IntPtr hWnd, int index, IntPtr value);

        [DllImport("user32.dll")]
        internal static extern IntPtr CallWindowProc(IntPtr previous, IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int SetScrollPos(IntPtr hWnd, int bar, int pos, bool redraw);

        [DllImport("user32.dll")]
        private static extern bool GetScrollInfo(IntPtr hWnd, int bar, ref SCROLLINFO info);

        internal static int GetWindowLong(Control control, int index)
        {
            return GetWindowLong(control.Handle, index);
        }

        internal static IntPtr SetWindowLongPtr(Control control, int index, IntPtr value)
        {
            // An IntPtr.Size of 8 means a 64-bit process, where the full pointer-sized value has
            // to be written.
            return IntPtr.Size == 8 ? SetWindowLongPtr64(control.Handle, index, value) : SetWindowLongPtr32(control.Handle, index, value);
        }

        /// <summary>Removes the <paramref name="remove"/> style bits and adds the <paramref name="add"/> ones.</summary>
        internal static void ModifyStyle(Control control, int remove, int add)
        {
            Modify(control, (int)WindowLongFlags.GWL_STYLE, remove, add);
        }

        /// <summary>Removes the <paramref name="remove"/> extended style bits and adds the <paramref name="add"/> ones.</summary>
        internal static void ModifyStyleEx(Control control, int remove, int add)
        {
            Modify(control, (int)WindowLongFlags.GWL_EXSTYLE, remove, add);
        }

        private static void Modify(Control control, int index, int remove, int add)
        {
            // For example, with a style of 0x50A00000, removing WS_BORDER (0x00800000) and adding
            // WS_HSCROLL (0x00100000) gives 0x50200000 and then 0x50300000.
            int style = GetWindowLong(control.Handle, index);
            // Bits are removed before they are added, so a bit named in both remove and add ends
            // up set.
            SetWindowLong(control.Handle, index, (style & ~remove) | add);
        }

        internal static IntPtr SendMessage(Control control, int msg, int wParam, IntPtr lParam)
        {
            return SendMessage(control.Handle, msg, wParam, lParam);
        }

        internal static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
        {
            // The int is widened to IntPtr, so on 64-bit a negative wParam is sign-extended.
            return SendMessage(hWnd, msg, (IntPtr)wParam, lParam);
        }

        internal static int SetScrollPos(Control control, Orientation bar, int pos, bool redraw)
        {
            // Vertical maps to SB_VERT (1) and anything else to SB_HORZ (0).
            return SetScrollPos(control.Handle, bar == Orientation.Vertical ? (int)ScrollBarType.SB_VERT : (int)ScrollBarType.SB_HORZ, pos, redraw);
        }

        internal static bool GetScrollInfo(Control control, int bar, ref SCROLLINFO info)
        {
            // The bar is passed through as a raw int, so the caller casts a ScrollBarType value.
            return GetScrollInfo(control.Handle, bar, ref info);
        }
    }
}
