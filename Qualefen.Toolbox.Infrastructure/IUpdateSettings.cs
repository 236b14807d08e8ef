/*
 * Defines a contract exposing a readable and writable update-information file URI string.
 */
namespace Qualefen.Toolbox.Infrastructure
{
    public interface IUpdateSettings
    {
        string UpdateInfoFileUri { get; set; }
    }
}
