namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// The window messages this assembly's message filters look at.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_SYSKEYDOWN = 0x0104;
    }
}
