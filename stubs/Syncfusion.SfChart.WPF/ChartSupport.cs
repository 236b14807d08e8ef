// Stand-in for the small types of Syncfusion's WPF chart (Syncfusion.UI.Xaml.Charts): the range of
// values an axis shows, the event arguments of charts, axes and track balls, and axis label styles.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// A closed range of values; NaN bounds make it empty.
    /// </summary>
    public struct DoubleRange
    {
        public DoubleRange(double start, double end)
        {
            Start = Math.Min(start, end);
            End = Math.Max(start, end);
            if (double.IsNaN(start) || double.IsNaN(end))
                Start = End = double.NaN;
        }

        public static DoubleRange Empty => new DoubleRange(double.NaN, double.NaN);

        public double Start { get; }

        public double End { get; }

        public double Delta => End - Start;

        public bool IsEmpty => double.IsNaN(Start) || double.IsNaN(End);

        public bool Inside(double value) => value >= Start && value <= End;

        internal static DoubleRange Union(DoubleRange first, DoubleRange second)
        {
            if (first.IsEmpty)
                return second;
            if (second.IsEmpty)
                return first;
            return new DoubleRange(Math.Min(first.Start, second.Start), Math.Max(first.End, second.End));
        }
    }

    public enum NumericalPadding
    {
        None,
        Round,
        Additional
    }

    public class ActualRangeChangedEventArgs : EventArgs
    {
        internal ActualRangeChangedEventArgs(object actualMinimum, object actualMaximum)
        {
            ActualMinimum = actualMinimum;
            ActualMaximum = actualMaximum;
        }

        public object ActualMinimum { get; set; }

        public object ActualMaximum { get; set; }
    }

    public class VisibleRangeChangedEventArgs : EventArgs
    {
    }

    public class LabelCreatedEventArgs : EventArgs
    {
        internal LabelCreatedEventArgs(ChartAxisLabel axisLabel)
        {
            AxisLabel = axisLabel;
        }

        public ChartAxisLabel AxisLabel { get; }
    }

    public class ZoomChangingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class PanChangingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class PositionChangingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The font and colour of an axis' labels.
    /// </summary>
    public class LabelStyle
    {
        public FontFamily FontFamily { get; set; }

        public double FontSize { get; set; }

        public Brush Foreground { get; set; }
    }

    /// <summary>
    /// Tick and label styles that replace the axis' own between Start and End.
    /// </summary>
    public class ChartAxisRangeStyle
    {
        public double Start { get; set; } = double.NaN;

        public double End { get; set; } = double.NaN;

        public Style MajorTickLineStyle { get; set; }

        public Style MinorTickLineStyle { get; set; }

        public LabelStyle LabelStyle { get; set; }
    }

    public class ChartAxisRangeStyleCollection : ObservableCollection<ChartAxisRangeStyle>
    {
    }

    /// <summary>
    /// One label of an axis: where it stands, what it shows and the value it stands for.
    /// </summary>
    public class ChartAxisLabel
    {
        public ChartAxisLabel(double position, object labelContent, double actualValue)
        {
            Position = position;
            LabelContent = labelContent;
            ActualValue = actualValue;
        }

        public double Position { get; set; }

        public object LabelContent { get; set; }

        public double ActualValue { get; set; }

        /// <summary>The axis showing the label.</summary>
        internal ChartAxis ChartAxis { get; set; }
    }
}
