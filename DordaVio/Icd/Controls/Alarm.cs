namespace DordaVio.Icd.Controls
{
    using System;

    /// <summary>
    /// Settings for a single alarm
    /// </summary>
    public class Alarm : IAlarm
    {
        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Name
        {
            // Values are stored as given. Null or empty text is accepted, and uniqueness is not
            // enforced here.
            get;
            set;
        }

        /// <summary>
        /// Supports change notification
        /// </summary>
        public event EventHandler NameChanged;

        /// <summary>
        /// Unique identifying text
        /// </summary>
        public string ShortText
        {
            get;
            set;
        }

        /// <summary>
        /// Supports change notification
        /// </summary>
        public event EventHandler ShortTextChanged;

        /// <summary>
        /// Long identifying text
        /// </summary>
        public string LongText
        {
            get;
            set;
        }

        /// <summary>
        /// Supports change notification
        /// </summary>
        public event EventHandler LongTextChanged;
        
        /// <summary>
        /// Indicates that the alarm is currently triggered
        /// </summary>
        public bool Triggered
        {
            // This only stores the flag. Nothing here evaluates DisplayChannel to set it.
            get;
            set;
        }

        /// <summary>
        /// Supports change notification
        /// </summary>
        public event EventHandler TriggeredChanged;

        /// <summary>
        /// Primary channel that triggers the alarm
        /// </summary>
        public IChannel DisplayChannel
        {
            // This may be null. Nothing here checks it.
            get;
            set;
        }

        /// <summary>
        /// Supports change notification
        /// </summary>
        public event EventHandler DisplayChannelChanged;
    }
}
