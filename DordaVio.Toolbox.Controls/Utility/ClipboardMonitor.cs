/*
 * Turns clipboard changes into the Update event for one WPF window. The constructor creates the
 * window's native handle, hooks its window procedure, and then registers that handle as a
 * clipboard listener. Dispose reverses both steps and clears the source, so a second call does
 * nothing. Update is raised from inside the window's message processing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Raises <see cref="Update"/> whenever the clipboard's contents change, for as long as the
    /// given window lives (so that Paste commands can follow what the clipboard holds).
    /// </summary>
    public sealed class ClipboardMonitor : IDisposable
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;

        private HwndSource m_source;

        public ClipboardMonitor(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            // EnsureHandle creates the native window if it has not been shown yet, so listening
            // can start before the window appears.
            IntPtr handle = new WindowInteropHelper(window).EnsureHandle();
            m_source = HwndSource.FromHwnd(handle);
            m_source.AddHook(WndProc);
            NativeMethods.AddClipboardFormatListener(handle);
        }

        public event EventHandler Update;

        public void Dispose()
        {
            if (m_source != null)
            {
                NativeMethods.RemoveClipboardFormatListener(m_source.Handle);
                m_source.RemoveHook(WndProc);
                m_source = null;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                Update?.Invoke(this, EventArgs.Empty);
            }
            // Leaving handled false and returning zero lets WPF and any other hooks still process
            // the message.
            return IntPtr.Zero;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool AddClipboardFormatListener(IntPtr hwnd);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
        }
    }
}
