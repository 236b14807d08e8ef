/*
 * Saves and restores a window's position, size and show state through the Win32 GetWindowPlacement
 * and SetWindowPlacement calls. The placement is stored as an XML string that XmlSerializer writes
 * from WINDOWPLACEMENT. GetPlacement reads the native placement and serializes it. SetPlacement
 * deserializes the string, fixes Length, Flags and a minimized state, then applies it. The Window
 * overloads take the handle from WindowInteropHelper, so the window's handle must already exist,
 * as it does in Loaded and Closing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Usage:
/// 
/// public MainWindow() {
///     InitializeComponent();
///     Loaded += MainWindow_Loaded;
///     Closing += MainWindow_Closing;
/// }
/// 
/// private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
///     this.SetPlacement(Settings.Default.DefaultWindowPlacement);
/// }
/// 
/// private void MainWindow_Closing(object sender, CancelEventArgs e) { 
///     Settings.Default.DefaultWindowPlacement = this.GetPlacement(); 
/// }
/// </summary>
public static class WindowPlacement
{
    // RECT structure required by WINDOWPLACEMENT structure
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        /// <summary>
        /// Sequential layout with public fields lets the struct marshal to the native RECT and also
        /// be written by XmlSerializer.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    // POINT structure required by WINDOWPLACEMENT structure
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    // WINDOWPLACEMENT stores the position, size, and state of a window
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// The native call expects Length to hold the struct's size; SetPlacement overwrites it
        /// before applying.
        /// </summary>
        public int Length;
        public int Flags;
        public int ShowCmd;
        public POINT MinPosition;
        public POINT MaxPosition;
        public RECT NormalPosition;
    }

    // P/Invoke declarations
    private static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        
        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
    }

    // Constants
    private const int SW_SHOWNORMAL = 1;
    /// <summary>
    /// Show-state values passed through ShowCmd.
    /// </summary>
    private const int SW_SHOWMINIMIZED = 2;

    public static void SetPlacement(IntPtr windowHandle, string placementXml)
    {
        // A null or empty string means no saved placement, so the window keeps its default
        // position.
        if (string.IsNullOrEmpty(placementXml))
            return;

        WINDOWPLACEMENT placement;
        byte[] xmlBytes = encoding.GetBytes(placementXml);

        // Only InvalidOperationException, which XmlSerializer raises for malformed input, is
        // swallowed; other exceptions propagate.
        try
        {
            using (var memoryStream = new MemoryStream(xmlBytes))
            {
                placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
            }

            // Length is set from the marshaled size and Flags cleared, whatever the stored XML
            // held.
            placement.Length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.Flags = 0;
            // A window saved while minimized reopens normal. For example ShowCmd 2 becomes 1,
            // while other states such as maximized are kept.
            placement.ShowCmd = (placement.ShowCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.ShowCmd);
            // The success result is ignored, so a rejected placement fails silently.
            NativeMethods.SetWindowPlacement(windowHandle, ref placement);
        }
        catch (InvalidOperationException)
        {
            // Parsing placement XML failed. Fail silently.
        }
    }

    public static string GetPlacement(IntPtr windowHandle)
    {
        WINDOWPLACEMENT placement;
        // The return value is ignored; the struct is serialized as filled.
        NativeMethods.GetWindowPlacement(windowHandle, out placement);

        using (var memoryStream = new MemoryStream())
        {
            using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
            {
                serializer.Serialize(xmlTextWriter, placement);
                byte[] xmlBytes = memoryStream.ToArray();
                // The string is decoded with the same UTF-8 encoder that SetPlacement uses to turn
                // it back into bytes.
                return encoding.GetString(xmlBytes);
            }
        }
    }

    public static void SetPlacement(this Window window, string placementXml)
    {
        SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
    }

    public static string GetPlacement(this Window window)
    {
        return GetPlacement(new WindowInteropHelper(window).Handle);
    }

    /// <summary>
    /// Both are shared by every call; the serializer is built once for WINDOWPLACEMENT.
    /// </summary>
    private static Encoding encoding = new UTF8Encoding();
    private static XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
}
