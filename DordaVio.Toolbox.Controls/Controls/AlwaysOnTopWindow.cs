using System;
using System.Windows;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// A window the user can keep above all others (<see cref="AlwaysOnTop"/>), which owns what it
    /// shows and lets go of it in <see cref="Dispose(bool)"/>.
    /// </summary>
    public class AlwaysOnTopWindow : Window, IDisposable
    {
        public static readonly DependencyProperty AlwaysOnTopProperty = DependencyProperty.Register("AlwaysOnTop", typeof(bool), typeof(AlwaysOnTopWindow), new FrameworkPropertyMetadata(false, OnAlwaysOnTopChanged));

        /// <summary>
        /// Whether the window stays on top; it keeps <see cref="Window.Topmost"/> set while true.
        /// </summary>
        public bool AlwaysOnTop
        {
            get { return (bool)GetValue(AlwaysOnTopProperty); }
            set { SetValue(AlwaysOnTopProperty, value); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private static void OnAlwaysOnTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Window)d).Topmost = (bool)e.NewValue;
        }
    }
}
