using System;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Each value is read-only and paired with a change event, so displays subscribe rather than
    /// poll. DisplayChannel may point at an IChannel whose own events also need watching.
    /// </summary>
    public interface IAlarm
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Occurs when the name changes.
        /// </summary>
        event EventHandler NameChanged;

        /// <summary>
        /// Gets the value of the short text that describes the alarm condition.
        /// </summary>
        /// <value>
        /// The short text.
        /// </value>
        string ShortText { get; }

        /// <summary>
        /// Occurs when <see cref="ShortText" />changes.
        /// </summary>
        event EventHandler ShortTextChanged;

        /// <summary>
        /// Gets the value of the long text that describes the alarm condition.
        /// </summary>
        /// <value>
        /// The long text.
        /// </value>
        string LongText { get; }

        /// <summary>
        /// Occurs when <see cref="LongText" />changes.
        /// </summary>
        event EventHandler LongTextChanged;

        /// <summary>
        /// Gets a value indicating whether the alarm is in an alarm condition.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the alarm is in an alarm condition; otherwise, <c>false</c>.
        /// </value>
        bool Triggered { get; }

        /// <summary>
        /// Occurs when <see cref="Triggered" /> changes.
        /// </summary>
        event EventHandler TriggeredChanged;

        /// <summary>
        /// Gets the channel used to display the alarm in.
        /// </summary>
        /// <value>
        /// The display channel.
        /// </value>
        IChannel DisplayChannel { get; }

        /// <summary>
        /// Occurs when <see cref="DisplayChannel" /> changes.
        /// </summary>
        event EventHandler DisplayChannelChanged;
    }
}
