using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// A message box owned by a window known only by its handle (the host's), as plug-ins get it.
    /// The WPF button, image and result values are those of the Windows message box.
    /// </summary>
    internal static class WindowHandleMessageBox
    {
        public static MessageBoxResult Show(IntPtr owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            return (MessageBoxResult)NativeMethods.MessageBox(owner, text, caption, (uint)button | (uint)icon);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);
        }
    }
}
