using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DordaVio.Icd.Controls;
using HChannel = DordaVio.Icd.Controls.IChannel;

namespace DordaVio.Toolbox.Displays.Dash
{
    /// <summary>
    /// <para>Controls display page visibility.</para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class has two modes, printer mode and latched mode, selected when the object is constructed.
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <term>Printer mode</term>
    /// <description>
    /// The page whose (1-based) number matches the channel value becomes visible; all other pages are
    /// collapsed. A value of 0 is replaced by the next non-zero value of the channel, if any.
    /// </description>
    /// </item>
    /// <item>
    /// <term>Latched mode</term>
    /// <description>
    /// The channel value, shifted right by one bit, is treated as a bit mask: each page whose bit is set
    /// becomes visible, and all others are collapsed.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    internal class PageChannel : DashChannel
    {
        private readonly IList<FrameworkElement> m_pages;
        /// <summary>
        /// True selects printer mode, false selects latched mode.
        /// </summary>
        private readonly bool m_isPageChannel;

        // When false, all pages are kept collapsed.
        private bool m_isEnabled = true;

        public PageChannel(IList<FrameworkElement> pages, string channelName, bool isPageChannel)
            : base(channelName)
        {
            m_pages = pages;
            m_isPageChannel = isPageChannel;
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (value != m_isEnabled)
                {
                    m_isEnabled = value;
                    // Re-enabling recomputes visibility from the current value.
                    if (m_isEnabled)
                        UpdateVisibilityFromValue();
                    else
                        CollapseAll();
                }
            }
        }

        protected override void OnValueChanged()
        {
            if (m_isEnabled)
            {
                UpdateVisibilityFromValue();
            }
        }

        private void UpdateVisibilityFromValue()
        {
            var value = Value;

            if (value.HasValue)
            {
                if (m_isPageChannel)
                {
                    // A value of 0 selects no page, so try and find the next non-zero value
                    if(value.Value == 0.0 && Channel != null)
                    {
                        // GetNextValue advances this copy of the cursor. If no non-zero value
                        // follows, the value stays 0 and every page collapses.
                        long cursor = Cursor;
                        double nextValue = 0.0;

                        while(Channel.GetNextValue(ref cursor, ref nextValue))
                        {
                            if(nextValue != 0.0)
                            {
                                value = nextValue;
                                break;
                            }
                        }
                    }

                    // Printer mode
                    uint page = 1;
                    foreach(var item in m_pages)
                    {
                        // Compared against the raw value: 3 shows the third page, while 2.5 or 0
                        // shows none.
                        item.Visibility = (page == value) ? Visibility.Visible : Visibility.Collapsed;
                        page++;
                    }
                }
                else
                {
                    // Latched
                    uint mask = 1;
                    // Bit 0 never affects visibility. For example, 5 (0b101) becomes 2 (0b10) and
                    // shows only the second page.
                    uint intValue = (uint)value.Value >> 1;
                    foreach (var item in m_pages)
                    {
                        // Past 32 pages the mask shifts to 0, and 0 & x == 0 would otherwise show
                        // every page beyond that.
                        item.Visibility =
                            ((mask & intValue) == mask) && (mask != 0)
                            ? Visibility.Visible : Visibility.Collapsed;
                        mask <<= 1;
                    }
                }
            }
            else
            {
                // No value (no channel, no cursor or no sample) hides every page.
                CollapseAll();
            }
        }

        private void CollapseAll()
        {
            foreach (var item in m_pages)
            {
                item.Visibility = Visibility.Collapsed;
            }
        }
    }
}
