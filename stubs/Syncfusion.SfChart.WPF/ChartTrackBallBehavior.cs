// Stand-in for the behaviors of Syncfusion's WPF chart (Syncfusion.UI.Xaml.Charts): a behavior
// gets the chart's mouse input, and the track ball behavior follows the pointer with a vertical
// line and a marker on each series' nearest point, describing those points in PointInfos.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.UI.Xaml.Charts
{
    public abstract class ChartBehavior : DependencyObject
    {
        /// <summary>The chart the behavior is in.</summary>
        public SfChart ChartArea { get; internal set; }

        /// <summary>The canvas over the chart on which the behavior draws.</summary>
        public Canvas AdorningCanvas => ChartArea?.AdorningCanvas;

        protected internal virtual void AttachElements()
        {
        }

        protected internal virtual void DetachElements()
        {
        }

        protected internal virtual void OnSizeChanged(SizeChangedEventArgs e)
        {
        }

        protected internal virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        protected internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        protected internal virtual void OnDoubleTapped(MouseButtonEventArgs e)
        {
        }

        protected internal virtual void OnMouseEnter(MouseEventArgs e)
        {
        }

        protected internal virtual void OnMouseLeave(MouseEventArgs e)
        {
        }
    }

    /// <summary>
    /// What the track ball shows of one series: where (X, Y on the chart) and which values.
    /// </summary>
    public class ChartPointInfo
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double BaseX { get; set; }

        public double BaseY { get; set; }

        public string ValueX { get; set; }

        public string ValueY { get; set; }

        public ObservableCollection<string> SeriesValues { get; set; } = new ObservableCollection<string>();

        public ChartSeriesBase Series { get; set; }
    }

    /// <summary>
    /// The marker on a series' point; with no style it is a dot in the series' colour.
    /// </summary>
    public class ChartTrackBallControl : Control
    {
        public ChartTrackBallControl(ChartSeriesBase series)
        {
            Series = series;
        }

        public ChartSeriesBase Series { get; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Template == null)
                drawingContext.DrawEllipse(Series.Interior, new Pen(Brushes.White, 1), new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2, ActualHeight / 2);
        }
    }

    public class ChartTrackBallBehavior : ChartBehavior
    {
        public static readonly DependencyProperty ChartTrackBallStyleProperty = DependencyProperty.Register("ChartTrackBallStyle", typeof(Style), typeof(ChartTrackBallBehavior),
            new PropertyMetadata(null));

        private readonly Line m_line = new Line { Stroke = Brushes.Gray, StrokeThickness = 1, Visibility = Visibility.Collapsed };
        private readonly List<ChartTrackBallControl> m_trackBalls = new List<ChartTrackBallControl>();
        private bool m_isActivated = true;

        public Style ChartTrackBallStyle { get => (Style)GetValue(ChartTrackBallStyleProperty); set => SetValue(ChartTrackBallStyleProperty, value); }

        /// <summary>The points under the track ball, one a series.</summary>
        public ObservableCollection<ChartPointInfo> PointInfos { get; } = new ObservableCollection<ChartPointInfo>();

        /// <summary>Whether the track ball is shown; hiding it clears its points.</summary>
        public bool IsActivated
        {
            get => m_isActivated;
            set
            {
                m_isActivated = value;
                if (!value)
                    ClearItems();
            }
        }

        /// <summary>Raised before the track ball moves; a handler may cancel the move.</summary>
        public event EventHandler<PositionChangingEventArgs> PositionChanging;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        protected internal override void AttachElements()
        {
            AdorningCanvas?.Children.Add(m_line);
        }

        protected internal override void DetachElements()
        {
            ClearItems();
            AdorningCanvas?.Children.Remove(m_line);
        }

        protected internal override void OnMouseMove(MouseEventArgs e)
        {
            var position = e.GetPosition(ChartArea);
            OnPointerPositionChanged(new Point(position.X - ChartArea.SeriesClipRect.Left, position.Y - ChartArea.SeriesClipRect.Top));
        }

        /// <summary>
        /// Moves the track ball to a position on the plot area: each series' point nearest its X
        /// goes into PointInfos and gets a marker. A negative X takes the track ball away.
        /// </summary>
        protected virtual void OnPointerPositionChanged(Point point)
        {
            var changing = new PositionChangingEventArgs();
            PositionChanging?.Invoke(this, changing);
            if (changing.Cancel)
                return;

            ClearItems();
            var area = ChartArea;
            if (IsActivated && area?.PrimaryAxis != null && point.X >= 0)
            {
                var xValue = area.PointToValue(area.PrimaryAxis, point);
                foreach (var series in area.Series)
                {
                    var index = series.NearestIndex(xValue);
                    if (index < 0)
                        continue;
                    var x = ((IList<double>)series.ActualXValues)[index];
                    var y = series.InternalYValues[index];
                    var yAxis = (series as CartesianSeries)?.YAxis ?? area.SecondaryAxis;
                    var info = new ChartPointInfo
                    {
                        Series = series,
                        X = area.ValueToPoint(area.PrimaryAxis, x) + area.SeriesClipRect.Left,
                        Y = yAxis == null ? double.NaN : area.ValueToPoint(yAxis, y),
                        ValueX = x.ToString(CultureInfo.CurrentCulture),
                        ValueY = y.ToString(CultureInfo.CurrentCulture)
                    };
                    info.BaseX = info.X;
                    info.BaseY = info.Y;
                    info.SeriesValues.Add(info.ValueX);
                    info.SeriesValues.Add(info.ValueY);
                    PointInfos.Add(info);
                }
                GenerateTrackBalls();
                GenerateLabels();
            }
            PositionChanged?.Invoke(this, new PositionChangedEventArgs());
        }

        /// <summary>
        /// The line at the first point's X and a marker on the points of the series that show
        /// track ball information.
        /// </summary>
        protected virtual void GenerateTrackBalls()
        {
            RemoveTrackBalls();
            var canvas = AdorningCanvas;
            if (canvas == null || !PointInfos.Any())
                return;
            m_line.X1 = m_line.X2 = PointInfos[0].X;
            m_line.Y1 = 0;
            m_line.Y2 = ChartArea.SeriesClipRect.Height;
            m_line.Visibility = Visibility.Visible;
            foreach (var info in PointInfos.Where(p => (p.Series as CartesianSeries)?.ShowTrackballInfo == true && !double.IsNaN(p.Y)))
            {
                var trackBall = new ChartTrackBallControl(info.Series) { Width = 10, Height = 10, Style = ChartTrackBallStyle };
                Canvas.SetLeft(trackBall, info.X - trackBall.Width / 2);
                Canvas.SetTop(trackBall, info.Y + ChartArea.SeriesClipRect.Top - trackBall.Height / 2);
                canvas.Children.Add(trackBall);
                m_trackBalls.Add(trackBall);
            }
        }

        /// <summary>
        /// The Y values of a series' points at a position of the chart's index axis (the points
        /// whose X value is the index); none when the series has no point there.
        /// </summary>
        protected IList<double> GetYValuesBasedOnIndex(int index, ChartSeriesBase series)
        {
            var xValues = (IList<double>)series.ActualXValues;
            return Enumerable.Range(0, xValues.Count).Where(i => xValues[i] == index).Select(i => series.InternalYValues[i]).ToList();
        }

        /// <summary>This stand-in shows no value labels beside the track ball.</summary>
        protected virtual void GenerateLabels()
        {
        }

        protected void ClearItems()
        {
            PointInfos.Clear();
            RemoveTrackBalls();
            m_line.Visibility = Visibility.Collapsed;
        }

        private void RemoveTrackBalls()
        {
            foreach (var trackBall in m_trackBalls)
                AdorningCanvas?.Children.Remove(trackBall);
            m_trackBalls.Clear();
        }
    }
}
