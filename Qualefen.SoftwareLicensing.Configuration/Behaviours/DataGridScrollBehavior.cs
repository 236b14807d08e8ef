using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Qualefen.SoftwareLicensing.Configuration.Behaviours
{
    /// <summary>
    /// Xaml behavior for fixing scrolling propagation in DataGrid controls.
    /// When the DataGrid reaches the top or bottom of its internal scroll range, it captures the mouse wheel event
    /// and stops it from reaching the parent ScrollViewer. This prevents the outer dialog from scrolling.    
    /// This behavior detects edge cases and forwards the event to the parent ScrollViewer.
    /// </summary>
    public sealed class DataGridScrollBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// The ScrollViewer is cached once found; it is cleared on detach so the behavior keeps no
        /// visual reference.
        /// </summary>
        private ScrollViewer m_internalScrollViewer;

        /// <summary>
        /// Called when the behavior is attached to the DataGrid.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // The template's ScrollViewer does not exist before Loaded, so the search waits for
            // it.
            AssociatedObject.Loaded += OnLoaded;
            // The preview (tunnelling) event is used so this runs before the DataGrid's own
            // ScrollViewer handles and consumes the wheel.
            AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        /// <summary>
        /// Called when the behavior is detached from the DataGrid.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
            // The cache is cleared so a later attach searches the visual tree again.
            m_internalScrollViewer = null;

            base.OnDetaching();
        }

        /// <summary>
        /// Called when the DataGrid is fully loaded to find its internal ScrollViewer.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Find the internal ScrollViewer used by the DataGrid
            m_internalScrollViewer = FindChild<ScrollViewer>(AssociatedObject);
        }

        /// <summary>
        /// Intercepts mouse wheel events to handle scrolling edge cases.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ensure we have the internal ScrollViewer
            if (m_internalScrollViewer == null)
            {
                // The Loaded search can miss because FindChild only goes into children under the
                // mouse, so it is retried here while the pointer is over the grid.
                m_internalScrollViewer = FindChild<ScrollViewer>(AssociatedObject);
            }

            if (m_internalScrollViewer != null)
            {
                // Check if we've reached the top or bottom of the internal scroll range
                var atTop = m_internalScrollViewer.VerticalOffset <= 0;
                // When the content fits, ScrollableHeight is 0 and the grid counts as both at top
                // and at bottom.
                var atBottom = m_internalScrollViewer.VerticalOffset >= m_internalScrollViewer.ScrollableHeight;
                // A positive Delta is the wheel turned away from the user.
                var scrollingDown = e.Delta > 0;
                var scrollingUp = e.Delta < 0;

                // Check if internal content is scrollable at all
                var canScrollInternally = m_internalScrollViewer.ScrollableHeight > 0;

                // Only propagate to parent if ALL conditions are met:
                // - Internal content is NOT scrollable (empty DataGrid), OR
                // - We've reached the edge AND trying to scroll beyond it
                if (!canScrollInternally || (scrollingDown && atTop) || (scrollingUp && atBottom))
                {
                    // Find the parent ScrollViewer
                    ScrollViewer parentScrollViewer = FindParent<ScrollViewer>(AssociatedObject);

                    // Without a parent ScrollViewer the event is left unhandled, so the DataGrid
                    // scrolls as normal.
                    if (parentScrollViewer != null)
                    {
                        // Mark the event as handled and forward it to the parent
                        e.Handled = true;

                        // Create a new MouseWheelEventArgs with the parent as the source
                        MouseWheelEventArgs newArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                        {
                            RoutedEvent = System.Windows.UIElement.MouseWheelEvent
                        };

                        // Raise the event on the parent ScrollViewer
                        parentScrollViewer.RaiseEvent(newArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Finds a child of a specific type in the visual tree.
        /// </summary>
        private static T FindChild<T>(System.Windows.DependencyObject parent) where T : System.Windows.DependencyObject
        {
            // The search is depth-first and stops at the first match.
            T foundChild = null;

            if (parent != null)
            {
                int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
                // The loop ends as soon as a match is found, so later siblings are not visited.
                for (int i = 0; i < childrenCount && foundChild == null; i++)
                {
                    System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                    if (child is T typedChild)
                    {
                        foundChild = typedChild;
                    }
                    else if (child is System.Windows.UIElement uiElement && uiElement.IsMouseOver)
                    {
                        // Only children under the mouse are searched deeper, so a ScrollViewer in
                        // a part not under the pointer is not found.
                        foundChild = FindChild<T>(child);
                    }
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Finds a parent of a specific type in the visual tree.
        /// </summary>
        private static T FindParent<T>(System.Windows.DependencyObject child) where T : System.Windows.DependencyObject
        {
            // The search starts at the parent, so the child itself is never returned even if it is
            // of type T.
            T foundParent = null;

            if (child != null)
            {
                System.Windows.DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(child);

                while (parent != null && foundParent == null)
                {
                    if (parent is T typedParent)
                    {
                        foundParent = typedParent;
                    }
                    else
                    {
                        // The climb ends at the visual root, where GetParent returns null.
                        parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                    }
                }
            }

            return foundParent;
        }
    }
}
