using System;
using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;
using HAlarm = DordaVio.Icd.Controls.IAlarm;
using HChannel = DordaVio.Icd.Controls.IChannel;

namespace DordaVio.Toolbox.Displays.Dash
{
	/// <summary>
	/// Provides a channel representing an alarm for the Dash display.
	/// </summary>
    internal class AlarmChannel : DashChannel, HAlarm
    {
        #region Fields

        /// <summary>
        /// Only written through the Triggered setter, so TriggeredChanged fires on real transitions
        /// only.
        /// </summary>
        private bool m_triggered;
        private DisplayAlarm m_alarm;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="AlarmChannel"/> instance with the specified configuration.
        /// </summary>
        /// <param name="alarm">The <see cref="DisplayAlarm"/> data which define the alarm.</param>
        /// <param name="displayChannel">
        /// The <see cref="HChannel"/> representing the display's control channel, if the display is consuming channels.
        /// </param>
        public AlarmChannel(DisplayAlarm alarm, HChannel displayChannel)
            : base(alarm.Alarm)
        {
            // The alarm name is also the consumed channel name (passed to the base). Name,
            // ShortText and LongText read through to this object on every get.
            m_alarm = alarm;
            DisplayChannel = displayChannel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating the name of the alarm.
        /// </summary>
        public string Name
        {
            get { return m_alarm.Alarm; }
        }

        /// <summary>Raised when <see cref="Name"/> is changed.</summary>
        public event EventHandler NameChanged;

        private void OnNameChanged()
        {
            if (NameChanged != null)
                NameChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value indicating the short text to display in the alarm annunciator for this alarm.
        /// </summary>
        public string ShortText
        {
            get { return m_alarm.ShortText; }
        }

        /// <summary>Raised when <see cref="ShortText"/> is changed.</summary>
        public event EventHandler ShortTextChanged;

        private void OnShortTextChanged()
        {
            if (ShortTextChanged != null)
                ShortTextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value indicating the long (more verbose) text to display in the alarm annunciator for this alarm.
        /// </summary>
        public string LongText
        {
            get { return m_alarm.LongText; }
        }

        /// <summary>Raised when <see cref="LongText"/> is changed.</summary>
        public event EventHandler LongTextChanged;

        private void OnLongTextChanged()
        {
            if (LongTextChanged != null)
                LongTextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value identifying whether the alarm condition is currently present.
        /// </summary>
        public bool Triggered
        {
            get { return m_triggered; }
            private set
            {
                // Successive cursor updates often give the same non-zero value, so
                // TriggeredChanged is raised only on an actual transition.
                if (value != m_triggered)
                {
                    m_triggered = value;
                    OnTriggeredChanged();
                }
            }
        }

        /// <summary>Raised when <see cref="Triggered"/> is changed.</summary>
        public event EventHandler TriggeredChanged;

        private void OnTriggeredChanged()
        {
            if (TriggeredChanged != null)
                TriggeredChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets an <see cref="HChannel"/> object to receive control information from the display, if the display is
        /// consuming channels.
        /// </summary>
        public HChannel DisplayChannel { get; private set; }

        /// <summary>Raised when <see cref="DisplayChannel"/> is changed.</summary>
        public event EventHandler DisplayChannelChanged;

        private void OnDisplayChannelChanged()
        {
            if (DisplayChannelChanged != null)
                DisplayChannelChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Methods

        protected override void OnValueChanged()
        {
            // Any non-zero value triggers the alarm, including negative or fractional ones. A
            // missing value (no channel, no cursor yet, or no sample) clears it, so the alarm
            // cannot stay raised without data.
            if (Value.HasValue)
                Triggered = Value.Value == 0.0 ? false : true;
            else
                Triggered = false;
        }

        #endregion
    }
}
