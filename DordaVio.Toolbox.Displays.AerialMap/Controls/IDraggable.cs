/*
 * Lets an object expose a settable dragging flag with a change event.
 */
using System;

namespace DordaVio.Toolbox.Displays.AerialMap.Controls
{
    internal interface IDraggable
    {
        Boolean IsDragging
        {
            get;
            set;
        }
        event EventHandler IsDraggingChanged;
    }
}
