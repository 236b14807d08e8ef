using System.Windows;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Default implementation of <see cref="IMessageBoxWrapper"/> that uses
    /// the Windows Presentation Foundation's <see cref="MessageBox"/> class.
    /// </summary>
    public class MessageBoxWrapper : IMessageBoxWrapper
    {
        /// <summary>
        /// Displays a message box using WPF's MessageBox.Show.
        /// </summary>
        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // The call blocks until the user closes the box and returns the clicked button, so
            // callers can branch on the answer.
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
