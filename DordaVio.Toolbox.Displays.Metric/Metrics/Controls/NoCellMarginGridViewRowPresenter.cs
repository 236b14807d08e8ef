/*
 * Sets the Margin of each FrameworkElement added as a visual child of this row presenter to zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    public class NoCellMarginGridViewRowPresenter : GridViewRowPresenter
    {
        #region Override Members

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            var frameworkElement = visualAdded as FrameworkElement;
            // Removed children and children that are not FrameworkElements keep their margins.
            if (frameworkElement != null)
            {
                frameworkElement.Margin = new Thickness(0);
            }
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        #endregion Override Members
    }
}
