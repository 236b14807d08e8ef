/*
 * Two layout orientations, horizontal or vertical, for the colour display.
 */
using DordaVio.Toolbox.Displays.Colour.ViewModels;
using DordaVio.Toolbox.Displays.Colour.Controls;

namespace DordaVio.Toolbox.Displays.Colour
{
    public enum LayoutMode
    {
        Horizontal,

        Vertical
    }
}
