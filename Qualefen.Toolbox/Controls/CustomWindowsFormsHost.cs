/*
 * Hosts a WinForms control inside WPF and routes keyboard and right-click input around WPF's own
 * handling. The host listens to every message on the thread before dispatch and acts only while it
 * has WPF focus. Arrow, Home and End key-downs are left unhandled there, so they reach the hosted
 * control, while the preview key handler stops WPF routing from acting on them. Right-clicks and
 * context-menu requests open the menu of the element in ContextMenuProvider. The hosted control's
 * mouse enter and leave events track whether the pointer is over it, which decides where the menu
 * appears.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using WinFormsHost = System.Windows.Forms.Integration.WindowsFormsHost;

namespace Qualefen.Toolbox.Controls
{
    public class CustomWindowsFormsHost : WinFormsHost
    {
        /// <summary>
        /// Win32 message identifiers compared against MSG.message in the thread preprocess handler.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_CONTEXTMENU = 0x007B;

        /// <summary>
        /// Win32 virtual-key codes, which WM_KEYDOWN and WM_SYSKEYDOWN carry in wParam; they match
        /// the WPF keys filtered in OnPreviewKeyDown.
        /// </summary>
        private const int VK_END = 0x23;
        private const int VK_HOME = 0x24;
        private const int VK_LEFT = 0x25;
        private const int VK_UP = 0x26;
        private const int VK_RIGHT = 0x27;
        private const int VK_DOWN = 0x28;

        private bool m_isDisposed;
        /// <summary>
        /// Set by the hosted control's MouseEnter and MouseLeave, so it stays false until the
        /// pointer has entered the current child.
        /// </summary>
        private bool m_isMouseOver;
        /// <summary>
        /// Holds the child whose mouse events are subscribed, so that a later child change or
        /// Dispose can unsubscribe from that same control.
        /// </summary>
        private Control m_child;

        public CustomWindowsFormsHost()
        {
            // ThreadPreprocessMessage is static and thread-wide, so every instance sees every
            // message on the thread and the event keeps this instance referenced until Dispose
            // removes the handler.
            ComponentDispatcher.ThreadPreprocessMessage += new ThreadMessageEventHandler(ComponentDispatcher_ThreadPreprocessMessage);
            ChildChanged += new EventHandler<ChildChangedEventArgs>(CustomWindowsFormsHost_ChildChanged);
        }

        protected override void Dispose(bool disposing)
        {
            // The flag stops a second Dispose call from removing the handlers again; with
            // disposing false only the base class runs.
            if (disposing && !m_isDisposed)
            {
                m_isDisposed = true;
                ChildChanged -= new EventHandler<ChildChangedEventArgs>(CustomWindowsFormsHost_ChildChanged);
                ComponentDispatcher.ThreadPreprocessMessage -= new ThreadMessageEventHandler(ComponentDispatcher_ThreadPreprocessMessage);
                if (m_child != null)
                {
                    m_child.MouseEnter -= new EventHandler(m_child_MouseEnter);
                    m_child.MouseLeave -= new EventHandler(m_child_MouseLeave);
                    m_child = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default null, in which case ShowContextMenu opens nothing.
        /// </summary>
        public static readonly DependencyProperty ContextMenuProviderProperty =
            DependencyProperty.Register("ContextMenuProvider",
                                         typeof(FrameworkElement),
                                         typeof(CustomWindowsFormsHost),
                                         new UIPropertyMetadata(null));

        public FrameworkElement ContextMenuProvider
        {
            get { return (FrameworkElement)GetValue(ContextMenuProviderProperty); }
            set { SetValue(ContextMenuProviderProperty, value); }
        }

        private void CustomWindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {
            // Unhooks the previous child before taking the new one; Child may be null, which
            // leaves no control subscribed.
            if (m_child != null)
            {
                m_child.MouseEnter -= new EventHandler(m_child_MouseEnter);
                m_child.MouseLeave -= new EventHandler(m_child_MouseLeave);
            }
            m_child = Child;
            if (m_child != null)
            {
                m_child.MouseEnter += new EventHandler(m_child_MouseEnter);
                m_child.MouseLeave += new EventHandler(m_child_MouseLeave);
            }
        }

        private void m_child_MouseLeave(object sender, EventArgs e)
        {
            m_isMouseOver = false;
        }

        private void m_child_MouseEnter(object sender, EventArgs e)
        {
            m_isMouseOver = true;
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Only the Once and None modes are affected; in other modes WPF directional navigation
            // still sees these keys.
            switch (KeyboardNavigation.GetDirectionalNavigation(this))
            {
                case KeyboardNavigationMode.Once:
                case KeyboardNavigationMode.None:
                    switch (e.Key)
                    {
                        case Key.End:
                        case Key.Home:
                        case Key.Left:
                        case Key.Up:
                        case Key.Right:
                        case Key.Down:
                            // Marking the event handled keeps later WPF handlers of this key from
                            // acting on it, for example from moving focus.
                            e.Handled = true;
                            break;
                    }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        private void ComponentDispatcher_ThreadPreprocessMessage(ref MSG msg, ref bool handled)
        {
            // Each instance gets messages meant for any window on the thread, so it acts only
            // while it has WPF focus.
            if (IsFocused)
            {
                int msgID = msg.message;
                switch (msgID)
                {
                    case WM_KEYDOWN:
                    case WM_SYSKEYDOWN:
                        switch (KeyboardNavigation.GetDirectionalNavigation(this))
                        {
                            case KeyboardNavigationMode.Once:
                            case KeyboardNavigationMode.None:
                                // For key-down messages wParam holds the virtual-key code, so
                                // VK_LEFT (0x25) here corresponds to Key.Left above.
                                switch ((int)msg.wParam)
                                {
                                    case VK_END:
                                    case VK_HOME:
                                    case VK_LEFT:
                                    case VK_UP:
                                    case VK_RIGHT:
                                    case VK_DOWN:
                                        // Leaves the message unhandled so normal dispatch still
                                        // delivers the key to the hosted control.
                                        handled = false;
                                        break;
                                }
                                break;
                        }
                        break;
                    case WM_RBUTTONDOWN:
                        // A right-click counts only when the pointer is over the hosted control;
                        // marking it handled keeps the click from reaching that control.
                        if (m_isMouseOver)
                        {
                            ShowContextMenu(PlacementMode.MousePoint);
                            handled = true;
                        }
                        break;
                    case WM_CONTEXTMENU:
                        // A context-menu request with the pointer outside the hosted control, such
                        // as one from the keyboard, centres the menu on the host instead of the
                        // pointer.
                        ShowContextMenu(m_isMouseOver ? PlacementMode.MousePoint : PlacementMode.Center);
                        handled = true;
                        break;
                }
            }
        }

        private void ShowContextMenu(PlacementMode placementMode)
        {
            var contextMenu = ContextMenuProvider != null ? ContextMenuProvider.ContextMenu : null;
            if (contextMenu != null)
            {
                // Setting DataContext lets bindings in the menu resolve against the provider
                // element even though the menu opens over the host.
                contextMenu.DataContext = ContextMenuProvider;
                contextMenu.Placement = placementMode;
                // The host is the placement target, so Center and MousePoint positions are
                // computed relative to this control.
                contextMenu.PlacementTarget = this;
                contextMenu.IsOpen = true;
            }
        }
    }
}
