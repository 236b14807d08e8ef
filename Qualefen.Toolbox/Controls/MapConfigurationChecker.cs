/*
 * Tracks whether the Bing Maps WPF map configuration has loaded and raises a static event when
 * that state is set. A static constructor subscribes to MapConfiguration.Loaded the first time the
 * class is used. A successful load sets HaveConfiguration to true. A failed load starts a
 * one-second DispatcherTimer that requests the configuration section again on each tick. Setting
 * HaveConfiguration stops and discards the timer before notifying subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Microsoft.Maps.MapControl.WPF.Core;

namespace Qualefen.Toolbox.Controls
{
    internal static class MapConfigurationChecker
    {
        private static EventHandler s_HaveConfigurationChanged;
        private static bool s_mapConfigurationLoaded = false;
        private static DispatcherTimer s_timer;

        static MapConfigurationChecker()
        {
            MapConfiguration.Loaded += MapConfiguration_Loaded;
        }

        public static event EventHandler HaveConfigurationChanged
        {
            add
            {
                EventHandler handler2;
                EventHandler handler = s_HaveConfigurationChanged;
                // Lock-free add: combine against the value just read, and swap it in only if the
                // field still holds that value; otherwise retry with the newer list.
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref s_HaveConfigurationChanged, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler handler = s_HaveConfigurationChanged;
                do
                {
                    // Same retry loop as add, but removing the handler from the current invocation
                    // list.
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref s_HaveConfigurationChanged, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        static void MapConfiguration_Loaded(object sender, MapConfigurationLoadedEventArgs e)
        {
            if (e.Error == null)
            {
                HaveConfiguration = true;
            }
            else if (s_timer == null)
            {
                // The DispatcherTimer runs on the dispatcher of the thread that raised Loaded; the
                // null check means repeated failures never start a second timer.
                s_timer = new DispatcherTimer();
                s_timer.Interval = TimeSpan.FromSeconds(1d);
                s_timer.Tick += s_timer_Tick;
                s_timer.Start();
            }
        }

        static void s_timer_Tick(object sender, EventArgs e)
        {
            // Each tick requests the "V1" "MapControl" section with no user state.
            MapConfiguration.GetSection(
                "V1",
                "MapControl", 
                null, 
                ConfigurationCallback);
        }

        static void ConfigurationCallback(MapConfigurationSection config, Object userState)
        {
        }

        public static bool HaveConfiguration
        {
            get { return s_mapConfigurationLoaded; }
            private set
            {
                // Runs before the event is raised, so subscribers never see a retry timer still
                // running.
                if (s_timer != null)
                {
                    s_timer.Stop();
                    s_timer.Tick -= s_timer_Tick;
                    s_timer = null;
                }
                s_mapConfigurationLoaded = value;
                if(s_HaveConfigurationChanged != null)
                {
                    // The event is raised with a null sender, since the class is static.
                    s_HaveConfigurationChanged(null, EventArgs.Empty);
                }
            }
        }
    }
}
