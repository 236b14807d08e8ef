/*
 * Tracks whether the map control's configuration has loaded and announces each change through a
 * static event. A failed load starts a one-second timer whose ticks request the configuration
 * section again. The first error-free Loaded notification sets the flag, which also stops and
 * discards that timer.
 */
using Microsoft.Maps.MapControl.WPF.Core;
using System;
using System.Windows.Threading;

namespace DordaVio.Toolbox.Displays.AerialMap.Controls
{
    internal static class MapConfigurationChecker
    {
        static bool s_mapConfigurationLoaded;
        static DispatcherTimer s_timer;

        /// <summary>
        /// Runs once, before the first use of the class, so the Loaded subscription exists before
        /// any caller can read HaveConfiguration.
        /// </summary>
        static MapConfigurationChecker()
        {
            MapConfiguration.Loaded += MapConfiguration_Loaded;
        }

        public static bool HaveConfiguration
        {
            get
            {
                return s_mapConfigurationLoaded;
            }
            private set
            {
                // Stopping and unhooking the retry timer here means the successful load also ends
                // the retries.
                if (s_timer != null)
                {
                    s_timer.Stop();
                    s_timer.Tick -= s_timer_Tick;
                    s_timer = null;
                }

                s_mapConfigurationLoaded = value;

                if (HaveConfigurationChanged != null)
                {
                    // The sender is null because the event is static, and every assignment raises
                    // it, even of an unchanged value.
                    HaveConfigurationChanged(null, EventArgs.Empty);
                }
            }
        }

        public static event EventHandler HaveConfigurationChanged;

        static void MapConfiguration_Loaded(object sender, MapConfigurationLoadedEventArgs e)
        {
            if (e.Error == null)
            {
                HaveConfiguration = true;
            }
            else
            {
                // Repeated failures while the timer runs do not start a second timer.
                if (s_timer == null)
                {
                    s_timer = new DispatcherTimer();
                    s_timer.Interval = TimeSpan.FromSeconds(1);
                    s_timer.Tick += s_timer_Tick;
                    s_timer.Start();
                }
            }
        }

        static void s_timer_Tick(object sender, EventArgs e)
        {
            MapConfiguration.GetSection("V1", "MapControl", "en-US", null, ConfigurationCallback, true);
        }

        static void ConfigurationCallback(MapConfigurationSection config, object userState)
        {
        }
    }
}
