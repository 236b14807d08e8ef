// Stand-in for the online map configuration of the Bing Maps WPF control (not served by the
// package feed). The map service cannot be reached from here: every request reports a load error.
using System;

namespace Microsoft.Maps.MapControl.WPF.Core
{
    public delegate void MapConfigurationCallback(MapConfigurationSection config, object userState);

    public class MapConfigurationSection
    {
    }

    public class MapConfigurationLoadedEventArgs : EventArgs
    {
        public MapConfigurationLoadedEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public static class MapConfiguration
    {
        public static event EventHandler<MapConfigurationLoadedEventArgs> Loaded;

        public static void GetSection(string version, string sectionName, string culture, MapConfigurationCallback callback)
        {
            GetSection(version, sectionName, culture, null, callback, false);
        }

        public static void GetSection(string version, string sectionName, string culture, string key, MapConfigurationCallback callback, bool reExecuteCallback)
        {
            Loaded?.Invoke(null, new MapConfigurationLoadedEventArgs(new InvalidOperationException("The map service cannot be reached.")));
        }
    }
}
