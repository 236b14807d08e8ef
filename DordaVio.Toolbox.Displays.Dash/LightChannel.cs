using System;
using System.Collections.Generic;
using System.Windows.Media;
using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;
using HChannel = DordaVio.Icd.Controls.IChannel;

namespace DordaVio.Toolbox.Displays.Dash
{
	/// <summary>
	/// Represents one Light in a Dash Display's 'Lights' page. Each Light has a color and an optional
	/// controlling channel that determines whether the Light is displayed at full intensity or not.
	/// </summary>
    public class LightChannel : DashChannel
    {
     	#region Fields

        private LightPatternChannel m_pattern;
		private readonly uint m_patternMask;
		private readonly IDictionary<int, int> m_colorMap;

        // A fixed color used if the channel specifies one explicitly
        private readonly Color? m_fixedColor;

        // If true, the fill will not accurately reflect the current channel value and needs to be updated
        // when the system becomes visible.
        private bool m_updatePending = false;

        #endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new <see cref="LightChannel"/> instance with the specified configuration.
		/// </summary>
		/// <param name="channelName">The name of the channel to consume.</param>
		/// <param name="pattern">
		/// A <see cref="LightPatternChannel"/> representing the controlling channel that determines whether the
		/// light is displayed.
		/// </param>
		/// <param name="patternMask">
		/// The mask that the pattern value will be bitwise AND'ed with to determine whether the light is displayed.
		/// </param>
		/// <param name="colorMap">
		/// A mapping of numeric values to their equivalents when represented as an RGB value ('colors').
		/// </param>
        internal LightChannel(string channelName, LightPatternChannel pattern, uint patternMask, IDictionary<int, int> colorMap)
			: base(channelName)
		{
			// The brush is created once and only its Color changes afterwards, so bindings to Fill
			// keep the same object.
			this.Fill = new SolidColorBrush(Colors.Black);
			m_pattern = pattern;
			if (m_pattern != null)
				m_pattern.ValueChanged += new EventHandler(m_pattern_ValueChanged);
			m_patternMask = patternMask;
			m_colorMap = colorMap;
		}

        internal LightChannel(uint argb, LightPatternChannel pattern, uint patternMask)
            : base(String.Empty)
        {
            // Only the low 24 bits are used and the alpha byte is dropped. For example, 0x80FF8000
            // gives R=0xFF, G=0x80, B=0x00, fully opaque. Fixed-colour lights consume no channel.
            m_fixedColor = Color.FromRgb((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);

            this.Fill = new SolidColorBrush(Colors.Black);
            m_pattern = pattern;
            if (pattern != null)
                m_pattern.ValueChanged += new EventHandler(m_pattern_ValueChanged);
            m_patternMask = patternMask;
        }

        #endregion Constructors

        #region Methods

        protected override void Dispose(bool disposing)
        {
            // Detaches from the pattern before the base clears the channel.
            if (disposing && m_pattern != null)
            {
                m_pattern.ValueChanged -= m_pattern_ValueChanged;
                m_pattern = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnValueChanged()
        {
            UpdateValue();
        }

        protected override void OnIsDisplayVisibleChanged()
        {
            // Recomputes the fill skipped while hidden.
            if (IsDisplayVisible)
            {
                if (m_updatePending)
                    UpdateValue();
            }
        }

		private void m_pattern_ValueChanged(object sender, EventArgs e)
		{
			UpdateValue();
        }

        private void UpdateValue()
        {
            if (IsDisplayVisible)
            {
                Color fillValue = Colors.Black;
                // Lit when there is no pattern, or when every bit of the mask is set in the
                // pattern value. For example, with mask 0x4, value 6 lights and value 3 does not.
                // A pattern with no value leaves the light black.
                if (m_pattern == null || (m_pattern.Value.HasValue &&
                    (((uint)m_pattern.Value.Value & m_patternMask) == m_patternMask)))
                {
                    if (m_fixedColor.HasValue)
                    {
                        fillValue = m_fixedColor.Value;
                    }
                    else
                    {
                        if (Value.HasValue)
                        {
                            // The value is truncated to an integer and then looked up in the map.
                            // Unmapped values are used directly as 0xRRGGBB, so 16711680
                            // (0xFF0000) gives red.
                            uint color = (uint)Value.Value;
                            int mapped;
                            if (m_colorMap != null && m_colorMap.TryGetValue((int)color, out mapped))
                                color = (uint)mapped;
                            fillValue = Color.FromRgb((byte)(color >> 16), (byte)(color >> 8), (byte)color); 
                        }
                    }
                }

                Fill.Color = fillValue;
                m_updatePending = false;
            }
            else
            {
                // While hidden, only records that Fill needs recomputing on becoming visible.
                m_updatePending = true;
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets a <see cref="SolidColorBrush"/> having the correct color when the channel's controlling
        /// pattern is active or absent, or black if the controlling pattern is inactive or the current
        /// value of the channel is null.
        /// </summary>
        public SolidColorBrush Fill { get; private set; }

        #endregion Properties
    }
}
