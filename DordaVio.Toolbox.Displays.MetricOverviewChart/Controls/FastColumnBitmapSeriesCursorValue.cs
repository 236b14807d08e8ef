/*
 * Extends the fast column bitmap series with cursor properties and lookups that map between x
 * values, their positions and the matching y values. Every lookup first re-reads ActualXValues
 * into m_xValuesCollection, so each result reflects the series data at the moment of the call.
 * OnDataSourceChanged refreshes the same field, or clears it for a null source. When the y axis is
 * a ToolboxNumericalAxis, a change of visible range also sets that axis's range padding. The
 * choice depends on the axis's explicit bounds, on whether the y range is flat, and on its
 * min-max-ticks mode.
 */
using System.Windows;
using System.Windows.Media;
using DordaVio;
using Syncfusion.UI.Xaml.Charts;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    public class FastColumnBitmapSeriesCursorValue : FastColumnBitmapSeries
    {
        #region Public Fields

        /// <summary>
        /// CursorValue defaults to NaN.
        /// </summary>
        public static readonly DependencyProperty CursorValueProperty = DependencyProperty.Register("CursorValue", typeof(double), typeof(FastColumnBitmapSeriesCursorValue), new PropertyMetadata(double.NaN));
        /// <summary>
        /// The metadata supplies no default value, so CursorBrush starts as null.
        /// </summary>
        public static readonly DependencyProperty CursorBrushProperty = DependencyProperty.Register("CursorBrush", typeof(Brush), typeof(FastColumnBitmapSeriesCursorValue), new PropertyMetadata());

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Holds ActualXValues as doubles, or null when those values are not an
        /// IEnumerable&lt;double&gt;, because the cast uses as.
        /// </summary>
        private IEnumerable<double> m_xValuesCollection;

        #endregion Private Fields

        #region Public Properties

        public double CursorValue
        {
            get { return (double)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }

        public Brush CursorBrush
        {
            get { return (Brush)GetValue(CursorBrushProperty); }
            set { SetValue(CursorBrushProperty, value); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only the first and last x values are used as bounds, so the test is a true range check
        /// only when x values ascend. For x values 1, 2 and 5, a value of 3 returns true although
        /// no point sits at 3. Null or empty x values give false.
        /// </summary>
        public bool IsXValueWithinRange(double value)
        {
            bool exists = false;
            InitialiseXValuesCollection();

            if (m_xValuesCollection != null && m_xValuesCollection.Any() && value >= m_xValuesCollection.First() && value <= m_xValuesCollection.Last())
            {
                exists = true;
            }

            return exists;
        }

        /// <summary>
        /// Returns NaN for a negative or too-large index and when there are no x values. Count()
        /// and ElementAt() may each walk the whole sequence when it is not a list.
        /// </summary>
        public double GetXValueAtIndex(int index)
        {
            double value = double.NaN;
            InitialiseXValuesCollection();

            if (m_xValuesCollection != null && m_xValuesCollection.Any() && index >= 0 && index < m_xValuesCollection.Count())
            {
                value = m_xValuesCollection.ElementAt(index);
            }

            return value;
        }

        /// <summary>
        /// Linear search using exact double equality that returns the first matching position, or
        /// -1. A NaN argument never matches, and neither does a value that differs only by
        /// rounding, such as 0.1 + 0.2 against 0.3.
        /// </summary>
        public int GetIndexOfXValue(double value)
        {
            int index = 0;
            bool exists = false;
            InitialiseXValuesCollection();

            if (m_xValuesCollection != null)
            {
                foreach (var xValue in m_xValuesCollection)
                {
                    if (xValue == value)
                    {
                        exists = true;
                        break;
                    }
                    index++;
                }
            }

            if (!exists) return -1;

            return index;
        }

        /// <summary>
        /// Locates xValue with the same exact-equality search as GetIndexOfXValue and reads YValues
        /// at that position. It therefore relies on YValues lining up index for index with the x
        /// values. Returns NaN when xValue is not found.
        /// </summary>
        public double GetYValueBasedOnXValue(double xValue)
        {
            bool exists = false;
            int index = 0;
            InitialiseXValuesCollection();

            if (m_xValuesCollection != null)
            {
                foreach (var value in m_xValuesCollection)
                {
                    if (xValue == value)
                    {
                        exists = true;
                        break;
                    }
                    index++;
                }
            }

            if (!exists) return double.NaN;

            return YValues[index];
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void OnVisibleRangeChanged(VisibleRangeChangedEventArgs e)
        {
            base.OnVisibleRangeChanged(e);

            // Padding is adjusted only for a ToolboxNumericalAxis; any other axis type keeps its
            // own setting.
            if (YAxis is ToolboxNumericalAxis yAxis)
            {
                // Padding is chosen here only when neither bound is set. If Minimum or Maximum is
                // set, None keeps the given bounds unchanged.
                if (!yAxis.Minimum.HasValue && !yAxis.Maximum.HasValue)
                {
                    // A flat range gets Additional padding, so the axis still has some width
                    // around the single value. For example, every y value equal to 5 gives a range
                    // of 5 to 5.
                    if (YRange.Start == YRange.End)
                    {
                        yAxis.RangePadding = NumericalPadding.Additional;
                    }
                    else
                    {
                        // In min-max-ticks mode no padding is added, so the axis ends match the
                        // data range that the end ticks mark. Otherwise the ends are rounded.
                        yAxis.RangePadding = yAxis.DisplayMinMaxTicksOnly ? NumericalPadding.None : NumericalPadding.Round;
                    }
                }
                else
                {
                    yAxis.RangePadding = NumericalPadding.None;
                }
            }
        }

        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnDataSourceChanged(oldValue, newValue);

            // A null source clears the cached x values instead of reading ActualXValues.
            if (newValue == null)
            {
                m_xValuesCollection = null;
                return;
            }

            InitialiseXValuesCollection();
        }

        #endregion Protected Methods

        #region Private Methods

        private void InitialiseXValuesCollection()
        {
            m_xValuesCollection = ActualXValues as IEnumerable<double>;
        }

        #endregion Private Methods
    }
}
