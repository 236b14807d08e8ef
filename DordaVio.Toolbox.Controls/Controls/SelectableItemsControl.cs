/*
 * Lets each left click inside an item toggle that item's ISelectable.IsSelected, so clicking the
 * same item again deselects it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Provides an <see cref="ItemsControl"/> whose items implement <see cref="ISelectable" />.
    /// </summary>
    public sealed class SelectableItemsControl : ItemsControl
    {
        #region MouseLeftButtonDown handling

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The original source is the innermost element hit, not this control.
            Select(e.OriginalSource as DependencyObject);
        }

        private void Select(DependencyObject element)
        {
            if (element == null)
                return;

            // Walks up from the clicked element to its item container; clicks outside any item
            // return null.
            DependencyObject container = ItemsControl.ContainerFromElement(this, element);
            if (container == null)
                return;

            // Only ContentPresenter containers, the default for a plain ItemsControl, are handled;
            // content that isn't ISelectable is ignored.
            var presenter = container as ContentPresenter;
            if (presenter != null)
            {
                var selectable = presenter.Content as ISelectable;
                if (selectable != null)
                    selectable.IsSelected = !selectable.IsSelected;
            }
        }

        #endregion
    }
}
