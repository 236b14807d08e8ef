using System;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Exposes the distance property for a toolbox plot display.
    /// </summary>
    public interface IDistanceMode
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is distance mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is distance mode; otherwise, <c>false</c>.
        /// </value>
        bool IsDistanceMode { get; set; }

        /// <summary>
        /// Occurs when is distance mode has changed.
        /// </summary>
        event EventHandler IsDistanceModeChanged;
    }
}
