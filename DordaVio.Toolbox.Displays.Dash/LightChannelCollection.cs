using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.ObjectModel;
using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;

namespace DordaVio.Toolbox.Displays.Dash
{
    /// <summary>
    /// Contains the list of <see cref="LightChannel"/> instances that comprise the DashDisplay's lights page.
    /// </summary>
    public class LightChannelCollection
    {
        private ObservableCollection<LightChannel> m_items = new ObservableCollection<LightChannel>();

        /// <summary>
        /// Initializes a new <see cref="LightChannelCollection"/> instance.
        /// </summary>
        internal LightChannelCollection()
        {
        }

        /// <summary>
        /// Gets the <see cref="ObservableCollection{T}"/> of <see cref="LightChannel"/> objects held by this collection.
        /// </summary>
        public ObservableCollection<LightChannel> Items
        {
            get { return m_items; }
        }

        internal void Configure(IEnumerable<Led> leds, LightPatternChannel pattern, int startingLED, IDictionary<int, int> colorMap)
        {
            // Reconfiguring replaces the previous lights entirely.
            Clear();

            // Each LED gets the next bit in turn. With startingLED 2, the first LED tests mask 0x4
            // and the second 0x8.
            uint patternMask = 1U << startingLED;
            foreach (var led in leds)
            {
                switch (led.Mode)
                {
                    case LedMode.Color:
                        m_items.Add(new LightChannel((uint)led.Color, pattern, patternMask));
                        break;
                    case LedMode.Channel:
                        m_items.Add(new LightChannel(led.Channel, pattern, patternMask, colorMap));
                        break;
                    default:
                        // Throws partway through, leaving the LEDs already added in the
                        // collection.
                        throw new UnexpectedEnumValueException("Mode", (int)led.Mode, typeof(LedMode));
                }
                patternMask <<= 1;
            }
        }

        /// <summary>
        /// Configures the collection to hold a <see cref="LightChannel"/> object for each name in the
        /// channel names set.
        /// </summary>
        /// <param name="channelNames">The names of the channels to decode.</param>
        /// <param name="colorMap">
        /// A mapping of numeric values to their equivalents when represented as an RGB value ('colors').
        /// </param>
        internal void Configure(IEnumerable<string> channelNames, IDictionary<int, int> colorMap)
        {
            // Null names leave the collection empty. These lights have no pattern, so each one
            // always shows its channel colour.
            m_items.Clear();
            if (channelNames != null)
            {
                foreach (var channelName in channelNames)
                    m_items.Add(new LightChannel(channelName, null, 0U, colorMap));
            }
        }

        internal void Clear()
        {
            // The removed lights are disposed, so they leave their pattern and channel.
            foreach (var item in m_items)
            {
                var disposable = item as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            m_items.Clear();
        }
    }
}
