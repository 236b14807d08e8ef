using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace Qualefen.SoftwareLicensing.Configuration.Behaviours
{
    /// <summary>
    /// Xaml behavior that bubbles mouse wheel events
    /// that are handled by disabled controls.
    /// </summary>
    /// <remarks>
    /// This is a fix for legacy controls, which handle mouse wheel
    /// events even when disabled, causing inner ScrollViewers to
    /// not receive mouse wheel events and users to be unable to scroll
    /// to inner ScrollViewer's content.
    /// </remarks>
    public sealed class BubbleMouseWheelEvents : Behavior<UIElement>
    {
        #region Overrides

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            // The preview event is used so this runs before inner controls can mark the wheel
            // handled.
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject,
        /// but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        #endregion Overrides

        #region Private methods

        /// <summary>
        /// Handles PreviewMouseWheel events for AssociatedObject. Unless a disabled ScrollViewer
        /// under the mouse with visible scroll bars lies between the focused element and
        /// AssociatedObject, the event is re-raised as a mouse wheel event on AssociatedObject.
        /// </summary>
        /// <param name="sender">Source of event.</param>
        /// <param name="e">Event arguments.</param>
        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While the mouse is captured inside the element, such as during a drag, the wheel is
            // left alone.
            bool bubbleEvent = !AssociatedObject.IsMouseCaptureWithin;

            if (bubbleEvent)
            {
                // The walk goes from the focused element up to, but not including,
                // AssociatedObject, and ends early if an ancestor is not a UIElement.
                for (UIElement nextUIElement = Keyboard.FocusedElement as UIElement;
                     nextUIElement != null && nextUIElement != AssociatedObject;
                     nextUIElement = VisualTreeHelper.GetParent(nextUIElement) as UIElement)
                {
                    // Only a ScrollViewer that is both disabled and under the pointer blocks
                    // bubbling.
                    if (nextUIElement is ScrollViewer nextScrollViewer &&
                        nextScrollViewer.IsMouseOver &&
                        !nextScrollViewer.IsEnabled)
                    {
                        // A disabled ScrollViewer with no visible scroll bars has nothing to
                        // scroll, so it does not block bubbling.
                        if (nextScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible ||
                            nextScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                        {
                            bubbleEvent = false;
                            break;
                        }
                    }
                }

                if (bubbleEvent)
                {
                    // The original wheel event is marked handled so inner controls do not consume
                    // it as well.
                    e.Handled = true;

                    // A fresh args object is required because routed event args cannot be raised
                    // twice.
                    MouseWheelEventArgs newEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = UIElement.MouseWheelEvent
                    };

                    // The new event is raised as a bubbling MouseWheel from AssociatedObject, so
                    // its ancestors can scroll.
                    AssociatedObject.RaiseEvent(newEvent);
                }
            }
        }

        #endregion Private methods
    }
}
