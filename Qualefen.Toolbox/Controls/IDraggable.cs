using System;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// Identifies an control that can be dragged by the user.
    /// </summary>
    interface IDraggable
    {
        /// <summary>
        /// True for whether dragging is in progress, false otherwise.
        /// </summary>
        bool IsDragging { get; set; }

        /// <summary>
        /// Event for when the dragging status has changed.
        /// </summary>
        event EventHandler IsDraggingChanged;
    }
}
