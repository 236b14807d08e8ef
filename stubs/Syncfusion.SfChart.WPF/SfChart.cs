// Stand-in for SfChart of Syncfusion's WPF chart (Syncfusion.UI.Xaml.Charts): it holds series,
// axes and behaviors, works out each axis' range from the series on it, lays the axes around the
// plot area and passes mouse input to its behaviors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Syncfusion.UI.Xaml.Charts
{
    public class SfChart : Control, IDisposable
    {
        public static readonly DependencyProperty PrimaryAxisProperty = DependencyProperty.Register("PrimaryAxis", typeof(ChartAxis), typeof(SfChart),
            new PropertyMetadata(null, OnAxisChanged));
        public static readonly DependencyProperty SecondaryAxisProperty = DependencyProperty.Register("SecondaryAxis", typeof(RangeAxisBase), typeof(SfChart),
            new PropertyMetadata(null, OnAxisChanged));

        private readonly VisualCollection m_visuals;
        private readonly List<FrameworkElement> m_logicalChildren = new List<FrameworkElement>();
        private int m_suspendCount;
        private bool m_isUpdating;
        private bool m_isUpdatePending;
        private bool m_isAxesSyncPending;

        public SfChart()
        {
            m_visuals = new VisualCollection(this);
            AdorningCanvas = new Canvas { ClipToBounds = true };
            Series.CollectionChanged += Series_CollectionChanged;
            Axes.CollectionChanged += Axes_CollectionChanged;
            Behaviors.CollectionChanged += Behaviors_CollectionChanged;
            SizeChanged += (sender, e) =>
            {
                foreach (var behavior in Behaviors)
                    behavior.OnSizeChanged(e);
            };
            SyncVisuals();
        }

        /// <summary>The horizontal axis.</summary>
        public ChartAxis PrimaryAxis { get => (ChartAxis)GetValue(PrimaryAxisProperty); set => SetValue(PrimaryAxisProperty, value); }

        /// <summary>The vertical axis of the series that have none of their own.</summary>
        public RangeAxisBase SecondaryAxis { get => (RangeAxisBase)GetValue(SecondaryAxisProperty); set => SetValue(SecondaryAxisProperty, value); }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        /// <summary>Every axis in the chart: the primary and secondary ones and those of the series.</summary>
        public ObservableCollection<ChartAxis> Axes { get; } = new ObservableCollection<ChartAxis>();

        public ObservableCollection<ChartBehavior> Behaviors { get; } = new ObservableCollection<ChartBehavior>();

        /// <summary>The plot area, inside the axes.</summary>
        public Rect SeriesClipRect { get; private set; }

        public event EventHandler<ZoomChangingEventArgs> ZoomChanging;

        /// <summary>Raised by a user's pan; this stand-in has no panning, so it is never raised.</summary>
        public event EventHandler<PanChangingEventArgs> PanChanging;

        /// <summary>The canvas over the chart on which behaviors draw.</summary>
        internal Canvas AdorningCanvas { get; }

        internal bool IsNotificationSuspended => m_suspendCount > 0;

        /// <summary>
        /// Holds back the series' reading of changed data until ResumeSeriesNotification.
        /// </summary>
        public void SuspendSeriesNotification()
        {
            m_suspendCount++;
        }

        public void ResumeSeriesNotification()
        {
            if (m_suspendCount > 0 && --m_suspendCount == 0)
            {
                foreach (var series in Series)
                    series.ResumeNotification();
            }
        }

        /// <summary>The position on the plot area of a value of an axis.</summary>
        public double ValueToPoint(ChartAxis axis, double value)
        {
            var range = axis.VisibleRange;
            if (range.IsEmpty || range.Delta == 0)
                return double.NaN;
            if (axis == PrimaryAxis)
            {
                var length = SeriesClipRect.Width - axis.PlotOffsetStart - axis.PlotOffsetEnd;
                return axis.PlotOffsetStart + (value - range.Start) / range.Delta * length;
            }
            var height = SeriesClipRect.Height - axis.PlotOffsetStart - axis.PlotOffsetEnd;
            return axis.PlotOffsetEnd + (range.End - value) / range.Delta * height;
        }

        /// <summary>The value of an axis at a position on the plot area.</summary>
        public double PointToValue(ChartAxis axis, Point point)
        {
            var range = axis.VisibleRange;
            if (range.IsEmpty)
                return double.NaN;
            if (axis == PrimaryAxis)
            {
                var length = SeriesClipRect.Width - axis.PlotOffsetStart - axis.PlotOffsetEnd;
                return length <= 0 ? double.NaN : range.Start + (point.X - axis.PlotOffsetStart) / length * range.Delta;
            }
            var height = SeriesClipRect.Height - axis.PlotOffsetStart - axis.PlotOffsetEnd;
            return height <= 0 ? double.NaN : range.End - (point.Y - axis.PlotOffsetEnd) / height * range.Delta;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Behaviors.Clear();
                Series.Clear();
            }
        }

        /// <summary>True when a handler of ZoomChanging cancels a zoom.</summary>
        internal bool IsZoomCancelled()
        {
            var e = new ZoomChangingEventArgs();
            ZoomChanging?.Invoke(this, e);
            return e.Cancel;
        }

        /// <summary>
        /// Gives every axis the range of the values on it: the primary axis the X values of all
        /// series, another axis the Y values of the series on it.
        /// </summary>
        internal void UpdateArea()
        {
            // A change asked for by a handler of the range events is worked in by another pass.
            if (m_isUpdating)
            {
                m_isUpdatePending = true;
                return;
            }
            m_isUpdating = true;
            try
            {
                for (var pass = 0; pass < 8 && (pass == 0 || m_isUpdatePending); pass++)
                {
                    m_isUpdatePending = false;
                    foreach (var axis in Axes.ToList())
                    {
                        var onAxis = axis == PrimaryAxis ? Series.ToList() : Series.Where(s => ((s as CartesianSeries)?.YAxis ?? SecondaryAxis) == axis).ToList();
                        var range = DoubleRange.Empty;
                        foreach (var series in onAxis)
                            range = DoubleRange.Union(range, axis == PrimaryAxis ? series.XRange : series.YRange);
                        axis.UpdateRange(range);
                    }
                    foreach (var series in Series)
                        series.RaiseVisibleRangeChanged();
                }
            }
            finally
            {
                m_isUpdating = false;
            }
            InvalidateMeasure();
            InvalidateVisual();
        }

        internal void InvalidateSeries()
        {
            InvalidateVisual();
            foreach (var visual in m_visuals.OfType<UIElement>())
                visual.InvalidateVisual();
        }

        /// <summary>Keeps Axes to the primary and secondary axes and those of the series.</summary>
        internal void SyncAxes()
        {
            var wanted = new List<ChartAxis> { PrimaryAxis, SecondaryAxis };
            wanted.AddRange(Series.OfType<CartesianSeries>().Select(s => (ChartAxis)s.YAxis));
            wanted = wanted.Where(a => a != null).Distinct().ToList();
            foreach (var axis in Axes.Except(wanted).ToList())
                Axes.Remove(axis);
            foreach (var axis in wanted.Except(Axes).ToList())
                Axes.Add(axis);
        }

        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (SfChart)d;
            chart.Release(e.OldValue as FrameworkElement);
            chart.Adopt(e.NewValue as FrameworkElement);
            chart.SyncAxes();
            chart.UpdateArea();
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var series in m_logicalChildren.OfType<ChartSeries>().Except(Series).ToList())
            {
                series.Area = null;
                Release(series);
            }
            foreach (var series in Series)
            {
                Adopt(series);
                series.Area = this;
                series.ClipToBounds = true;
            }
            SyncVisuals();
            UpdateArea();
            // The series' own axes join Axes once the series are in place (after the caller's
            // current work), so that those watching Axes see them come.
            if (!m_isAxesSyncPending)
            {
                m_isAxesSyncPending = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    m_isAxesSyncPending = false;
                    SyncAxes();
                    UpdateArea();
                }));
            }
        }

        private void Axes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartAxis axis in e.OldItems)
                    axis.Area = null;
            }
            foreach (var axis in Axes)
                axis.Area = this;
            SyncVisuals();
        }

        private void Behaviors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartBehavior behavior in e.OldItems)
                {
                    behavior.DetachElements();
                    behavior.ChartArea = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartBehavior behavior in e.NewItems)
                {
                    behavior.ChartArea = this;
                    behavior.AttachElements();
                }
            }
        }

        /// <summary>Series and chart axes take the chart's data context as its logical children.</summary>
        private void Adopt(FrameworkElement element)
        {
            if (element != null && element.Parent == null)
            {
                AddLogicalChild(element);
                m_logicalChildren.Add(element);
            }
        }

        private void Release(FrameworkElement element)
        {
            if (element != null && m_logicalChildren.Remove(element))
                RemoveLogicalChild(element);
        }

        protected override IEnumerator LogicalChildren => m_logicalChildren.ToList().GetEnumerator();

        private void SyncVisuals()
        {
            m_visuals.Clear();
            foreach (var axis in Axes)
                m_visuals.Add(axis);
            foreach (var series in Series)
                m_visuals.Add(series);
            m_visuals.Add(AdorningCanvas);
            InvalidateMeasure();
        }

        protected override int VisualChildrenCount => m_visuals.Count;

        protected override Visual GetVisualChild(int index) => m_visuals[index];

        private IEnumerable<ChartAxis> VerticalAxes => Axes.Where(a => a != PrimaryAxis && a.Visibility != Visibility.Collapsed);

        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement child in m_visuals)
                child.Measure(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        /// <summary>
        /// The vertical axes stand side by side on the left, the primary axis under the plot area,
        /// and the series and the adorning canvas over it.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var left = VerticalAxes.Sum(a => a.DesiredSize.Width);
            var bottom = PrimaryAxis != null && PrimaryAxis.Visibility != Visibility.Collapsed ? PrimaryAxis.DesiredSize.Height : 0;
            SeriesClipRect = new Rect(left, 0, Math.Max(0, arrangeBounds.Width - left), Math.Max(0, arrangeBounds.Height - bottom));
            var x = 0.0;
            foreach (var axis in Axes)
            {
                if (axis == PrimaryAxis)
                    axis.ArrangeRect = new Rect(left, SeriesClipRect.Bottom, SeriesClipRect.Width, bottom);
                else
                {
                    var width = axis.Visibility == Visibility.Collapsed ? 0 : axis.DesiredSize.Width;
                    axis.ArrangeRect = new Rect(x, 0, width, SeriesClipRect.Height);
                    x += width;
                }
                axis.Arrange(axis.ArrangeRect);
            }
            foreach (var series in Series)
                series.Arrange(SeriesClipRect);
            AdorningCanvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            foreach (var behavior in Behaviors.ToList())
                behavior.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            foreach (var behavior in Behaviors.ToList())
            {
                if (e.ClickCount == 2)
                    behavior.OnDoubleTapped(e);
                else
                    behavior.OnMouseLeftButtonDown(e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            foreach (var behavior in Behaviors.ToList())
                behavior.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            foreach (var behavior in Behaviors.ToList())
                behavior.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            foreach (var behavior in Behaviors.ToList())
                behavior.OnMouseLeave(e);
        }

        /// <summary>The background, and the grid lines of the shown axes across the plot area.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            var pen = new Pen(BorderBrush ?? Brushes.LightGray, 1);
            var clip = SeriesClipRect;
            foreach (var axis in Axes.Where(a => a.ShowGridLines && a.Visibility == Visibility.Visible))
            {
                foreach (var label in axis.VisibleLabels)
                {
                    var position = ValueToPoint(axis, label.Position);
                    if (double.IsNaN(position))
                        continue;
                    if (axis == PrimaryAxis)
                        drawingContext.DrawLine(pen, new Point(clip.Left + position, clip.Top), new Point(clip.Left + position, clip.Bottom));
                    else
                        drawingContext.DrawLine(pen, new Point(clip.Left, clip.Top + position), new Point(clip.Right, clip.Top + position));
                }
            }
        }
    }
}
