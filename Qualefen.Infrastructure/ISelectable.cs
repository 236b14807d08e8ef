using System;

namespace Qualefen.Infrastructure
{
    /// <summary>
    /// An item that can be selected in a selectable collection.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }

        event EventHandler IsSelectedChanged;
    }
}
