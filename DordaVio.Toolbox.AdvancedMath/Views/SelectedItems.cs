/*
 * Mirrors a Selector's selection into a bound list. Setting Target subscribes to SelectionChanged,
 * and each change removes the deselected items from the list and then adds the newly selected
 * ones.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Keeps a view model's list of selected items in step with a multi-selection list in XAML:
    /// SelectedItems.Target is bound to the list, and the control's SelectionChanged adds and
    /// removes its items.
    /// </summary>
    public static class SelectedItems
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(IList), typeof(SelectedItems), new PropertyMetadata(null, OnTargetChanged));

        public static IList GetTarget(DependencyObject element)
        {
            return (IList)element.GetValue(TargetProperty);
        }

        public static void SetTarget(DependencyObject element, IList value)
        {
            element.SetValue(TargetProperty, value);
        }

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes only when Target goes from null to a value, so binding a second list
            // later adds no second handler; elements that are not Selectors are ignored.
            if (d is Selector selector && e.OldValue == null)
            {
                selector.SelectionChanged += Selector_SelectionChanged;
            }
        }

        private static void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Target is read again at each change, so a replaced list receives later changes.
            IList target = GetTarget((DependencyObject)sender);
            if (target == null)
            {
                return;
            }
            foreach (object item in e.RemovedItems)
            {
                target.Remove(item);
            }
            foreach (object item in e.AddedItems)
            {
                // Skips items already present, e.g. a list that already holds the newly selected
                // item is left as it is.
                if (!target.Contains(item))
                {
                    target.Add(item);
                }
            }
        }
    }
}
