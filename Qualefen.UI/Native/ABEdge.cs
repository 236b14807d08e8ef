/*
 * Win32 application desktop toolbar edges, numbered left, top, right and bottom from zero.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Interop;

namespace Qualefen.UI.Native
{
    enum ABEdge : int
    {
        ABE_LEFT = 0,
        ABE_TOP,
        ABE_RIGHT,
        ABE_BOTTOM
    }
}
