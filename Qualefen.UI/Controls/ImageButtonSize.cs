/*
 * Named image button sizes, with Default as the zero value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.UI.Controls
{
    public enum ImageButtonSize
    {
        Default,
        Small,
        Large,
        ExtraLarge,
        Huge
    }
}
