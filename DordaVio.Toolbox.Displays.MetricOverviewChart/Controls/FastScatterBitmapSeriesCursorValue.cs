/*
 * Extends the fast scatter bitmap series with cursor properties and lookups that translate between
 * x values, their indexes and the matching y values. Every lookup refreshes m_xValuesCollection
 * from ActualXValues before reading it, so results track the current data. OnDataSourceChanged
 * performs the same refresh, or clears the field when the new source is null. When the y axis is a
 * ToolboxNumericalAxis, each visible-range change sets its range padding. The padding is chosen
 * from the axis's explicit bounds, whether the y range is flat, and its min-max-ticks mode.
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
    public class FastScatterBitmapSeriesCursorValue : FastScatterBitmapSeries
    {
        #region Public Fields

        /// <summary>
        /// Default CursorValue is NaN.
        /// </summary>
        public static readonly DependencyProperty CursorValueProperty = DependencyProperty.Register("CursorValue", typeof(double), typeof(FastScatterBitmapSeriesCursorValue), new PropertyMetadata(double.NaN));
        /// <summary>
        /// CursorBrush has no default in its metadata and so begins as null.
        /// </summary>
        public static readonly DependencyProperty CursorBrushProperty = DependencyProperty.Register("CursorBrush", typeof(Brush), typeof(FastScatterBitmapSeriesCursorValue), new PropertyMetadata());

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// The as cast leaves this null when ActualXValues is not an IEnumerable&lt;double&gt;.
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
        /// The first and last x values act as the bounds, so the result is a true range test only
        /// for ascending x values. For scatter points at x 1, 2 and 5, the value 3 counts as within
        /// range. No x values gives false.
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
        /// Any index below 0 or at or beyond Count(), or missing x values, yields NaN. Count() and
        /// ElementAt() may enumerate the sequence when it is not a list.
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
        /// Returns the index of the first x value exactly equal to value, or -1. A NaN argument
        /// never matches. A result of rounding, such as 0.1 + 0.2 compared with 0.3, does not match
        /// either.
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
        /// Finds xValue by the same exact-equality scan and reads YValues at the found index. This
        /// relies on YValues matching the x values position for position. An absent x value gives
        /// NaN.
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

            // Only a ToolboxNumericalAxis has its padding changed here.
            if (YAxis is ToolboxNumericalAxis yAxis)
            {
                // If either Minimum or Maximum is set, padding becomes None so that the set bound
                // is kept.
                if (!yAxis.Minimum.HasValue && !yAxis.Maximum.HasValue)
                {
                    // A flat range, such as all y values at 5 giving 5 to 5, gets Additional
                    // padding so the axis keeps a non-zero span.
                    if (YRange.Start == YRange.End)
                    {
                        yAxis.RangePadding = NumericalPadding.Additional;
                    }
                    else
                    {
                        // No padding in min-max-ticks mode keeps the end ticks at the data
                        // extremes. Otherwise the ends are rounded.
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

            // A null source clears the cache without reading ActualXValues.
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
