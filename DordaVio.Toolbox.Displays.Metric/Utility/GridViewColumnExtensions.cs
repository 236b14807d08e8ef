/*
 * Makes a GridView column refit its content by setting Width to NaN (auto), first setting it to 1
 * when it is already NaN so that the reset registers as a change.
 */
using System.Windows.Controls;

namespace DordaVio.Toolbox.Displays.Utility
{
    internal static class GridViewColumnExtensions
    {
        public static void Resize(this GridViewColumn column)
		{
			if (column != null)
			{
				if (double.IsNaN(column.Width))
					column.Width = 1;
				column.Width = double.NaN;
			}
		}

    }
}
