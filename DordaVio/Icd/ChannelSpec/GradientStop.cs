using System;
using System.Windows.Media;
using DordaVio.Icd.Controls;

namespace DordaVio.Icd.ChannelSpec
{
    /// <summary>
    /// One stop of a channel's colour gradient: from <see cref="Value"/> upwards the channel is
    /// shown in <see cref="Color"/> (or blends towards the next stop when the channel interpolates).
    /// </summary>
    public class GradientStop : IGradientStop
    {
        private double m_value;
        private Color m_color;

        public double Value
        {
            get { return m_value; }
            set
            {
                if (value != m_value)
                {
                    m_value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ValueChanged;

        public Color Color
        {
            get { return m_color; }
            set
            {
                if (value != m_color)
                {
                    m_color = value;
                    ColorChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ColorChanged;
    }
}
