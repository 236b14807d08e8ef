using System.Drawing;

namespace DordaVio.Toolbox.Integration
{
    internal static class IconExtensions
    {
        /// <summary>
        /// Returns a copy of the icon that owns its own handle and disposes the original icon.
        /// </summary>
        internal static Icon TakeOwnershipOfHandle(this Icon icon)
        {
            // Clone must come before Dispose, because a disposed icon's handle can no longer be
            // copied; callers must not use the passed icon afterwards.
            Icon clone = (Icon)icon.Clone();
            icon.Dispose();
            return clone;
        }
    }
}
