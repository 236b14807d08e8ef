using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DordaVio.Toolbox.Controls.Utility
{
    public static class VisualExtensions
    {
        /// <summary>
        /// The elements below an element in the visual tree that are a T (a class or an interface
        /// that controls implement), depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                    yield return match;
                foreach (T descendant in child.FindVisualChildren<T>())
                    yield return descendant;
            }
        }

        /// <summary>
        /// A new WPF brush of a colour of the data model, alpha included.
        /// </summary>
        public static SolidColorBrush ToBrush(this System.Drawing.Color colour)
        {
            return new SolidColorBrush(Color.FromArgb(colour.A, colour.R, colour.G, colour.B));
        }
    }
}
