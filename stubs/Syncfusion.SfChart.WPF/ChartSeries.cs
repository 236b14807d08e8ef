// Stand-in for the series of Syncfusion's WPF chart (Syncfusion.UI.Xaml.Charts): a series reads
// its points from ItemsSource through XBindingPath and YBindingPath, follows changes to the items,
// and draws them on the chart's plot area as lines, points or columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    public abstract class ChartSeriesBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ChartSeriesBase),
            new PropertyMetadata(null, (d, e) => ((ChartSeriesBase)d).OnDataSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty XBindingPathProperty = DependencyProperty.Register("XBindingPath", typeof(string), typeof(ChartSeriesBase),
            new PropertyMetadata(null, (d, e) => ((ChartSeriesBase)d).Refresh()));
        /// <summary>
        /// Every series here defaults to a fixed SteelBlue brush. In Syncfusion's chart, Interior
        /// is unset by default and a series takes its colour from the chart's palette.
        /// </summary>
        public static readonly DependencyProperty InteriorProperty = DependencyProperty.Register("Interior", typeof(Brush), typeof(ChartSeriesBase),
            new FrameworkPropertyMetadata(Brushes.SteelBlue, FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly List<object> m_items = new List<object>();
        private readonly List<double> m_xValues = new List<double>();
        private readonly List<double> m_yValues = new List<double>();
        private bool m_isDirty;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }

        public Brush Interior { get => (Brush)GetValue(InteriorProperty); set => SetValue(InteriorProperty, value); }

        /// <summary>The X values of the points, in item order.</summary>
        public IEnumerable ActualXValues => m_xValues;

        public int DataCount => m_xValues.Count;

        public DoubleRange XRange { get; private set; } = DoubleRange.Empty;

        public DoubleRange YRange { get; private set; } = DoubleRange.Empty;

        /// <summary>The chart the series is in.</summary>
        internal SfChart Area { get; set; }

        internal IList<double> InternalYValues => m_yValues;

        /// <summary>The path of the Y value of an item; none for a series without Y values.</summary>
        internal virtual string YPath => null;

        /// <summary>
        /// The items of the points inside the given X and Y ranges.
        /// </summary>
        public List<object> GetDataPoints(double startX, double endX, double startY, double endY)
        {
            var points = new List<object>();
            for (var i = 0; i < m_items.Count; i++)
            {
                if (m_xValues[i] >= startX && m_xValues[i] <= endX && m_yValues[i] >= startY && m_yValues[i] <= endY)
                    points.Add(m_items[i]);
            }
            return points;
        }

        /// <summary>
        /// The point nearest a position on the plot area, by its X; NaN values when there is none.
        /// </summary>
        public void FindNearestChartPoint(Point point, out double x, out double y, out double stackedYValue)
        {
            x = y = stackedYValue = double.NaN;
            var index = NearestIndex(Area?.PrimaryAxis == null ? double.NaN : Area.PointToValue(Area.PrimaryAxis, point));
            if (index >= 0)
            {
                x = m_xValues[index];
                y = stackedYValue = m_yValues[index];
            }
        }

        internal int NearestIndex(double xValue)
        {
            var index = -1;
            for (var i = 0; i < m_xValues.Count; i++)
            {
                if (!double.IsNaN(xValue) && (index < 0 || Math.Abs(m_xValues[i] - xValue) < Math.Abs(m_xValues[index] - xValue)))
                    index = i;
            }
            return index;
        }

        protected virtual void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += ItemsSource_CollectionChanged;
            Refresh();
        }

        protected virtual void OnVisibleRangeChanged(VisibleRangeChangedEventArgs e)
        {
        }

        internal void RaiseVisibleRangeChanged()
        {
            OnVisibleRangeChanged(new VisibleRangeChangedEventArgs());
            InvalidateVisual();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == XBindingPath || e.PropertyName == YPath)
                Refresh();
        }

        /// <summary>
        /// Reads the points again; while the chart holds back notifications this waits for it.
        /// </summary>
        internal void Refresh()
        {
            if (Area != null && Area.IsNotificationSuspended)
            {
                m_isDirty = true;
                return;
            }
            m_isDirty = false;
            foreach (var item in m_items.OfType<INotifyPropertyChanged>())
                item.PropertyChanged -= Item_PropertyChanged;
            m_items.Clear();
            m_xValues.Clear();
            m_yValues.Clear();
            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    m_xValues.Add(Read(item, XBindingPath, m_items.Count));
                    m_yValues.Add(Read(item, YPath, double.NaN));
                    m_items.Add(item);
                    // Every item that raises PropertyChanged is followed here, so a change to its
                    // X or Y property re-reads the points. Syncfusion's series follow item changes
                    // only when ListenPropertyChange is set, and that is off by default.
                    if (item is INotifyPropertyChanged notifying)
                        notifying.PropertyChanged += Item_PropertyChanged;
                }
            }
            XRange = RangeOf(m_xValues);
            YRange = RangeOf(m_yValues);
            Area?.UpdateArea();
            InvalidateVisual();
        }

        internal void ResumeNotification()
        {
            if (m_isDirty)
                Refresh();
        }

        private static double Read(object item, string path, double fallback)
        {
            if (string.IsNullOrEmpty(path))
                return fallback;
            var value = TypeDescriptor.GetProperties(item)[path]?.GetValue(item);
            return value == null ? double.NaN : Convert.ToDouble(value);
        }

        private static DoubleRange RangeOf(IEnumerable<double> values)
        {
            var numbers = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            return numbers.Any() ? new DoubleRange(numbers.Min(), numbers.Max()) : DoubleRange.Empty;
        }

        /// <summary>Where a point stands on the plot area.</summary>
        internal Point? PointAt(int index)
        {
            var yAxis = (this as CartesianSeries)?.YAxis ?? Area?.SecondaryAxis;
            if (Area?.PrimaryAxis == null || yAxis == null || double.IsNaN(m_yValues[index]))
                return null;
            return new Point(Area.ValueToPoint(Area.PrimaryAxis, m_xValues[index]), Area.ValueToPoint(yAxis, m_yValues[index]));
        }
    }

    public abstract class ChartSeries : ChartSeriesBase
    {
    }

    /// <summary>
    /// A series on a horizontal and a vertical axis; YAxis gives it an axis of its own.
    /// </summary>
    public abstract class CartesianSeries : ChartSeries
    {
        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register("YAxis", typeof(RangeAxisBase), typeof(CartesianSeries),
            new PropertyMetadata(null, (d, e) => ((CartesianSeries)d).OnYAxisChanged((RangeAxisBase)e.OldValue, (RangeAxisBase)e.NewValue)));
        public static readonly DependencyProperty ShowTrackballInfoProperty = DependencyProperty.Register("ShowTrackballInfo", typeof(bool), typeof(CartesianSeries),
            new PropertyMetadata(false));

        public RangeAxisBase YAxis { get => (RangeAxisBase)GetValue(YAxisProperty); set => SetValue(YAxisProperty, value); }

        /// <summary>Whether the track ball marks this series' point.</summary>
        public bool ShowTrackballInfo { get => (bool)GetValue(ShowTrackballInfoProperty); set => SetValue(ShowTrackballInfoProperty, value); }

        /// <summary>The axis takes the series' data context (it is the series' logical child).</summary>
        private void OnYAxisChanged(RangeAxisBase oldAxis, RangeAxisBase newAxis)
        {
            if (oldAxis != null && oldAxis.Parent == this)
                RemoveLogicalChild(oldAxis);
            if (newAxis != null && newAxis.Parent == null)
                AddLogicalChild(newAxis);
            Area?.SyncAxes();
        }

        protected override System.Collections.IEnumerator LogicalChildren =>
            (YAxis != null && YAxis.Parent == this ? new object[] { YAxis } : new object[0]).GetEnumerator();
    }

    public abstract class XyDataSeries : CartesianSeries
    {
        public static readonly DependencyProperty YBindingPathProperty = DependencyProperty.Register("YBindingPath", typeof(string), typeof(XyDataSeries),
            new PropertyMetadata(null, (d, e) => ((XyDataSeries)d).Refresh()));

        public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }

        /// <summary>The Y values of the points, index for index with ActualXValues.</summary>
        public IList<double> YValues => InternalYValues;

        internal override string YPath => YBindingPath;
    }

    public class FastLineSeries : XyDataSeries
    {
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(FastLineSeries),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }

        /// <summary>A line through the points, broken where a value is missing.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(Interior, StrokeThickness);
            Point? previous = null;
            for (var i = 0; i < DataCount; i++)
            {
                var point = PointAt(i);
                if (previous != null && point != null)
                    drawingContext.DrawLine(pen, previous.Value, point.Value);
                previous = point;
            }
        }
    }

    public class FastScatterBitmapSeries : XyDataSeries
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            for (var i = 0; i < DataCount; i++)
            {
                var point = PointAt(i);
                if (point != null)
                    drawingContext.DrawEllipse(Interior, null, point.Value, 3, 3);
            }
        }
    }

    public class FastColumnBitmapSeries : XyDataSeries
    {
        /// <summary>A column from the axis origin (or its lower end) to each point, a third of an X unit wide.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var yAxis = YAxis ?? Area?.SecondaryAxis;
            if (yAxis == null || Area.PrimaryAxis == null)
                return;
            var range = yAxis.VisibleRange;
            var baseY = Area.ValueToPoint(yAxis, range.Inside(0) ? 0 : range.Start);
            var width = Math.Abs(Area.ValueToPoint(Area.PrimaryAxis, 1) - Area.ValueToPoint(Area.PrimaryAxis, 0)) / 3;
            for (var i = 0; i < DataCount; i++)
            {
                var point = PointAt(i);
                if (point != null)
                    drawingContext.DrawRectangle(Interior, null, new Rect(new Point(point.Value.X - width / 2, point.Value.Y), new Point(point.Value.X + width / 2, baseY)));
            }
        }
    }
}
