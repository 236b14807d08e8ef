/*
 * Contract for showing plain and error messages to the user, each with an optional caption.
 */
namespace Qualefen.UI
{
    public interface IMessageService
    {
        void Show(string message);
        void Show(string message, string caption);

        void ShowError(string message);
        void ShowError(string message, string caption);
    }
}
