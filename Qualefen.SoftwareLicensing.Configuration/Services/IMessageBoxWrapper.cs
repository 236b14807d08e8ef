using System.Windows;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Wrapper interface for WPF MessageBox to enable testability.
    /// </summary>
    public interface IMessageBoxWrapper
    {
        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, and icon.
        /// </summary>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="button">A MessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A MessageBoxImage value that specifies the icon to display.</param>
        /// <returns>A MessageBoxResult value that specifies which message box button is clicked by the user.</returns>
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
    }
}
