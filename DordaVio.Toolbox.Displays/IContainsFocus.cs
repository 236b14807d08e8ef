/*
 * Lets a control supply its own focus test, read in place of Control.ContainsFocus.
 */
namespace DordaVio.Toolbox.Displays
{
    internal interface IContainsFocus
    {
        bool ContainsFocusEx
        {
            get;
        }
    }
}
