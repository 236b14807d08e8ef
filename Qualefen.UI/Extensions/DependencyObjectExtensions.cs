using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Qualefen.UI.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Finds the nearest ancestor of a type that satisfies a predicate, walking the visual tree
        /// and, where it ends, the logical tree. The element itself is not considered.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element, Func<T, bool> predicate) where T : DependencyObject
        {
            for (DependencyObject parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is T ancestor && predicate(ancestor))
                    return ancestor;
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
