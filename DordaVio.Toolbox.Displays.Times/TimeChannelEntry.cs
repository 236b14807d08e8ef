using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.GridDisplay;

namespace DordaVio.Toolbox.Displays.Times
{
    /// <summary>
    /// One row of the <see cref="TimeChannelsDisplay"/>: a Time or TimeUTC channel, and its value at
    /// the display's reference time shown as a date and a time.
    /// </summary>
    internal class TimeChannelEntry : RowEntry
    {
        /// <summary>
        /// TimeUTC channels hold unix seconds.
        /// </summary>
        private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly TimeChannelsDisplay m_display;
        private ChannelDataItem m_channel;

        public TimeChannelEntry(TimeChannelsDisplay display, bool isHeader)
            : base(isHeader)
        {
            m_display = display;
            // Caption, Date and Time, in the order of the display's Columns.
            Values = new object[] { "-", "-", "No Value" };
        }

        public string Caption { get { return Values[0] as string; } set { Values[0] = value; } }
        public string Date { get { return Values[1] as string; } set { Values[1] = value; } }
        public string Time { get { return Values[2] as string; } set { Values[2] = value; } }
        public Color Color { get; set; }
        public QuantifiedName Name { get; set; }

        /// <summary>
        /// Gets or sets the channel shown; setting it takes the row's name, caption and colour from
        /// the channel, and a null unhooks the row from it.
        /// </summary>
        public ChannelDataItem Channel
        {
            get { return m_channel; }
            set
            {
                if (value != m_channel)
                {
                    if (m_channel != null)
                    {
                        m_channel.ColorChanged -= m_channel_ColorChanged;
                        m_channel.DataChanged -= m_channel_DataChanged;
                    }

                    m_channel = value;

                    if (m_channel != null)
                    {
                        m_channel.ColorChanged += m_channel_ColorChanged;
                        m_channel.DataChanged += m_channel_DataChanged;
                        Name = m_channel.Name;
                        Caption = m_channel.Name.Name;
                        Color = m_channel.Color;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the channel's value at the given time. A TimeUTC value is a date and a clock time;
        /// a Time value is a count of seconds, written as the whole count of the largest unit of the
        /// display's time format followed by the format's smaller parts.
        /// </summary>
        internal void Update(long time)
        {
            double value = 0;
            Channel channel = m_channel == null ? null : m_channel.Channel;
            if (channel == null || !channel.GetValueAtTime(time, ref value))
            {
                Date = "No Value";
                Time = "No Value";
                return;
            }

            if (Name.Quantity == Quantity.TimeUTC)
            {
                var stamp = s_unixEpoch.AddSeconds(value);
                switch (m_display.DateDisplayFormat)
                {
                    case TimeChannelsDisplay.DateFormat.None:
                        Date = string.Empty;
                        break;
                    case TimeChannelsDisplay.DateFormat.Short:
                        Date = stamp.ToShortDateString();
                        break;
                    case TimeChannelsDisplay.DateFormat.Long:
                        Date = stamp.ToLongDateString();
                        break;
                }
                Time = Format(stamp, m_display.UnixTimeFormatString);
            }
            else
            {
                var span = TimeSpan.FromSeconds(Math.Abs(value));
                string whole;
                switch (m_display.TimeDisplayFormat)
                {
                    case TimeChannelsDisplay.HourFormat.Seconds:
                        whole = (long)span.TotalSeconds + ".";
                        break;
                    case TimeChannelsDisplay.HourFormat.Minutes:
                        whole = (long)span.TotalMinutes + ":";
                        break;
                    case TimeChannelsDisplay.HourFormat.Hours:
                        whole = (long)span.TotalHours + ":";
                        break;
                    default:
                        whole = (long)span.TotalDays + " ";
                        break;
                }
                Date = string.Empty;
                Time = (value < 0 ? "-" : string.Empty) + whole + Format(new DateTime(span.Ticks), m_display.TimeFormatString);
            }
        }

        /// <summary>
        /// A one-letter custom format needs a leading %, or it is read as a standard format.
        /// </summary>
        private static string Format(DateTime stamp, string format)
        {
            return string.IsNullOrEmpty(format) ? string.Empty : stamp.ToString(format.Length == 1 ? "%" + format : format);
        }

        private void m_channel_ColorChanged(object sender, EventArgs e)
        {
            Color = m_channel.Color;
            m_display.SetDirty();
        }

        private void m_channel_DataChanged(object sender, EventArgs e)
        {
            m_display.SetDirty();
        }

        /// <summary>
        /// Paints the entry as the Time Of Day rows are painted: a colour swatch before the first
        /// visible column of a channel row, the value column right aligned.
        /// </summary>
        public override void Paint(Graphics g, Font font, SolidBrush foreBrush, Pen gridPen, Rectangle[] paintRects, int column, bool isPrinting)
        {
            var paintRect = paintRects[column];

            if (!IsHeader && paintRects.First(r => (r.Width > 0)) == paintRect)
            {
                int diameter = paintRect.Height;

                var oldMode = g.SmoothingMode;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Brush brush = new SolidBrush(Color))
                {
                    g.DrawEllipse(gridPen, paintRect.X + 1, paintRect.Y + 1, diameter - 2, diameter - 2);
                    g.FillEllipse(brush, paintRect.X + 2, paintRect.Y + 2, diameter - 4, diameter - 4);
                }
                g.SmoothingMode = oldMode;

                paintRect = new Rectangle(paintRect.X + diameter, paintRect.Y, paintRect.Width - diameter, paintRect.Height);
            }

            paintRect = new Rectangle(paintRect.Left + LeftBorder, paintRect.Y + 1, paintRect.Width - LeftBorder - RightBorder, paintRect.Height - 1);

            if (!isPrinting)
            {
                TextRenderer.DrawText(g, Values[column] as string, font, paintRect, foreBrush.Color, (column != 2) ? s_headerTextFormatFlags : s_valueTextFormatFlags);
            }
            else
            {
                g.DrawString(Values[column] as string, font, foreBrush, RectangleF.FromLTRB(paintRect.Left, paintRect.Top, paintRect.Right, paintRect.Bottom), (column != 2) ? s_headerStringFormat : s_valueStringFormat);
            }
        }
    }
}
