/*
 * Shows the alarms of an alarm engine view model assigned as DataContext, refreshes their elapsed
 * times each second, and restores and saves its placement and always-on-top state in settings.
 * Each new DataContext first tears down the previous engine and timer. Closing is refused while
 * any alarm is triggered, and ForceClose clears the engine first so the close goes through.
 */
using System;
using System.Threading;
using System.Windows;
using DordaVio.Toolbox.Controls.Controls;
using DordaVio.Toolbox.PopUpAlarms.Engine.ViewModels;
using DordaVio.Toolbox.PopUpAlarms.Properties;

namespace DordaVio.Toolbox.PopUpAlarms.Engine.Views
{
    /// <summary>
    /// Interaction logic for TriggeredAlarmsWindow.xaml
    /// </summary>
    public partial class TriggeredAlarmsWindow : AlwaysOnTopWindow
    {
        /// <summary>
        /// Runs the controls initializer once, before the first window of this type is created.
        /// </summary>
        static TriggeredAlarmsWindow()
        {
            Toolbox.Controls.Utility.ControlsInitializer.Initialize();
        }

        private AlarmEngineViewModel m_engine;
        private Timer m_timer;

        public TriggeredAlarmsWindow()
        {
            InitializeComponent();

            DataContextChanged += TriggeredAlarmsWindow_DataContextChanged;
            Loaded += TriggeredAlarmsWindow_Loaded;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataContextChanged -= TriggeredAlarmsWindow_DataContextChanged;
                Loaded -= TriggeredAlarmsWindow_Loaded;
            }
            base.Dispose(disposing);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowPlacement.SetPlacement(this, Settings.Default.TriggeredAlarmsWindow_Placement);
            AlwaysOnTop = Settings.Default.TriggeredAlarmsWindow_AlwaysOnTop;
        }

        public void ForceClose()
        {
            // With m_engine cleared, OnClosing skips its triggered-alarm check and still saves
            // settings.
            CleanUp();
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // While an alarm is triggered the close is cancelled, so no cleanup or save happens.
            if (m_engine?.Engine.AnyTriggered == true)
            {
                e.Cancel = true;
            }
            else
            {
                CleanUp();

                Settings.Default.TriggeredAlarmsWindow_Placement = WindowPlacement.GetPlacement(this);
                Settings.Default.TriggeredAlarmsWindow_AlwaysOnTop = AlwaysOnTop;
                Settings.Default.Save();
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Dispose();
        }

        private void TriggeredAlarmsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Releases any previous engine and timer so a new DataContext never leaves a second
            // timer or subscription behind.
            CleanUp();

            m_engine = (AlarmEngineViewModel)DataContext;
            if (m_engine != null)
            {
                m_engine.EnsureVisible += m_engine_EnsureVisible;
                // Due time 0 fires the first refresh at once, then every 1000 ms on a thread-pool
                // thread.
                m_timer = new Timer(OnTimer, this, 0, 1000);
            }
        }

        private void m_engine_EnsureVisible(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
            if (!AlwaysOnTop)
            {
                // Setting Topmost on and then off raises the window above others without leaving
                // it pinned there.
                Topmost = true;
                Topmost = false;
            }
        }

        private void TriggeredAlarmsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Style style = Resources[typeof(Window)] as Style;
            if (style != null)
            {
                Style = style;
            }
        }

        private static void OnTimer(object state)
        {
            ((TriggeredAlarmsWindow)state).OnTimer();
        }

        /// <summary>
        /// Reads m_engine without a null check; CleanUp waits for pending callbacks before clearing
        /// it.
        /// </summary>
        private void OnTimer()
        {
            foreach (AlarmEvaluatorViewModel evaluator in m_engine.Alarms)
            {
                evaluator.FireElapsedTimeChanged();
            }
        }

        private void CleanUp()
        {
            if (m_timer != null)
            {
                ManualResetEvent wait = new ManualResetEvent(false);
                // The wait handle is signalled once every queued callback has finished, so no
                // OnTimer runs after m_engine is cleared below.
                m_timer.Dispose(wait);
                wait.WaitOne();
                m_timer = null;
            }

            if (m_engine != null)
            {
                m_engine.EnsureVisible -= m_engine_EnsureVisible;
                ((Toolbox.Controls.Utility.DisposableNotifyPropertyChangedBase)m_engine).Dispose();
                m_engine = null;
            }
        }
    }
}
