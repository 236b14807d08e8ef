using System;
using System.Windows.Threading;
using DordaVio.Icd.Controls;

namespace DordaVio.Toolbox.Displays.Dash
{
	/// <summary>
	/// Provides a value that flashes between false and true. This value is used to provide a flashing effect in
	/// the Dash display.
	/// </summary>
    internal class FlashProvider : IFlashProvider
    {
        private bool m_value;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it. Handlers
        /// can therefore touch WPF objects only if this is constructed on the UI thread.
        /// </summary>
        private DispatcherTimer m_timer = new DispatcherTimer();

        /// <summary>
        /// Initializes a new <see cref="FlashProvider"/> instance.
        /// </summary>
        public FlashProvider()
        {
            m_timer.Tick += new EventHandler(m_timer_Tick);
            // One toggle per 250 ms gives a full on/off cycle every 500 ms (2 Hz).
            m_timer.Interval = TimeSpan.FromMilliseconds(250.0);
            m_timer.Start();
        }

        /// <summary>
        /// Gets a value indicating the current value of the provider. This value will change every 250
        /// milliseconds.
        /// </summary>
        public bool Value
        {
            get { return m_value; }
            private set
            {
                if (value != m_value)
                {
                    m_value = value;
                    if (ValueChanged != null)
                        ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Raised when <see cref="Value"/> changes.</summary>
        public event EventHandler ValueChanged;

        private void m_timer_Tick(object sender, EventArgs e)
        {
            Value = !Value;
        }
    }
}
