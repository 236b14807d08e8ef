using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// How the host shows a display: in a Windows Forms pane or in a WPF pane.
/// </summary>
internal enum PaneType
{
    Win32,
    Wpf
}

internal partial class DotNetControlTypeLibrary
{
    /// <summary>
    /// Scans the Controls and Export folders beside the program once, on the first read of a list.
    /// </summary>
    private static void FindControlsIfDirty()
    {
        if (s_controlsDirty)
        {
            s_controlsDirty = false;
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            FindControls(Path.Combine(baseDirectory, s_controlsSubDirectoryName));
            FindControls(Path.Combine(baseDirectory, s_exportSubDirectoryName));
        }
    }

    /// <summary>
    /// Whether the type is a WPF control; where WPF is missing (Mono) no type is.
    /// </summary>
    private static bool IsWpfControl(Type type)
    {
        try
        {
            return IsWpfControlType(type);
        }
        catch (FileNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Kept apart and not inlined, so only this method names a WPF type and a missing WPF
    /// assembly fails this call alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsWpfControlType(Type type)
    {
        return typeof(System.Windows.Controls.Control).IsAssignableFrom(type);
    }

    public partial class DisplayTypeDescription
    {
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Frees the toolbox bitmap's GDI handle.
        /// </summary>
        private void DisposeUnmanaged()
        {
            if (BitmapHandle != null)
            {
                DeleteObject((IntPtr)BitmapHandle);
                BitmapHandle = null;
            }
        }
    }
}
