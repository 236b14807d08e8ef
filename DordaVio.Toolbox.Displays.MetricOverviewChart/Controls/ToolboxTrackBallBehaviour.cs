/*
 * Drives a Syncfusion chart trackball as a vertical cursor that snaps to x values of a series
 * named "PART_OrderingSeries" and to the y values of an active series chosen through
 * SetActiveSeries. Mouse-down and drag, MoveIndex and SetCursorToIndex all compute an x value and
 * pass it to UpdateCursor, which positions the base trackball, the cursor line and an extra origin
 * trackball. The PositionChanging handler cancels every base move unless m_allowPositionChange is
 * set or MaintainValuePosition is running, so callers set that flag around UpdateCursor and clear
 * it afterwards. Moves that are not allowed are pulled back to the stored m_selectedXValue.
 * PositionChanged swaps the trackball style when the active point leaves its axis area and pushes
 * cursor values to every series. Size changes and y axis range changes trigger ForceCursorRedraw.
 */
namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
  using Syncfusion.UI.Xaml.Charts;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Shapes;
  using System.Windows.Threading;

  public class ToolboxTrackBallBehaviour : ChartTrackBallBehavior
  {
    /// <summary>
    /// While non-null, PositionChanged applies this style when the active series' point lies above
    /// or below its axis arrange rect, or when no series is active.
    /// </summary>
    public static readonly DependencyProperty OffChartAreaTrackBallStyleProperty = DependencyProperty.Register(
        "OffChartAreaTrackBallStyle",
        typeof(Style),
        typeof(ToolboxTrackBallBehaviour),
        new PropertyMetadata(null));

    /// <summary>
    /// A change replaces the stored default style, restyles the origin trackball and forces a
    /// redraw.
    /// </summary>
    public static readonly DependencyProperty SeriesTrackBallStyleProperty = DependencyProperty.Register(
      "SeriesTrackBallStyle",
      typeof(Style),
      typeof(ToolboxTrackBallBehaviour),
      new PropertyMetadata(null, OnSeriesTrackBallStyleChanged));

    public static readonly DependencyProperty SeriesStyleProperty = DependencyProperty.Register(
      "SeriesStyle",
      typeof(SeriesStyle),
      typeof(ToolboxTrackBallBehaviour),
      new PropertyMetadata(SeriesStyle.Lines));

    /// <summary>
    /// ForceCursorRedraw sends the pointer here, outside the plot, before it re-applies the stored
    /// x value.
    /// </summary>
    private static readonly Point s_offScreenPoint = new Point(-1.0, -1.0);

    /// <summary>
    /// PositionChanging cancels base trackball moves while this is false, so every intended move
    /// sets it just before UpdateCursor and clears it afterwards.
    /// </summary>
    private bool m_allowPositionChange;

    /// <summary>
    /// Left-button presses only start a drag while the pointer is inside the chart.
    /// </summary>
    private bool m_isMouseEntered; 

    /// <summary>
    /// Set together with m_isMouseDown clear, this marks a hover move, which PositionChanging
    /// cancels.
    /// </summary>
    private bool m_isMouseMove;

    private bool m_isMouseDown;

    /// <summary>
    /// Set only inside MoveIndex(MouseEventArgs), so that synthetic moves do not raise
    /// CursorMouseMoved.
    /// </summary>
    private bool m_isMoveIndex;

    /// <summary>
    /// Re-entrancy guard: while it is set, PositionChanging does not call MaintainValuePosition
    /// again and PositionChanged skips UpdateCursorValues.
    /// </summary>
    private bool m_isMaintainingPosition;

    private bool m_isUserMovementEnabled;

    private bool m_isDefaultTrackBallStyleInitialised;

    /// <summary>
    /// Becomes true once UpdateCursor has placed the line; until then each y axis range change
    /// re-applies SelectedIndex.
    /// </summary>
    private bool m_isXIndexInitialised;

    private XyDataSeries m_activeSeries;

    private RangeAxisBase m_activeYAxis;

    /// <summary>
    /// The last range seen on the active y axis, compared in the range-changed handler to detect a
    /// real change.
    /// </summary>
    private DoubleRange m_activeYAxisRange;

    /// <summary>
    /// Supplies the mapping between index and x value used by every cursor move; it is looked up by
    /// name from ChartArea.Series.
    /// </summary>
    private FastLineSeriesCursorValue m_orderingSeries;

    private Style m_defaultTrackBallStyle;

    /// <summary>
    /// Extra trackball added to the adorning canvas when the cursor sits on the first x value at
    /// the bottom of the plot.
    /// </summary>
    private ChartTrackBallControl m_originTrackBall;
    
    private const string s_orderingSeriesName = "PART_OrderingSeries";

    /// <summary>
    /// Index into the ordering series; -1 means no selection.
    /// </summary>
    public int SelectedIndex { get; set; } = -1;

    /// <summary>
    /// Remains NaN until a position is chosen, and MaintainValuePosition does nothing while it is
    /// NaN.
    /// </summary>
    private double m_selectedXValue = double.NaN;

    private double m_yValue = double.NaN;

    public ToolboxTrackBallBehaviour()  
    {
      base.PositionChanging += ToolboxTrackBallBehaviour_PositionChanging;
      // Because the backing field starts false, this assignment takes the enabling branch and runs
      // ShowCursor.
      base.PositionChanged += ToolboxTrackBallBehaviour_PositionChanged;
      IsUserMovementEnabled = true;
    }

    public Style OffChartAreaTrackBallStyle 
    { 
      get => GetValue(OffChartAreaTrackBallStyleProperty) as Style;
      set => SetValue(OffChartAreaTrackBallStyleProperty, value);
    }

    public Style SeriesTrackBallStyle
    {
      get => GetValue(SeriesTrackBallStyleProperty) as Style;
      set => SetValue(SeriesTrackBallStyleProperty, value);
    }

    /// <summary>
    /// Static property callback that forwards to the instance method.
    /// </summary>
    private static void OnSeriesTrackBallStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as ToolboxTrackBallBehaviour).OnSeriesTrackBallStyleChanged();
    }

    private void OnSeriesTrackBallStyleChanged()
    {
      // Keeps the style that PositionChanged restores when the active point returns inside its
      // axis area.
      m_defaultTrackBallStyle = SeriesTrackBallStyle;
      if (m_originTrackBall != null)
      {
        m_originTrackBall.Style = SeriesTrackBallStyle;
      }
      RefreshTrackBalls(false);
    }

    public SeriesStyle SeriesStyle
    {
      get => (SeriesStyle)GetValue(SeriesStyleProperty);
      set => SetValue(SeriesStyleProperty, value);
    }

    public bool IsUserMovementEnabled
    {
      get => m_isUserMovementEnabled;
      set
      {
        // The setter acts only on a real change: enabling removes the origin trackball and shows
        // the cursor, and disabling deactivates the trackball.
        if (value != m_isUserMovementEnabled)
        {
          m_isUserMovementEnabled = value;
          if (m_isUserMovementEnabled)
          {
            if (m_originTrackBall != null)
            {
              AdorningCanvas.Children.Remove(m_originTrackBall);
            }
            ShowCursor();
          }
          else
          {
            HideCursor();
          }
        }
      }
    }

    /// <summary>
    /// Steps the cursor one point right or left in the ordering series, and only to a neighbour
    /// whose x the active series covers. For example, with SelectedIndex 4, a DataCount of 10 and
    /// an increment, the x at index 5 is checked; if it is in range, SelectedIndex becomes 5, the
    /// cursor moves, and the zoom scrolls when that x is outside the visible range.
    /// </summary>
    public void MoveIndex(bool isIncrement)
    {
      m_isMouseMove = false;
      if (IsUserMovementEnabled && PointInfos.Any())
      {
        var pointInfo = PointInfos[0];
        if (pointInfo != null)
        {
          // The current x is parsed from the first series value string of the first point info.
          m_selectedXValue = double.Parse(pointInfo.SeriesValues[0]);
          SelectedIndex = m_orderingSeries.GetIndexOfXValue(m_selectedXValue);
          bool isUpdateCursor = false;
          // The upper bound uses the DataCount of the point info's series, while the neighbour x
          // comes from the ordering series.
          if (SelectedIndex < pointInfo.Series.DataCount -1 && isIncrement)
          {
            if (m_activeSeries.IsXValueWithinRange(m_orderingSeries.GetXValueAtIndex(SelectedIndex + 1)))
            {
              isUpdateCursor = true;
              SelectedIndex++;
            }
          }
          else if (SelectedIndex > 0 && !isIncrement && m_activeSeries.IsXValueWithinRange(m_orderingSeries.GetXValueAtIndex(SelectedIndex - 1)))
          {
            isUpdateCursor = true;
            SelectedIndex--;
          }
          if (isUpdateCursor && GetSeriesAxis(pointInfo.Series) != null)
          {
            var xValue = m_orderingSeries.GetXValueAtIndex(SelectedIndex);
            var yValues = GetYValuesBasedOnIndex(SelectedIndex, pointInfo.Series);
            // m_yValue is taken from the point info's series at the new index, but the cursor is
            // drawn at the active series' y for that x.
            m_yValue = yValues.First();
            m_allowPositionChange = true;
            UpdateCursor(xValue, ChartArea.ValueToPoint(ChartArea.PrimaryAxis, xValue), ChartArea.ValueToPoint(m_activeYAxis, m_activeSeries.GetYValueBasedOnXValue(xValue)));
            m_selectedXValue = xValue;
            UpdateZoomPosition();
            m_allowPositionChange = false;
          }
        }
      }
    }

    /// <summary>
    /// Simulates a drag: it sets the flags so OnMouseMove treats the event as a move with the
    /// button held, then clears them, including m_isMouseDown, even if a real drag is in progress.
    /// </summary>
    public void MoveIndex(MouseEventArgs e)
    {
      m_isMouseMove = true;
      m_isMouseDown = true;
      m_isMoveIndex = true;
      OnMouseMove(e);
      m_isMoveIndex = false;
      m_isMouseMove = false;
      m_isMouseDown = false;
    }

    /// <summary>
    /// Places the cursor at an index without checking the active series' x range; the y comes from
    /// the active series at that index (NaN if none) and is mapped through the ordering series'
    /// axis. Does nothing for -1 or before both series are known.
    /// </summary>
    public void SetCursorToIndex(int index)
    {
      m_isMouseMove = false;
      if (index != -1 && m_orderingSeries != null && m_activeSeries != null)
      {
        m_allowPositionChange = true;
        var axis = GetSeriesAxis(m_orderingSeries);
        if (axis != null)
        {
          var yValues = GetYValuesBasedOnIndex(index, m_activeSeries);
          var yValue = double.NaN;
          if (yValues.Any())
          {
            yValue = yValues.First();
          }
          SelectedIndex = index;
          m_selectedXValue = m_orderingSeries.GetXValueAtIndex(index);
          UpdateCursor(m_selectedXValue, ChartArea.ValueToPoint(ChartArea.PrimaryAxis, m_selectedXValue), ChartArea.ValueToPoint(axis, yValue));
        }
        m_allowPositionChange = false;
      }
    }

    /// <summary>
    /// Sets the cursor value without firing the PositionChanged event.
    /// </summary>
    public void SetCursorValuesToIndex(int index)
    {
      // Series that are not XyDataSeries are skipped, and a series with no y value at the index
      // receives NaN.
      foreach (var item in ChartArea.Series)
      {
        var series = item as XyDataSeries;
        if (series != null)
        {
          var yValues = GetYValuesBasedOnIndex(index, series);
          var yValue = double.NaN;
          if (yValues.Any())
          {
            yValue = yValues.First();
          }
          series.SetCursorValue(yValue);
        }
      }
    }

    /// <summary>
    /// Scrolling re-applies only the stored x value; any other refresh first moves the pointer off
    /// screen through ForceCursorRedraw.
    /// </summary>
    public void RefreshTrackBalls(bool isScroll)
    {
      if (isScroll)
      {
        MaintainValuePosition(m_selectedXValue);
      }
      else
      {
        ForceCursorRedraw();
      }
    }

    public void UpdateCursorValues()
    {
      // Used only when no point info exists; otherwise the x comes from the first point info's
      // ValueX.
      var xValue = m_orderingSeries != null ? m_orderingSeries.GetXValueAtIndex(SelectedIndex) : double.NaN;
      foreach (var item in ChartArea.Series)
      {
        // The direct cast requires every chart series to be an XyDataSeries.
        var series = (XyDataSeries)item;
        if (PointInfos.Any())
        {
          series.SetCursorValue(
              series.GetYValueBasedOnXValue(double.Parse(PointInfos[0].ValueX)));
        }
        else
        { 
          series.SetCursorValue(
            series.GetYValueBasedOnXValue(xValue));
        }
      }
    }

    /// <summary>
    /// Raised for mouse-driven moves from OnMouseMove and OnMouseLeftButtonDown, but not for moves
    /// made through MoveIndex(MouseEventArgs).
    /// </summary>
    public event MouseEventHandler CursorMouseMoved;

    /// <summary>
    /// Moves the range-changed subscription to the new series' y axis, records that axis range and
    /// builds a fresh origin trackball. A null series clears the axis and sets the range to NaN. A
    /// redraw always follows.
    /// </summary>
    public void SetActiveSeries(XyDataSeries activeSeries)
    {
      if (m_activeYAxis != null)
      {
        m_activeYAxis.ActualRangeChanged -= m_activeYAxis_ActualRangeChanged;
      }
      m_activeSeries = activeSeries;
      if (m_orderingSeries == null)
      {
        // The same lookup by name is repeated in AttachElements, OnMouseMove and
        // OnMouseLeftButtonDown, so whichever runs first after the series exists fills the field.
        m_orderingSeries = (FastLineSeriesCursorValue)ChartArea.Series.FirstOrDefault(p => p.Name.Equals(s_orderingSeriesName));
      }
      if (AdorningCanvas != null && m_originTrackBall != null)
      {
        // Removes the old origin trackball before a new one replaces the reference.
        AdorningCanvas.Children.Remove(m_originTrackBall);
      }
      if (m_activeSeries != null)
      {
        m_activeYAxis = m_activeSeries.YAxis;
        if (m_activeYAxis != null)
        {
          m_activeYAxis.ActualRangeChanged += m_activeYAxis_ActualRangeChanged;
          m_activeYAxisRange = ((IRangeAxis)m_activeYAxis).Range;
        }
        m_originTrackBall = new ChartTrackBallControl(m_activeSeries) { Width = 15, Height = 15, Style = SeriesTrackBallStyle };
      }
      else
      {
        m_activeYAxis = null;
        m_activeYAxisRange = new DoubleRange(double.NaN, double.NaN);
      }
      ForceCursorRedraw();
    }

    /// <summary>
    /// Activates the trackball and returns the cursor to the stored x value inside an allowed-move
    /// bracket.
    /// </summary>
    public void ShowCursor()
    {
      m_allowPositionChange = true;
      IsActivated = true;
      RefreshTrackBalls(false);
      MaintainValuePosition(m_selectedXValue);
      m_allowPositionChange = false;
    }

    protected override void AttachElements()
    {
      // Captures the base style before base attachment and marks it initialised for
      // PositionChanged.
      m_defaultTrackBallStyle = this.ChartTrackBallStyle;
      m_isDefaultTrackBallStyleInitialised = true;
      if (m_orderingSeries == null)
      {
        m_orderingSeries = (FastLineSeriesCursorValue)ChartArea.Series.FirstOrDefault(p => p.Name.Equals(s_orderingSeriesName));
      }
      base.AttachElements();
    }

    /// <summary>
    /// Unsubscribes from the axis and drops every series reference, so cursor moves do nothing
    /// until SetActiveSeries runs again.
    /// </summary>
    protected override void DetachElements()
    {
      base.DetachElements();
      if (m_activeYAxis != null)
      {
        m_activeYAxis.ActualRangeChanged -= m_activeYAxis_ActualRangeChanged;
        m_activeYAxis = null; 
      }
      m_activeSeries = null;
      m_orderingSeries = null;
      m_defaultTrackBallStyle = null;
      m_originTrackBall = null;
    }

    /// <summary>
    /// Empty override that replaces the base label generation with nothing.
    /// </summary>
    protected override void GenerateLabels()
    {
    }

    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
      base.OnSizeChanged(e);
      // Pixel positions depend on size, so the cursor is rebuilt from the stored x value.
      ForceCursorRedraw();
    }

    /// <summary>
    /// Only a move with the button held moves the cursor. The pointer x, measured against the
    /// active series, is rounded to a whole value away from zero (2.5 gives 3) and must lie in the
    /// active series' range. A negative pointer X is ignored, and disabled movement hides the
    /// cursor.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (IsUserMovementEnabled)
      {
        m_isMouseMove = true;
        if (m_isMouseDown)
        {
          if (m_orderingSeries == null)
          {
            m_orderingSeries = (FastLineSeriesCursorValue)ChartArea.Series.FirstOrDefault(p => p.Name.Equals(s_orderingSeriesName));
          }
          if (m_activeSeries != null && m_orderingSeries != null)
          {
            var currentPosition = e.GetPosition(m_activeSeries);
            if (currentPosition.X >= 0)
            {
              var xValue = Math.Round(ChartArea.PointToValue(ChartArea.PrimaryAxis, currentPosition), 0, MidpointRounding.AwayFromZero);
              if (m_activeSeries.IsXValueWithinRange(xValue))
              {
                m_selectedXValue = xValue;
                SelectedIndex = m_orderingSeries.GetIndexOfXValue(m_selectedXValue);
                var yValue = m_activeSeries.GetYValueBasedOnXValue(xValue);
                m_yValue = yValue;
                var axis = GetSeriesAxis(m_activeSeries);
                if (axis != null)
                {
                  m_allowPositionChange = true;
                  UpdateCursor(xValue, ChartArea.ValueToPoint(ChartArea.PrimaryAxis, xValue), ChartArea.ValueToPoint(axis, yValue));
                  if (!m_isMoveIndex)
                  {
                    CursorMouseMoved?.Invoke(this, e);
                  }
                }
              }
            }
          }
          // Cleared on every drag path, including those that moved nothing.
          m_allowPositionChange = false;
        }
      }
      else
      {
        HideCursor();
      }
    }

    /// <summary>
    /// Range checks use the pointer position relative to the ordering series, then prefer the
    /// active series' nearest chart point. If that point's x is NaN, the rounded pointer x and the
    /// series' y at that x are used instead.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      if (IsUserMovementEnabled && m_isMouseEntered)
      {
        m_isMouseDown = true;
        if (m_orderingSeries == null)
        {
          m_orderingSeries = (FastLineSeriesCursorValue)ChartArea.Series.FirstOrDefault(p => p.Name.Equals(s_orderingSeriesName));
        }
        if (m_activeSeries != null && m_orderingSeries != null)
        {
          var currentPosition = e.GetPosition(m_orderingSeries);
          if (currentPosition.X >= 0)
          {
            var xValue = Math.Round(ChartArea.PointToValue(ChartArea.PrimaryAxis, currentPosition), 0, MidpointRounding.AwayFromZero);
            if (m_activeSeries.IsXValueWithinRange(xValue))
            {
              m_activeSeries.FindNearestChartPoint(e.GetPosition(m_activeSeries), out m_selectedXValue, out m_yValue, out _);
              if (double.IsNaN(m_selectedXValue))
              {
                m_selectedXValue = xValue;
                m_yValue = m_activeSeries.GetYValueBasedOnXValue(m_selectedXValue);
              }
              SelectedIndex = m_orderingSeries.GetIndexOfXValue(m_selectedXValue);
              var axis = GetSeriesAxis(m_activeSeries);
              if (axis != null)
              {
                m_allowPositionChange = true;
                UpdateCursor(m_selectedXValue, ChartArea.ValueToPoint(ChartArea.PrimaryAxis, m_selectedXValue), ChartArea.ValueToPoint(axis, m_yValue));
                if (!m_isMoveIndex)
                {
                  this.CursorMouseMoved?.Invoke(this, (MouseEventArgs)e);
                }
              }
            }
          }
        }
        m_allowPositionChange = false;
      }    
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // Ends the drag, so later moves count as hover and are cancelled.
      m_isMouseDown = false;
    }

    /// <summary>
    /// Empty override, so double taps have no effect.
    /// </summary>
    protected override void OnDoubleTapped(MouseButtonEventArgs e)
    {
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      m_isMouseEntered = true;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      m_isMouseEntered = false;
      m_isMouseMove = false;
    }

    /// <summary>
    /// Hover moves are cancelled and their flag cleared. Any other move not allowed by a caller and
    /// not coming from MaintainValuePosition is cancelled after the cursor is put back at the
    /// stored x value.
    /// </summary>
    private void ToolboxTrackBallBehaviour_PositionChanging(object sender, Syncfusion.UI.Xaml.Charts.PositionChangingEventArgs e)
    {
      if (m_isMouseMove && !m_isMouseDown)
      {
        e.Cancel = true;
        m_isMouseMove = false;
      }
      else if (!m_allowPositionChange && !m_isMaintainingPosition)  
      {
        MaintainValuePosition(m_selectedXValue);
        e.Cancel = true;
      } 
    }

    private void ToolboxTrackBallBehaviour_PositionChanged(object sender, Syncfusion.UI.Xaml.Charts.PositionChangedEventArgs e)
    {
      if (OffChartAreaTrackBallStyle != null)
      {
        if (m_activeSeries != null)
        {
          var pointInfo = PointInfos.FirstOrDefault(p => p.Series == m_activeSeries);
          if (pointInfo != null)
          {
            var axis = GetSeriesAxis(m_activeSeries);
            // Example: with an arrange rect spanning 50 to 400, a point Y of 420 selects the
            // off-chart style.
            if (pointInfo.Y < axis.ArrangeRect.Top || pointInfo.Y > axis.ArrangeRect.Bottom)
            {
              ChartTrackBallStyle = OffChartAreaTrackBallStyle;
            }
            else
            {
              ChartTrackBallStyle = m_defaultTrackBallStyle;
            }
          }
        }
        else if( m_isDefaultTrackBallStyleInitialised)
        {
          ChartTrackBallStyle = OffChartAreaTrackBallStyle;
        }
      }
      // Series cursor values are not rewritten while a position is being maintained.
      if (!m_isMaintainingPosition)
      {
        UpdateCursorValues();
      }
    }

    private void m_activeYAxis_ActualRangeChanged(object sender, ActualRangeChangedEventArgs e)
    {
      var range = ((IRangeAxis)sender).Range;
      // An empty stored range, as after attachment, only records the new range without redrawing.
      if (!m_activeYAxisRange.IsEmpty)
      {
        if (range.Start != m_activeYAxisRange.Start || range.End != m_activeYAxisRange.End)
        {
          // The redraw is queued at Render priority instead of running inside the range event.
          this.Dispatcher.InvokeAsync(() =>
          {
            ForceCursorRedraw();
          }, DispatcherPriority.Render);
        }
      }
      if (!this.m_isXIndexInitialised)
      {
        SetCursorToIndex(SelectedIndex);
      }
      m_activeYAxisRange = range;
    }

    /// <summary>
    /// Scrolls the primary axis so the selected x comes into view; an x inside the visible range
    /// leaves the zoom unchanged. Example: with 100 points, a visible delta of 20 and a selected x
    /// of 61 beyond an end of 60, zoomf is (61 - 1 - 10) / 100 = 0.5. Values are clamped to 0 on
    /// the left and to 1 on the right.
    /// </summary>
    private void UpdateZoomPosition()
    {
      var primaryAxis = ChartArea.PrimaryAxis;
      var visibleRange = primaryAxis.VisibleRange;
      var dataCount = m_orderingSeries.DataCount;
      if (dataCount > 0)
      {
        var zoomf = (m_selectedXValue - 1 - visibleRange.Delta / 2) / (dataCount);
        if (m_selectedXValue < visibleRange.Start)
        {
          primaryAxis.ZoomPosition = zoomf >= 0 ? zoomf : 0;
        }
        else if (m_selectedXValue > visibleRange.End)
        {
          primaryAxis.ZoomPosition = zoomf <= 1 ? zoomf : 1;
        } 
      }
    }

    /// <summary>
    /// The NaN guard tests the field, which every caller also passes as xValue. An x value missing
    /// from the ordering series gives index -1 and leaves the cursor in place.
    /// </summary>
    private void MaintainValuePosition(double xValue)
    { 
      if (!m_isMaintainingPosition && !double.IsNaN(m_selectedXValue))
      {
        m_isMaintainingPosition = true;
        if (m_activeSeries != null)
        {
          var axis = GetSeriesAxis(m_activeSeries);
          if (axis != null)
          {
            SelectedIndex = m_orderingSeries.GetIndexOfXValue(xValue);
            if (SelectedIndex != -1)
            {
              var yValues = GetYValuesBasedOnIndex(SelectedIndex, m_activeSeries);
              var yValue = double.NaN;
              if (yValues.Any())
              {
                yValue = yValues.First();
              }
              UpdateCursor(xValue, ChartArea.ValueToPoint(ChartArea.PrimaryAxis, xValue), ChartArea.ValueToPoint(axis, yValue));
            }
          }
        }
        m_isMaintainingPosition = false;
      }
    }

    /// <summary>
    /// Nudges coordinates at the plot edges, positions the base trackball, fills in point infos at
    /// the edges when needed, and then places the cursor line and the origin trackball on the
    /// adorning canvas.
    /// </summary>
    private void UpdateCursor(double xValue, double xCoordinate, double yCoordinate)
    {
      var isEndOfChart = false;      
      var isStartOfChart = false;
      var primaryAxis = ChartArea.PrimaryAxis;
      // Example: with a PlotOffsetStart of 10 and an xCoordinate of 10, the distance is -1, which
      // lies within [-1.5, 0], so the x becomes 11 and the start flag is set.
      var distanceFromStart = xCoordinate - primaryAxis.PlotOffsetStart - 1;
      if (distanceFromStart <= 0 && distanceFromStart >= -1.5)
      {        
        xCoordinate += 1;
        isStartOfChart = true;
      }
      // The right edge is detected only by an exact match with the ordering series' width minus
      // the end offset.
      if (xCoordinate == m_orderingSeries.ActualWidth - primaryAxis.PlotOffsetEnd)
      {
        xCoordinate -= 1;
        isEndOfChart = true;
      }
      this.OnPointerPositionChanged(new Point(xCoordinate, yCoordinate));
      if (IsUserMovementEnabled)
      {
        var seriesClipWidth = xCoordinate + ChartArea.SeriesClipRect.Left;
        
        // At either edge, if the base produced no point infos, they are built by hand: one for the
        // ordering series and, when it shows trackball info, one for the active series at its
        // first or last point.
        if (isEndOfChart || isStartOfChart)
        {
          if (PointInfos.Any())
          {
            GenerateTrackBalls();
          }
          else
          {
            ClearItems();
            var orderPoint = new ChartPointInfo()
            {
              X = seriesClipWidth,
              BaseX = seriesClipWidth,
            };
            // The ordering point always uses the y at index 0, whichever edge was hit.
            var currentYValue = m_orderingSeries.GetYValueBasedOnXValue(m_orderingSeries.GetXValueAtIndex(0));
            var coordinateValue = ChartArea.ValueToPoint(this.GetSeriesAxis(m_orderingSeries), currentYValue);
            orderPoint.Y = coordinateValue;
            orderPoint.BaseY = coordinateValue;
            var stringXValue = xValue.ToString();
            orderPoint.ValueX = stringXValue; 
            var stringYValue = currentYValue.ToString();
            orderPoint.ValueY = stringYValue;
            orderPoint.SeriesValues = new System.Collections.ObjectModel.ObservableCollection<string>();
            orderPoint.SeriesValues.Add(stringXValue);
            orderPoint.SeriesValues.Add(stringYValue);
            orderPoint.Series = m_orderingSeries;
            PointInfos.Add(orderPoint);
            // The null-conditional makes a missing active series count as not showing trackball
            // info.
            if (((CartesianSeries)m_activeSeries)?.ShowTrackballInfo ?? false)
            {
              var pointInfo = new ChartPointInfo()
              {
                X = seriesClipWidth,
                BaseX = seriesClipWidth,
              };
              var yValue = m_activeSeries.GetYValueBasedOnXValue(m_activeSeries.GetXValueAtIndex(isStartOfChart ? 0 
                : m_activeSeries.DataCount - 1));
              var coordinateYValue = ChartArea.ValueToPoint(this.GetSeriesAxis(m_activeSeries), yValue);
              pointInfo.Y = coordinateYValue;
              pointInfo.BaseY = coordinateYValue;              
              pointInfo.ValueX = stringXValue;
              var StringYValue = yValue.ToString();
              pointInfo.ValueY = StringYValue;
              pointInfo.SeriesValues = new System.Collections.ObjectModel.ObservableCollection<string>();
              pointInfo.SeriesValues.Add(stringXValue);
              pointInfo.SeriesValues.Add(StringYValue);
              pointInfo.Series = m_activeSeries;
              PointInfos.Add(pointInfo);
            }
            GenerateTrackBalls();
          } 
        }
        var visible = xCoordinate >= 0;
        if (AdorningCanvas != null && !double.IsNaN(seriesClipWidth))
        {
          // Only the first Line child is moved. The one-pixel shifts undo the edge nudges, so at
          // the start an xCoordinate raised from 10 to 11 still draws the line at 10 plus the clip
          // left.
          foreach (var item in AdorningCanvas.Children)
          {
            var line = item as Line;
            if (line != null)
            {
              if (isEndOfChart)
              {
                line.X1 = seriesClipWidth + 1;
                line.X2 = seriesClipWidth + 1;
              }
              else if (isStartOfChart)
              {
                line.X1 = seriesClipWidth - 1;
                line.X2 = seriesClipWidth - 1;
              }
              else
              {
                line.X1 = seriesClipWidth;
                line.X2 = seriesClipWidth;
              }
              line.Y1 = 0;
              line.Y2 = ChartArea.SeriesClipRect.Height;
              line.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
              break;
            }
          }
          // The origin trackball appears only for the first ordering x at a y coordinate equal to
          // the clip height, that is, at the bottom of the plot. Clipping is disabled so the half
          // of the ball outside the canvas still renders.
          if (m_activeSeries.ShowTrackballInfo && xValue == m_orderingSeries.GetXValueAtIndex(0)
            && yCoordinate == ChartArea.SeriesClipRect.Height)
          {
            // Removing before adding keeps the trackball from being added to the canvas twice.
            AdorningCanvas.Children.Remove(m_originTrackBall);
            Canvas.SetLeft(m_originTrackBall, seriesClipWidth - m_originTrackBall.Width / 2);
            Canvas.SetTop(m_originTrackBall, m_activeYAxis.ActualHeight - m_originTrackBall.Height / 2);
            m_originTrackBall.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            AdorningCanvas.ClipToBounds = false;
            AdorningCanvas.Children.Add(m_originTrackBall);
          }
          else
          {
            AdorningCanvas.Children.Remove(m_originTrackBall);
            AdorningCanvas.ClipToBounds = true;
          }
          m_isXIndexInitialised = true;
        }
      }
    }

    private void ForceCursorRedraw()
    {
      // Moving off screen and then re-applying the stored x makes the base rebuild its trackballs
      // at the current layout.
      m_allowPositionChange = true;
      OnPointerPositionChanged(s_offScreenPoint);
      MaintainValuePosition(m_selectedXValue);
      m_allowPositionChange = false;
    }

    private ChartAxis GetSeriesAxis(ChartSeriesBase series)
    {
      // Matches the axis whose DataContext equals the series' DataContext; returns null if none
      // does.
      return ChartArea.Axes.FirstOrDefault(a => a.DataContext == series.DataContext);
    }

    private void HideCursor()
    {
      // The bracket lets the move caused by deactivation pass PositionChanging.
      m_allowPositionChange = true;
      IsActivated = false;
      m_allowPositionChange = false;
    }
  }
}
