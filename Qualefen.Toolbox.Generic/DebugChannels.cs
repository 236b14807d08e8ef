/*
 * Channel definitions that DebugModule.ConfigureAliases adds by alias; the array has no entries.
 */
namespace Qualefen.Toolbox.Generic
{
    internal static class DebugChannels
    {
        internal static readonly ChannelDisplayProperties[] Channels =
            {
            };
    }
}
