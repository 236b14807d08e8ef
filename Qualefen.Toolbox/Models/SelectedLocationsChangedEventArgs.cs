using System;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// SelectedLocationsChangedEventArgs
    /// </summary>
    public class SelectedLocationsChangedEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// True if the event was triggered in response to a task cursor change
        /// </summary>
        public readonly bool InResponseToTaskCursorChange;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// SelectedLocationsChangedEventArgs
        /// </summary>
        /// <param name="inResponseToTaskCursorChange"> The event was triggered in response to a task cursor change </param>
        public SelectedLocationsChangedEventArgs(bool inResponseToTaskCursorChange)
        {
            // The flag is readonly and set only here, so handlers can rely on it not changing
            // after the event is raised.
            InResponseToTaskCursorChange = inResponseToTaskCursorChange;
        }

        #endregion Ctor
    }
}
