// Stand-in for the visual-tree helpers of Syncfusion.Windows.Shared (Syncfusion WPF is not served by
// the package feed): finding the descendants of an element by type.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Syncfusion.Windows.Shared
{
    public static class VisualUtils
    {
        /// <summary>The first descendant, depth first, that is of the type (or derives from it); null if none.</summary>
        public static Visual FindDescendant(this Visual element, Type type)
        {
            foreach (var child in EnumChildrenOfType(element, type))
                return child;
            return null;
        }

        /// <summary>Every descendant, depth first, that is of the type (or derives from it).</summary>
        public static IEnumerable<Visual> EnumChildrenOfType(this Visual element, Type type)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is Visual child)
                {
                    if (type.IsInstanceOfType(child))
                        yield return child;
                    foreach (var descendant in EnumChildrenOfType(child, type))
                        yield return descendant;
                }
            }
        }
    }
}
