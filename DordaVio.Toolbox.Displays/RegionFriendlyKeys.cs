/*
 * Holds, read once when the class is first used, the VkKeyScan results that give the current
 * keyboard layout's key and shift state for '[' and ']'.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Displays
{
    internal static class RegionFriendlyKeys
    {
        internal static readonly short LeftBrace = User32.VkKeyScan('[');
        internal static readonly short RightBrace = User32.VkKeyScan(']');


        class User32
        {
            [DllImport("user32.dll")]
            public static extern short VkKeyScan(char ch);
        }
    }

}
