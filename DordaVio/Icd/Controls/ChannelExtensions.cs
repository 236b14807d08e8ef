using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// The rules that turn a channel's specification (range, alarm limits, ticks, snapping,
    /// gradient, bit fields, label format) into what the dash controls show.
    /// </summary>
    public static class ChannelExtensions
    {
        /// <summary>
        /// Maximum less Minimum.
        /// </summary>
        public static double GetValueRange(this IChannel channel)
        {
            return channel.Maximum - channel.Minimum;
        }

        /// <summary>
        /// Where <paramref name="value"/> lies on the channel's scale, from 0 (Minimum) to 1 (Maximum),
        /// clamped to that range. In <see cref="ProportionMode.Custom"/> the scale runs through the
        /// ticks' values and percentages; otherwise it is linear. A zero range gives 0.
        /// </summary>
        public static double GetProportion(this IChannel channel, double value)
        {
            if (channel.ProportionMode == ProportionMode.Custom)
            {
                List<ITick> ticks = channel.Ticks?.OrderBy(t => t.Value).ToList();
                if (ticks != null && ticks.Count > 1)
                {
                    if (value <= ticks[0].Value)
                        return Clamp(ticks[0].Percentage / 100);
                    for (int i = 1; i < ticks.Count; i++)
                    {
                        if (value <= ticks[i].Value)
                        {
                            ITick low = ticks[i - 1];
                            ITick high = ticks[i];
                            double fraction = high.Value != low.Value ? (value - low.Value) / (high.Value - low.Value) : 1;
                            return Clamp((low.Percentage + (high.Percentage - low.Percentage) * fraction) / 100);
                        }
                    }
                    return Clamp(ticks[ticks.Count - 1].Percentage / 100);
                }
            }

            double range = channel.GetValueRange();
            return range != 0 ? Clamp((value - channel.Minimum) / range) : 0;
        }

        private static double Clamp(double proportion)
        {
            return Math.Max(0, Math.Min(1, proportion));
        }

        /// <summary>
        /// True when alarms are enabled and the value lies above AlarmMaximum or below AlarmMinimum.
        /// </summary>
        public static bool GetIsAlarmed(this IChannel channel)
        {
            double? value = channel.Value;
            return channel.AlarmEnabled && value.HasValue && (value.Value > channel.AlarmMaximum || value.Value < channel.AlarmMinimum);
        }

        /// <summary>
        /// The label format with <see cref="LabelFormatTokens.Name"/> and <see cref="LabelFormatTokens.Unit"/>
        /// replaced by the channel's name and user unit; an empty format gives the name.
        /// </summary>
        public static string GetDisplayName(this IChannel channel, string labelFormat)
        {
            return FormatLabel(labelFormat, channel.Name, channel.UserUnit);
        }

        /// <summary>
        /// The label format filled with the alarm's name and the user unit of its display channel.
        /// </summary>
        public static string GetDisplayName(this IAlarm alarm, string labelFormat)
        {
            return FormatLabel(labelFormat, alarm.Name, alarm.DisplayChannel?.UserUnit);
        }

        private static string FormatLabel(string labelFormat, string name, string unit)
        {
            if (string.IsNullOrEmpty(labelFormat))
                return name ?? string.Empty;
            return labelFormat.Replace(LabelFormatTokens.Name, name ?? string.Empty).Replace(LabelFormatTokens.Unit, unit ?? string.Empty);
        }

        /// <summary>
        /// The (snapped) value as text: the texts of the channel's bit fields for it, else the number
        /// with the channel's decimal places; null when the channel has no value.
        /// </summary>
        public static string GetDisplayValue(this IChannel channel)
        {
            double? value = channel.SnappedValue ?? channel.Value;
            if (!value.HasValue)
                return null;

            if (channel.BitFields != null && channel.BitFields.Count > 0)
            {
                uint raw = unchecked((uint)(long)value.Value);
                return string.Join(" ", channel.BitFields.Select(field =>
                    field.Entries?.FirstOrDefault(entry => unchecked((uint)entry.Value) == (raw & field.Bitmask))?.Text ?? field.DefaultText));
            }

            return value.Value.ToString("F" + Math.Max(0, channel.DecimalPlaces), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The gradient colour at <paramref name="value"/>: the colour of the last stop at or below it
        /// (the first stop's below all stops), blended towards the next stop when the channel
        /// interpolates its gradient. Without stops, the channel's colour.
        /// </summary>
        public static Color GetColorAtValue(this IChannel channel, double value)
        {
            List<IGradientStop> stops = channel.Gradient?.Cast<IGradientStop>().OrderBy(s => s.Value).ToList();
            if (stops == null || stops.Count == 0)
                return channel.Color;

            int index = 0;
            while (index + 1 < stops.Count && stops[index + 1].Value <= value)
                index++;

            IGradientStop stop = stops[index];
            if (!channel.InterpolateGradient || index + 1 == stops.Count || value <= stop.Value)
                return stop.Color;

            IGradientStop next = stops[index + 1];
            double fraction = (value - stop.Value) / (next.Value - stop.Value);
            Func<byte, byte, byte> blend = (a, b) => (byte)Math.Round(a + (b - a) * fraction);
            return Color.FromArgb(blend(stop.Color.A, next.Color.A), blend(stop.Color.R, next.Color.R), blend(stop.Color.G, next.Color.G), blend(stop.Color.B, next.Color.B));
        }

        /// <summary>
        /// The label of a tick: its value rounded to the channel's tick precision.
        /// </summary>
        public static string GetTickLabel(this IChannel channel, double value, TickType tickType)
        {
            return Math.Round(value, Precision(channel)).ToString(CultureInfo.CurrentCulture);
        }

        private static int Precision(IChannel channel)
        {
            return Math.Max(0, Math.Min(15, channel.TickPrecision));
        }

        /// <summary>
        /// Ticks from Minimum to Maximum: majors every MajorIncrement, minors every MinorIncrement
        /// where no major is, each placed by percentage of the range, labelled when its type's labels
        /// are shown and coloured by the tick colour source (per tick for a gradient). At most
        /// MaxTickCount ticks; none for an empty range or increments not above zero.
        /// </summary>
        public static IEnumerable<ITick> GetTicks(this IChannel channel)
        {
            List<ITick> ticks = new List<ITick>();
            double minimum = channel.Minimum;
            double range = channel.GetValueRange();
            if (range <= 0)
                return ticks;

            double tolerance = Math.Pow(10, -Precision(channel));
            double major = channel.MajorIncrement;
            AddTicks(channel, ticks, TickType.Major, major, v => false);
            AddTicks(channel, ticks, TickType.Minor, channel.MinorIncrement,
                v => major > 0 && Math.Abs(Math.IEEERemainder(v - minimum, major)) < tolerance);
            return ticks.OrderBy(t => t.Value).Take(channel.MaxTickCount).ToList();
        }

        private static void AddTicks(IChannel channel, List<ITick> ticks, TickType tickType, double increment, Func<double, bool> skip)
        {
            if (increment <= 0)
                return;

            double minimum = channel.Minimum;
            double range = channel.GetValueRange();
            double tolerance = Math.Pow(10, -Precision(channel));
            bool showLabel = tickType == TickType.Major ? channel.ShowMajorLabels : channel.ShowMinorLabels;
            IColorSource colorSource = channel.TickColorSource;
            int count = 0;
            for (int i = 0; count < channel.MaxTickCount; i++)
            {
                double value = minimum + i * increment;
                if (value > channel.Maximum + tolerance)
                    break;
                if (skip(value))
                    continue;

                Color color = colorSource == null ? channel.Color
                    : colorSource.ColorSourceType == ColorSourceType.Gradient ? channel.GetColorAtValue(value)
                    : colorSource.GetColor(channel.Color, channel);
                ticks.Add(new Tick
                {
                    Value = value,
                    Percentage = (value - minimum) / range * 100.0,
                    TickType = tickType,
                    Label = showLabel ? channel.GetTickLabel(value, tickType) : string.Empty,
                    Color = color,
                });
                count++;
            }
        }

        /// <summary>
        /// <paramref name="value"/> moved onto a tick as the channel's snap mode says: the closest
        /// tick, the highest tick at or below it, or the lowest tick at or above it (compared at the
        /// tick precision). Unchanged when snapping is off or no such tick exists.
        /// </summary>
        public static double Snap(this IChannel channel, double value)
        {
            TickSnapMode mode = channel.TickSnapMode;
            List<double> ticks = mode == TickSnapMode.Off ? null : channel.Ticks?.Select(t => t.Value).ToList();
            if (ticks == null || ticks.Count == 0)
                return value;

            int precision = Precision(channel);
            double rounded = Math.Round(value, precision);
            switch (mode)
            {
                case TickSnapMode.Closest:
                    return ticks.OrderBy(t => Math.Abs(t - value)).First();
                case TickSnapMode.Floor:
                    List<double> below = ticks.Where(t => Math.Round(t, precision) <= rounded).ToList();
                    return below.Count > 0 ? below.Max() : value;
                case TickSnapMode.Ceiling:
                    List<double> above = ticks.Where(t => Math.Round(t, precision) >= rounded).ToList();
                    return above.Count > 0 ? above.Min() : value;
                default:
                    return value;
            }
        }
    }
}
