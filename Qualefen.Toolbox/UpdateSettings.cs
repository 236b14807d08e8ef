/*
 * Holds the update info file URI exposed through IUpdateSettings.
 */
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    public class UpdateSettings : IUpdateSettings
    {
        public string UpdateInfoFileUri { get; set; }
    }
}
