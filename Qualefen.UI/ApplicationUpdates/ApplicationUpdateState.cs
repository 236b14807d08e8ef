/*
 * View-side update states, labelled through the Resources attribute; the service's cancelled and
 * error states have no member here.
 */
using Qualefen.UI.Converters;
using Qualefen.UI.Properties;

namespace Qualefen.UI.ApplicationUpdates
{
    [EnumResourceManagerForLabels(typeof(Resources))]
    public enum ApplicationUpdateState
    {
        Idle,
        Checking,
        Checked,
        StartingDownload,
        Downloading,
        Downloaded,
        ReadyToInstall,
        Installing
    }
}
