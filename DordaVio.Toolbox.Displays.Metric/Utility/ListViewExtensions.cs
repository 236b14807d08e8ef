/*
 * Returns the first ScrollViewer that FindChildren yields inside a ListView, or null for a null
 * list; ApplyTemplate runs first so the template's visual tree is built even before layout.
 */
using Qualefen.UI;
using System.Linq;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Displays.Utility
{
    internal static class ListViewExtensions
    {
        public static ScrollViewer GetScrollViewer(this ListView listView)
        {
            ScrollViewer scrollViewer = null;
            if (listView != null)
            {
                listView.ApplyTemplate();
                scrollViewer = listView.FindChildren<ScrollViewer>().FirstOrDefault();
            }
            return scrollViewer;
        }
    }
}
