using System;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// An interface that describes a tool/control that has stated it requires ParentWindowHandle settings.
    /// </summary>
    public interface IToolRequiringParentWindowHandle
    {
        /// <summary>
        /// Gets or sets the parent window handle that must be set.
        /// </summary>
        /// <value>The parent window handle.</value>
        IntPtr ParentWindowHandle { get; set; }
    }
}
