// Stand-in for the axes of Syncfusion's WPF chart (Syncfusion.UI.Xaml.Charts): an axis maps the
// values of its series onto the chart's plot area, zoomed by ZoomFactor and ZoomPosition, and
// draws its ticks and labels. The chart (SfChart) lays axes out and tells them their ranges.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.UI.Xaml.Charts
{
    public abstract class ChartAxis : Control
    {
        /// <summary>An empty template, so that the template of an axis is applied (OnApplyTemplate) while the axis draws itself.</summary>
        private static readonly ControlTemplate s_template = new ControlTemplate(typeof(ChartAxis)) { VisualTree = new FrameworkElementFactory(typeof(Canvas)) };

        public static readonly DependencyProperty HeaderProperty = Register("Header", typeof(object), null);
        public static readonly DependencyProperty LabelFormatProperty = Register("LabelFormat", typeof(string), null);
        public static readonly DependencyProperty PlotOffsetStartProperty = Register("PlotOffsetStart", typeof(double), 0.0);
        public static readonly DependencyProperty PlotOffsetEndProperty = Register("PlotOffsetEnd", typeof(double), 0.0);
        public static readonly DependencyProperty ZoomPositionProperty = Register("ZoomPosition", typeof(double), 0.0);
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(ChartAxis),
            new PropertyMetadata(1.0, OnRangeSettingChanged, CoerceZoomFactor));
        public static readonly DependencyProperty EnableAutoIntervalOnZoomingProperty = Register("EnableAutoIntervalOnZooming", typeof(bool), true);
        public static readonly DependencyProperty LabelExtentProperty = Register("LabelExtent", typeof(double), 0.0);
        public static readonly DependencyProperty TickLineSizeProperty = Register("TickLineSize", typeof(double), 6.0);
        public static readonly DependencyProperty SmallTicksPerIntervalProperty = Register("SmallTicksPerInterval", typeof(int), 0);
        public static readonly DependencyProperty MajorTickLineStyleProperty = Register("MajorTickLineStyle", typeof(Style), null);
        public static readonly DependencyProperty MinorTickLineStyleProperty = Register("MinorTickLineStyle", typeof(Style), null);
        public static readonly DependencyProperty LabelStyleProperty = Register("LabelStyle", typeof(LabelStyle), null);
        public static readonly DependencyProperty ShowGridLinesProperty = Register("ShowGridLines", typeof(bool), true);

        /// <summary>Registers a property whose change redraws the axis and, for range settings, the chart.</summary>
        internal static DependencyProperty Register(string name, Type type, object defaultValue, Type owner = null)
        {
            return DependencyProperty.Register(name, type, owner ?? typeof(ChartAxis), new FrameworkPropertyMetadata(defaultValue,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnRangeSettingChanged));
        }

        /// <summary>Limits, interval, padding and zoom change the ranges; plot offsets move the series.</summary>
        internal static void OnRangeSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var axis = (ChartAxis)d;
            switch (e.Property.Name)
            {
                case "Minimum":
                case "Maximum":
                case "Interval":
                case "RangePadding":
                case "ZoomFactor":
                case "ZoomPosition":
                    axis.Area?.UpdateArea();
                    break;
                case "PlotOffsetStart":
                case "PlotOffsetEnd":
                case "ShowGridLines":
                    axis.Area?.InvalidateSeries();
                    break;
            }
        }

        /// <summary>
        /// A zoom is asked of the chart first (ZoomChanging); a cancelled one keeps the old factor.
        /// </summary>
        private static object CoerceZoomFactor(DependencyObject d, object baseValue)
        {
            var axis = (ChartAxis)d;
            if (axis.Area != null && (double)baseValue != axis.ZoomFactor && axis.Area.IsZoomCancelled())
                return axis.ZoomFactor;
            return baseValue;
        }

        protected ChartAxis()
        {
            Template = s_template;
        }

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public string LabelFormat { get => (string)GetValue(LabelFormatProperty); set => SetValue(LabelFormatProperty, value); }

        public double PlotOffsetStart { get => (double)GetValue(PlotOffsetStartProperty); set => SetValue(PlotOffsetStartProperty, value); }

        public double PlotOffsetEnd { get => (double)GetValue(PlotOffsetEndProperty); set => SetValue(PlotOffsetEndProperty, value); }

        /// <summary>Where the visible part starts, as a fraction (0 to 1) of the whole range.</summary>
        public double ZoomPosition { get => (double)GetValue(ZoomPositionProperty); set => SetValue(ZoomPositionProperty, value); }

        /// <summary>The visible part, as a fraction (0 to 1) of the whole range.</summary>
        public double ZoomFactor { get => (double)GetValue(ZoomFactorProperty); set => SetValue(ZoomFactorProperty, value); }

        public bool EnableAutoIntervalOnZooming { get => (bool)GetValue(EnableAutoIntervalOnZoomingProperty); set => SetValue(EnableAutoIntervalOnZoomingProperty, value); }

        /// <summary>The room given to the labels of a vertical axis; 0 sizes it to its labels.</summary>
        public double LabelExtent { get => (double)GetValue(LabelExtentProperty); set => SetValue(LabelExtentProperty, value); }

        public double TickLineSize { get => (double)GetValue(TickLineSizeProperty); set => SetValue(TickLineSizeProperty, value); }

        public int SmallTicksPerInterval { get => (int)GetValue(SmallTicksPerIntervalProperty); set => SetValue(SmallTicksPerIntervalProperty, value); }

        public Style MajorTickLineStyle { get => (Style)GetValue(MajorTickLineStyleProperty); set => SetValue(MajorTickLineStyleProperty, value); }

        public Style MinorTickLineStyle { get => (Style)GetValue(MinorTickLineStyleProperty); set => SetValue(MinorTickLineStyleProperty, value); }

        public LabelStyle LabelStyle { get => (LabelStyle)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }

        /// <summary>Whether the chart draws a grid line across the plot area at each label.</summary>
        public bool ShowGridLines { get => (bool)GetValue(ShowGridLinesProperty); set => SetValue(ShowGridLinesProperty, value); }

        public ChartAxisRangeStyleCollection RangeStyles { get; set; } = new ChartAxisRangeStyleCollection();

        public ObservableCollection<ChartAxisLabel> VisibleLabels { get; } = new ObservableCollection<ChartAxisLabel>();

        /// <summary>The values in view: the actual range, zoomed.</summary>
        public DoubleRange VisibleRange { get; private set; } = DoubleRange.Empty;

        /// <summary>Where the chart placed the axis.</summary>
        public Rect ArrangeRect { get; internal set; }

        public event EventHandler<ActualRangeChangedEventArgs> ActualRangeChanged;

        public event EventHandler<LabelCreatedEventArgs> LabelCreated;

        /// <summary>The chart the axis belongs to.</summary>
        internal SfChart Area { get; set; }

        internal DoubleRange ActualRange { get; private set; } = DoubleRange.Empty;

        /// <summary>The range the axis shows for its series' values (its own limits and padding applied).</summary>
        internal virtual DoubleRange ApplyRangeSettings(DoubleRange dataRange)
        {
            return dataRange;
        }

        /// <summary>The distance between labels.</summary>
        internal virtual double GetInterval(DoubleRange range)
        {
            return NiceInterval(range.Delta);
        }

        /// <summary>
        /// The interval here depends only on the width of the range and aims at no more than about
        /// eight labels, whereas Syncfusion's axis also weighs its length on screen (MaximumLabels
        /// per 100 pixels). For a delta of 37 the step is 10^floor(log10(7.4)) = 1; 37/1 and 37/2
        /// are above 8 while 37/5 = 7.4 is not, so the interval is 5.
        /// </summary>
        internal static double NiceInterval(double delta)
        {
            if (!(delta > 0) || double.IsInfinity(delta))
                return 1;
            var step = Math.Pow(10, Math.Floor(Math.Log10(delta / 5)));
            foreach (var multiple in new[] { 1.0, 2.0, 5.0, 10.0 })
            {
                if (delta / (step * multiple) <= 8)
                    return step * multiple;
            }
            return step * 10;
        }

        /// <summary>
        /// Takes the range of the axis' series, raising ActualRangeChanged when it moved, and works
        /// out the zoomed visible range and its labels.
        /// </summary>
        internal void UpdateRange(DoubleRange dataRange)
        {
            var actual = ApplyRangeSettings(dataRange);
            if (actual.Start != ActualRange.Start || actual.End != ActualRange.End)
            {
                ActualRange = actual;
                ActualRangeChanged?.Invoke(this, new ActualRangeChangedEventArgs(actual.IsEmpty ? null : (object)actual.Start, actual.IsEmpty ? null : (object)actual.End));
            }
            var start = ActualRange.Start + ZoomPosition * ActualRange.Delta;
            VisibleRange = new DoubleRange(start, start + ZoomFactor * ActualRange.Delta);

            VisibleLabels.Clear();
            if (!VisibleRange.IsEmpty)
                GenerateVisibleLabels();
            foreach (var label in VisibleLabels)
            {
                label.ChartAxis = this;
                LabelCreated?.Invoke(this, new LabelCreatedEventArgs(label));
            }
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// One label at every interval inside the visible range.
        /// </summary>
        protected virtual void GenerateVisibleLabels()
        {
            var range = VisibleRange;
            var interval = GetInterval(range);
            for (var value = Math.Ceiling(range.Start / interval) * interval; value <= range.End + interval * 1e-9; value += interval)
            {
                VisibleLabels.Add(new ChartAxisLabel(value, value.ToString(LabelFormat, CultureInfo.CurrentCulture), value));
            }
        }

        internal bool IsHorizontal => Area != null && Area.PrimaryAxis == this;

        /// <summary>The range style over a position, whose styles replace the axis' own there.</summary>
        private ChartAxisRangeStyle RangeStyleAt(double position)
        {
            return RangeStyles?.LastOrDefault(r => position >= r.Start && position <= r.End);
        }

        private FormattedText Text(ChartAxisLabel label)
        {
            var rangeStyle = RangeStyleAt(label.Position);
            var style = rangeStyle != null ? rangeStyle.LabelStyle : LabelStyle;
            return new FormattedText(Convert.ToString(label.LabelContent, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(style?.FontFamily ?? FontFamily, FontStyle, FontWeight, FontStretch), style?.FontSize > 0 ? style.FontSize : FontSize,
                style?.Foreground ?? Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private Brush TickBrush(double position)
        {
            var rangeStyle = RangeStyleAt(position);
            var style = rangeStyle != null ? rangeStyle.MajorTickLineStyle : MajorTickLineStyle;
            var stroke = style?.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == Shape.StrokeProperty);
            return stroke?.Value as Brush ?? Foreground;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var line = FontSize * FontFamily.LineSpacing;
            var header = Header == null ? 0 : line;
            if (IsHorizontal)
                return new Size(0, TickLineSize + line + header);
            var labels = LabelExtent > 0 ? LabelExtent : VisibleLabels.Select(l => Text(l).Width).DefaultIfEmpty(0).Max() + TickLineSize + 2;
            return new Size(labels + header, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Area == null)
                return;
            var pen = new Pen(Foreground, 1);
            var header = Header == null ? null : new FormattedText(Header.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            if (IsHorizontal)
            {
                drawingContext.DrawLine(pen, new Point(0, 0), new Point(ActualWidth, 0));
                foreach (var label in VisibleLabels)
                {
                    var x = Area.ValueToPoint(this, label.Position);
                    var text = Text(label);
                    drawingContext.DrawLine(new Pen(TickBrush(label.Position), 1), new Point(x, 0), new Point(x, TickLineSize));
                    drawingContext.DrawText(text, new Point(x - text.Width / 2, TickLineSize));
                }
                if (header != null)
                    drawingContext.DrawText(header, new Point((ActualWidth - header.Width) / 2, ActualHeight - header.Height));
            }
            else
            {
                drawingContext.DrawLine(pen, new Point(ActualWidth, 0), new Point(ActualWidth, ActualHeight));
                foreach (var label in VisibleLabels)
                {
                    var y = Area.ValueToPoint(this, label.Position);
                    var text = Text(label);
                    drawingContext.DrawLine(new Pen(TickBrush(label.Position), 1), new Point(ActualWidth - TickLineSize, y), new Point(ActualWidth, y));
                    drawingContext.DrawText(text, new Point(ActualWidth - TickLineSize - 2 - text.Width, y - text.Height / 2));
                }
                if (header != null)
                {
                    drawingContext.PushTransform(new RotateTransform(-90));
                    drawingContext.DrawText(header, new Point(-(ActualHeight + header.Width) / 2, 0));
                    drawingContext.Pop();
                }
            }
        }
    }

    public interface IRangeAxis
    {
        DoubleRange Range { get; }
    }

    public abstract class RangeAxisBase : ChartAxis, IRangeAxis
    {
        public DoubleRange Range => VisibleRange;
    }

    /// <summary>
    /// An axis of numbers, with optional fixed limits and interval and a padding of its data range.
    /// </summary>
    public class NumericalAxis : RangeAxisBase
    {
        public static readonly DependencyProperty MinimumProperty = Register("Minimum", typeof(double?), null, typeof(NumericalAxis));
        public static readonly DependencyProperty MaximumProperty = Register("Maximum", typeof(double?), null, typeof(NumericalAxis));
        public static readonly DependencyProperty IntervalProperty = Register("Interval", typeof(double?), null, typeof(NumericalAxis));
        public static readonly DependencyProperty RangePaddingProperty = Register("RangePadding", typeof(NumericalPadding), NumericalPadding.Round, typeof(NumericalAxis));

        public double? Minimum { get => (double?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double? Interval { get => (double?)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }

        public NumericalPadding RangePadding { get => (NumericalPadding)GetValue(RangePaddingProperty); set => SetValue(RangePaddingProperty, value); }

        internal override double GetInterval(DoubleRange range)
        {
            return Interval > 0 ? Interval.Value : NiceInterval(range.Delta);
        }

        /// <summary>
        /// Round widens the data range out to whole intervals, Additional by one more interval each
        /// way; a fixed Minimum or Maximum replaces that end.
        /// </summary>
        internal override DoubleRange ApplyRangeSettings(DoubleRange dataRange)
        {
            var start = dataRange.Start;
            var end = dataRange.End;
            if (!dataRange.IsEmpty && RangePadding != NumericalPadding.None && !IsHorizontal)
            {
                var interval = GetInterval(dataRange.Delta > 0 ? dataRange : new DoubleRange(start - 1, end + 1));
                start = Math.Floor(start / interval) * interval;
                end = Math.Ceiling(end / interval) * interval;
                if (RangePadding == NumericalPadding.Additional || start == end)
                {
                    start -= interval;
                    end += interval;
                }
            }
            else if (IsHorizontal && start == end)
            {
                start -= 0.5;
                end += 0.5;
            }
            return new DoubleRange(Minimum ?? start, Maximum ?? end);
        }
    }
}
