/*
 * Event data for SelectedLocationsChanged. It carries a read-only flag, set at construction,
 * saying whether the change answered a task cursor change.
 */
using System;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class SelectedLocationsChangedEventArgs : EventArgs
    {
        public SelectedLocationsChangedEventArgs(Boolean inResponseToTaskCursorChange)
        {
            InResponseToTaskCursorChange = inResponseToTaskCursorChange;
        }

        public readonly Boolean InResponseToTaskCursorChange;
    }
}
