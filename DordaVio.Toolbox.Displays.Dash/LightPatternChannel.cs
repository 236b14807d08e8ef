using System;
using DordaVio.Icd.Controls;

namespace DordaVio.Toolbox.Displays.Dash
{
	/// <summary>
	/// Specializes <see cref="DashChannel"/> to provide a value that possibility changed on every update.
	/// This is occasionally useful for event-based blacking-updates.
	/// </summary>
    internal class LightPatternChannel : DashChannel
    {
        /// <summary>
        /// Initializes a new <see cref="LightPatternChannel"/> with the specified configuration.
        /// </summary>
        /// <param name="channelName">The name of the channel to consume.</param>
        public LightPatternChannel(string channelName)
            : base(channelName)
        {
        }

        /// <summary>Raised when the value of the channel may have changed.</summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Raised on every base notification (cursor update, channel swap, becoming visible),
        /// whether or not the number changed. Listeners re-read Value themselves.
        /// </summary>
        protected override void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }
    }
}
