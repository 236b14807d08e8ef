/*
 * Turns a WPF window into a borderless, self-drawn window by setting its style and glass frame and
 * hooking its window procedure. The hook swallows WM_NCCALCSIZE and WM_NCPAINT so no standard
 * frame is computed or painted. It also fills WM_GETMINMAXINFO from the monitor work area, answers
 * WM_NCHITTEST with resize edges, and greys system-menu entries on WM_INITMENU. AddHwndHook stores
 * the HwndSource and handle, either at attach time or at SourceInitialized, and RemoveHwndHook and
 * HandleMaximize depend on them. Maximizing sizes the window explicitly to the monitor or to its
 * work area.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shell;
using Qualefen.UI.Native;
using Microsoft.Xaml.Behaviors;

namespace Qualefen.UI.Behaviors
{
    public class ModernWindowNonClientHitTestBehavior : Behavior<Window>
    {
        /// <summary>
        /// Passed to EnableMenuItem wherever a system-menu entry is greyed, as the counterpart of
        /// MF_ENABLED.
        /// </summary>
        private const uint MenuItemGrayed = 1;

        /// <summary>
        /// Set by AddHwndHook and used by RemoveHwndHook to unhook.
        /// </summary>
        private HwndSource m_hwndSource;
        /// <summary>
        /// Window handle captured in AddHwndHook and used by HandleMaximize to locate the monitor
        /// and reposition the window.
        /// </summary>
        private IntPtr m_hwnd;

        /// <summary>
        /// Defaults to false and is read in OnAttached, so the Loaded handler that applies it is
        /// registered only if it is already true at attach time.
        /// </summary>
        public static readonly DependencyProperty AutoSizeToContentProperty = DependencyProperty.Register(nameof(AutoSizeToContent), typeof(bool), typeof(ModernWindowNonClientHitTestBehavior), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true; for a ModernWindow OnAttached overwrites it from ResizeMode, while any
        /// other window keeps true and is switched to CanResizeWithGrip.
        /// </summary>
        public static readonly DependencyProperty ResizeWithGripProperty = DependencyProperty.Register(nameof(ResizeWithGrip), typeof(bool), typeof(ModernWindowNonClientHitTestBehavior), new PropertyMetadata(true));

        public bool AutoSizeToContent
        {
            get => (bool)GetValue(AutoSizeToContentProperty);
            set => SetValue(AutoSizeToContentProperty, value);
        }
        
        public bool ResizeWithGrip
        {
            get => (bool)GetValue(ResizeWithGripProperty);
            set => SetValue(ResizeWithGripProperty, value);
        }

        protected override void OnAttached()
        {
            // A non-null presentation source means the HWND already exists and SourceInitialized
            // has already fired, so the hook is added now instead of waiting for the event.
            if (PresentationSource.FromVisual(AssociatedObject) != null)
            {
                AddHwndHook();
            }
            else
            {
                AssociatedObject.SourceInitialized += AssociatedObject_SourceInitialized;
            }

            // Removes the standard caption and border so the hook and template can draw the frame.
            AssociatedObject.WindowStyle = WindowStyle.None;
            AssociatedObject.StateChanged += AssociatedObject_StateChanged;

            // A thickness of -1 asks WindowChrome to extend the glass frame over the whole window.
            AssociatedObject.SetValue(WindowChrome.GlassFrameThicknessProperty, new Thickness(-1));

            if (AssociatedObject is Controls.ModernWindow modernWindow)
            {
                AssociatedObject.Loaded += AssociatedObject_Loaded;
                // Maps ResizeMode to the caption buttons and grip; for example, NoResize hides
                // both maximize and minimize, and CanMinimize hides only maximize.
                switch (AssociatedObject.ResizeMode)
                {
                    case ResizeMode.NoResize:
                        modernWindow.IsMaxRestoreButtonVisible = false;
                        modernWindow.IsMinButtonVisible = false;
                        ResizeWithGrip = false;
                        break;
                    case ResizeMode.CanMinimize:
                        modernWindow.IsMaxRestoreButtonVisible = false;
                        ResizeWithGrip = false;
                        break;
                    case ResizeMode.CanResize:
                        ResizeWithGrip = false;
                        break;
                    case ResizeMode.CanResizeWithGrip:
                        ResizeWithGrip = true;
                        break;
                }
            }

            // For a ModernWindow this is true only when ResizeMode was already CanResizeWithGrip;
            // for other windows the default true changes the mode.
            if (ResizeWithGrip)
                AssociatedObject.ResizeMode = ResizeMode.CanResizeWithGrip;

            if (AutoSizeToContent)
            {
                AssociatedObject.Loaded += (s, e) =>
                {
                    // Height is applied first, then the final mode; AutoSizeToContent is read
                    // again here, so clearing it before Loaded ends in Manual.
                    AssociatedObject.SizeToContent = SizeToContent.Height;
                    AssociatedObject.SizeToContent = AutoSizeToContent ? SizeToContent.WidthAndHeight : SizeToContent.Manual;
                };
            }

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // RemoveHwndHook also drops the SourceInitialized subscription in case the hook was
            // never added.
            RemoveHwndHook();

            if (AssociatedObject != null)
            {
                AssociatedObject.StateChanged -= AssociatedObject_StateChanged;
                AssociatedObject.Loaded -= AssociatedObject_Loaded;
            }

            base.OnDetaching();
        }

        /// <summary>
        /// Making PART_TitleBar hit-test visible inside the chrome lets its buttons and content
        /// receive mouse input instead of being treated as caption.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject is Controls.ModernWindow modernWindow)
            {
                var titlebar = modernWindow.GetPart<Grid>("PART_TitleBar");
                titlebar.SetValue(WindowChrome.IsHitTestVisibleInChromeProperty, true);
            }
        }

        private void AssociatedObject_SourceInitialized(object sender, EventArgs e)
        {
            AddHwndHook();
        }

        /// <summary>
        /// Only maximizing is handled here; other state changes keep the default sizing.
        /// </summary>
        private void AssociatedObject_StateChanged(object sender, EventArgs e)
        {
            if (AssociatedObject.WindowState == WindowState.Maximized)
            {
                HandleMaximize();
            }
        }

        /// <summary>
        /// If the source is not an HwndSource no hook is added, but the handle is still read for
        /// HandleMaximize.
        /// </summary>
        private void AddHwndHook()
        {
            m_hwndSource = PresentationSource.FromVisual(AssociatedObject) as HwndSource;
            m_hwndSource?.AddHook(HwndHook);
            m_hwnd = new WindowInteropHelper(AssociatedObject).Handle;
        }

        /// <summary>
        /// Removing the SourceInitialized handler is harmless when it was never added.
        /// </summary>
        private void RemoveHwndHook()
        {
            AssociatedObject.SourceInitialized -= AssociatedObject_SourceInitialized;
            m_hwndSource.RemoveHook(HwndHook);
        }

        /// <summary>
        /// Setting handled to true stops WPF's default processing and makes lRet the message
        /// result; cases that leave handled false only observe or adjust the message.
        /// </summary>
        private IntPtr HwndHook(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var lRet = IntPtr.Zero;

            switch (message)
            {
                // Returning 0 while handled makes the client area cover the whole window
                // rectangle, so no standard non-client frame remains.
                case (int)WindowMessage.WM_NCCALCSIZE:
                    handled = true;
                    break;

                // Suppresses painting of the non-client frame.
                case (int)WindowMessage.WM_NCPAINT:
                    handled = true;
                    break;
                case (int)WindowMessage.WM_NCACTIVATE:
                    // With lParam -1 DefWindowProc still processes activation but does not repaint
                    // the non-client area; its result is returned to the system.
                    lRet = UnsafeNativeMethods.DefWindowProc(hWnd, message, wParam, new IntPtr(-1));
                    handled = true;
                    break;
                case (int)WindowMessage.WM_GETMINMAXINFO:
                    // The MINMAXINFO in lParam is rewritten in place, and handled stays false so
                    // WPF still sees the adjusted values.
                    WmGetMinMaxInfo(hWnd, lParam);
                    handled = false;
                    break;
                case (int)WindowMessage.WM_NCHITTEST:
                    // ProcessNcHitTest sets handled only when it finds a resize edge.
                    lRet = ProcessNcHitTest(lParam, ref handled);
                    break;
                case (int)WindowMessage.WM_INITMENU:
                    // handled is left as passed in, so normal menu processing continues after the
                    // items are enabled or greyed.
                    ProcessInitMenu(hWnd);
                    break;
                default:
                    handled = false;
                    break;
            }

            return lRet;
        }

        /// <summary>
        /// Returns a HitTest code for a resize border, or zero with handled unchanged so
        /// WindowChrome decides everything else. Windows that cannot resize or are maximized get no
        /// edges.
        /// </summary>
        private IntPtr ProcessNcHitTest(IntPtr lParam, ref bool handled)
        {
            var lRet = IntPtr.Zero;
            var currentResizeMode = AssociatedObject.ResizeMode;

            if (currentResizeMode != ResizeMode.CanMinimize && currentResizeMode != ResizeMode.NoResize
                && AssociatedObject.WindowState != WindowState.Maximized)
            {
                // lParam packs screen coordinates; PointFromScreen converts them to
                // window-relative units.
                var mousePoint = new Point(UnsafeNativeMethods.GET_X_LPARAM(lParam), UnsafeNativeMethods.GET_Y_LPARAM(lParam));

                var point = AssociatedObject.PointFromScreen(mousePoint);
                var windowSize = AssociatedObject.RenderSize;

                // Border band is 6 units wide; a non-ModernWindow assumes a 30-unit title bar.
                var topThicknessValue = 6;
                var titlebarHeight = AssociatedObject is Controls.ModernWindow modernWindow ? modernWindow.TitleBarHeight : 30;

                // Caption interior, inset by the band; for an 800-wide window with a 30 title bar
                // this is (6,6,788,24), and points inside it skip the edge checks.
                var topRect = new Rect(topThicknessValue, topThicknessValue,
                    windowSize.Width - topThicknessValue * 2, titlebarHeight - topThicknessValue);
                // Remaining interior below the caption; for 800×600 it is (6,30,788,564), and
                // points there stay at zero.
                var bottomRect = new Rect(topThicknessValue, topThicknessValue + topRect.Height,
                    windowSize.Width - topThicknessValue * 2, windowSize.Height - topThicknessValue * 2 - topRect.Height);
                if (!topRect.Contains(point))
                {
                    var windowHeight = (int)windowSize.Height;
                    var windowWidth = (int)windowSize.Width;
                    // Top Left Corner
                    var topLeftCorner = new Rect(0, 0, topThicknessValue, topThicknessValue);
                    // Top
                    var topSide = new Rect(topThicknessValue, 0, windowWidth - topThicknessValue * 2, topThicknessValue);
                    // Top Right Corner
                    var topRightCorner = new Rect(windowWidth - topThicknessValue, 0, topThicknessValue, topThicknessValue);
                    // Left
                    var leftSide = new Rect(0, topThicknessValue, topThicknessValue, windowHeight - topThicknessValue * 2);
                    // Right
                    var rightSide = new Rect(windowWidth - topThicknessValue, topThicknessValue, topThicknessValue, windowHeight - topThicknessValue - 15);
                    // Bottom Left Corner
                    var bottomLeftCorner = new Rect(0, windowHeight - topThicknessValue, topThicknessValue, topThicknessValue);
                    // Bottom
                    var bottomSide = new Rect(topThicknessValue, windowHeight - topThicknessValue, windowWidth - topThicknessValue - 15,
                        topThicknessValue);
                    // Bottom Right Corner
                    var bottomRightCorner = new Rect(windowWidth - 15, windowHeight - 15, 15, 15);
                    // First match wins, so corners are tested before the sides they touch.
                    if (topLeftCorner.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTTOPLEFT);
                    else if (topSide.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTTOP);
                    else if (topRightCorner.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTTOPRIGHT);
                    else if (leftSide.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTLEFT);
                    else if (rightSide.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTRIGHT);
                    else if (bottomLeftCorner.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTBOTTOMLEFT);
                    else if (bottomSide.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTBOTTOM);
                    else if (bottomRightCorner.Contains(point))
                        lRet = new IntPtr((int)HitTest.HTBOTTOMRIGHT);
                    else if (bottomRect.Contains(point))
                        lRet = IntPtr.Zero;

                    // Only an edge hit is claimed; zero falls through to default handling.
                    if (lRet != IntPtr.Zero)
                        handled = true;
                }
            }
            return lRet;
        }

        /// <summary>
        /// Greys or enables system-menu entries to match the ModernWindow's buttons and state;
        /// other windows are left untouched.
        /// </summary>
        private void ProcessInitMenu(IntPtr hWnd)
        {
            if (AssociatedObject is Controls.ModernWindow modernWindow)
            {
                if (!modernWindow.IsMaxRestoreButtonVisible)
                {
                    // Hidden maximize button greys Maximize regardless of state.
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_MAXIMIZE, MenuItemGrayed);
                }
                else if (modernWindow.WindowState == WindowState.Maximized)
                {
                    // When maximized, Maximize and Move are greyed and Restore enabled; the branch
                    // below reverses this for the normal state.
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_MAXIMIZE, MenuItemGrayed);
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_RESTORE, (uint)SystemMenuItemFlag.MF_ENABLED);
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_MOVE, MenuItemGrayed);
                }
                else
                {
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_MAXIMIZE, (uint)SystemMenuItemFlag.MF_ENABLED);
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_RESTORE, MenuItemGrayed);
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_MOVE, (uint)SystemMenuItemFlag.MF_ENABLED);
                }

                if (!modernWindow.IsMinButtonVisible)
                {
                    // Hidden minimize button greys Minimize; otherwise it keeps its current state.
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_MINIMIZE, MenuItemGrayed);
                }

                if (AssociatedObject.ResizeMode == ResizeMode.NoResize || modernWindow.WindowState == WindowState.Maximized)
                {
                    // Size is greyed for fixed-size or maximized windows.
                    UnsafeNativeMethods.EnableMenuItem(UnsafeNativeMethods.GetSystemMenu(hWnd, false), (uint)SystemMenuItem.SC_SIZE, MenuItemGrayed);
                }
            }
        }

        /// <summary>
        /// Places the window over the nearest monitor; for example, a work area of (0,0,1920,1040)
        /// gives x 0, y 0, cx 1920, cy 1040.
        /// </summary>
        private void HandleMaximize()
        {
            var monitor = UnsafeNativeMethods.MonitorFromWindow(m_hwnd, (int)MonitorOptions.MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MONITORINFO();
                UnsafeNativeMethods.GetMonitorInfo(monitor, monitorInfo);
                int x, y, cx, cy;

                if (AssociatedObject is Controls.ModernWindow modernWindow && modernWindow.IgnoreTaskbarOnMaximize)
                {
                    // IgnoreTaskbarOnMaximize uses the full monitor rectangle, covering the
                    // taskbar.
                    x = monitorInfo.rcMonitor.Left;
                    y = monitorInfo.rcMonitor.Top;
                    cx = Math.Abs(monitorInfo.rcMonitor.Right - x);
                    cy = Math.Abs(monitorInfo.rcMonitor.Bottom - y);
                }
                else
                {
                    x = monitorInfo.rcWork.Left;
                    y = monitorInfo.rcWork.Top;
                    cx = Math.Abs(monitorInfo.rcWork.Right - x);
                    cy = Math.Abs(monitorInfo.rcWork.Bottom - y);
                }

                // HWND_NOTOPMOST and SWP_SHOWWINDOW keep the window out of the topmost band and
                // visible.
                UnsafeNativeMethods.SetWindowPos(m_hwnd, new IntPtr((int)SpecialWindowHandles.HWND_NOTOPMOST), x, y,
                    cx, cy, (uint)SetWindowPosFlags.SWP_SHOWWINDOW);
            }
        }

        /// <summary>
        /// Reads the MINMAXINFO from lParam, adjusts it and writes it back, so the changes reach
        /// the system.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var minMaxInfo = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            var monitor = UnsafeNativeMethods.MonitorFromWindow(hwnd, (int)MonitorOptions.MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MONITORINFO();
                UnsafeNativeMethods.GetMonitorInfo(monitor, monitorInfo);
                var rcWorkArea = monitorInfo.rcWork;
                var rcMonitorArea = monitorInfo.rcMonitor;
                // Positions are relative to the monitor; with monitor (0,0,1920,1080) and a
                // 40-high top taskbar, work area (0,40,1920,1080) gives position (0,40) and size
                // (1920,1040).
                minMaxInfo.ptMaxPosition.X = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                minMaxInfo.ptMaxPosition.Y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                minMaxInfo.ptMaxSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                minMaxInfo.ptMaxSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
                // Only a ModernWindow that respects the taskbar gets its track size clamped and
                // the auto-hide adjustment; other windows keep the work-area values above.
                if (AssociatedObject is Controls.ModernWindow modernWindow && !modernWindow.IgnoreTaskbarOnMaximize)
                {
                    minMaxInfo.ptMaxTrackSize.X = minMaxInfo.ptMaxSize.X;
                    minMaxInfo.ptMaxTrackSize.Y = minMaxInfo.ptMaxSize.Y;

                    minMaxInfo = AdjustWorkingAreaForAutoHide(monitor, minMaxInfo);
                }
            }

            // true frees the old content before the structure is copied back into lParam.
            Marshal.StructureToPtr(minMaxInfo, lParam, true);
        }

        /// <summary>
        /// When the taskbar is on the same monitor and set to auto-hide, shrinks the maximized area
        /// by 2 pixels on the taskbar's side, keeping that strip outside the window.
        /// </summary>
        private static MINMAXINFO AdjustWorkingAreaForAutoHide(IntPtr monitorContainingApplication, MINMAXINFO minMaxInfo)
        {
            // Get the hwnd of the taskbar.
            var hwnd = UnsafeNativeMethods.FindWindow("Shell_TrayWnd", null);
            // The taskbar window is found by its shell window class.
            var monitorWithTaskbarOnIt = UnsafeNativeMethods.MonitorFromWindow(hwnd, (int)MonitorOptions.MONITOR_DEFAULTTONEAREST);

            if (monitorContainingApplication.Equals(monitorWithTaskbarOnIt))
            {
                // Get the taskbar state
                var appbarData = new APPBARDATA
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA)),
                    hWnd = hwnd
                };

                // ABM_GETTASKBARPOS fills appbarData.rc with the taskbar rectangle.
                UnsafeNativeMethods.SHAppBarMessage((uint)AppBarMessages.GetTaskBarPosition, ref appbarData);
                var taskbarLocation = GetTaskbarLocation(appbarData.rc);

                // The GetState result is a flag set, so auto-hide is tested with HasFlag.
                var abState = (ABState)UnsafeNativeMethods.SHAppBarMessage((uint)AppBarMessages.GetState, ref appbarData).ToUInt32();
                if (abState.HasFlag(ABState.ABS_AUTOHIDE))
                {
                    switch (taskbarLocation)
                    {
                        case TaskBarLocation.Left:
                            // Left and Top move the origin and shrink the size; Right and Bottom
                            // only shrink.
                            minMaxInfo.ptMaxPosition.X += 2;
                            minMaxInfo.ptMaxTrackSize.X -= 2;
                            minMaxInfo.ptMaxSize.X -= 2;
                            break;
                        case TaskBarLocation.Right:
                            minMaxInfo.ptMaxSize.X -= 2;
                            minMaxInfo.ptMaxTrackSize.X -= 2;
                            break;
                        case TaskBarLocation.Top:
                            minMaxInfo.ptMaxPosition.Y += 2;
                            minMaxInfo.ptMaxTrackSize.Y -= 2;
                            minMaxInfo.ptMaxSize.Y -= 2;
                            break;
                        case TaskBarLocation.Bottom:
                            minMaxInfo.ptMaxSize.Y -= 2;
                            minMaxInfo.ptMaxTrackSize.Y -= 2;
                            break;
                        default:
                            return minMaxInfo;
                    }
                }
            }

            return minMaxInfo;
        }

        /// <summary>
        /// Classifies the taskbar side from its rectangle, for example (0,0,48,1080) is Left,
        /// (0,0,1920,40) is Top, (0,1040,1920,1080) is Bottom and (1872,0,1920,1080) is Right. A
        /// rectangle with Top equal to Left and Bottom equal to Right also ends as Right.
        /// </summary>
        private static TaskBarLocation GetTaskbarLocation(RECT rc)
        {
            TaskBarLocation taskBarLocation;

            if ((rc.Top == rc.Left) && (rc.Bottom > rc.Right))
            {
                taskBarLocation = TaskBarLocation.Left;
            }
            else if ((rc.Top == rc.Left) && (rc.Bottom < rc.Right))
            {
                taskBarLocation = TaskBarLocation.Top;
            }
            else if (rc.Top > rc.Left)
            {
                taskBarLocation = TaskBarLocation.Bottom;
            }
            else
            {
                taskBarLocation = TaskBarLocation.Right;
            }

            return taskBarLocation;
        }
    }
}
