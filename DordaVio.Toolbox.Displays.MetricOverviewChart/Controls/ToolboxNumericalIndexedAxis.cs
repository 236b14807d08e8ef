/*
 * Replaces a Syncfusion numerical axis's generated labels with labels taken from a bound
 * collection of indexed data points. Each point is placed at its Index and shown as its AxisValue,
 * formatted with the axis LabelFormat in the current culture. Changing either dependency property
 * rebuilds the labels, but only while the axis is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Syncfusion.UI.Xaml.Charts;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    public class ToolboxNumericalIndexedAxis : NumericalAxis
    {
        #region Public properties

        /// <summary>
        /// Each item must be an IIndexedDataPoint, because the foreach casts every element and any
        /// other type fails at that cast.
        /// </summary>
        public static readonly DependencyProperty IndexCollectionProperty =
            DependencyProperty.Register(
                "IndexCollection",
                typeof(IEnumerable),
                typeof(ToolboxNumericalIndexedAxis),
                new PropertyMetadata(null, OnIndexCollectionChanged));

        public IEnumerable IndexCollection
        {
            get => (IEnumerable)GetValue(IndexCollectionProperty);
            set => SetValue(IndexCollectionProperty, value);
        }

        /// <summary>
        /// Shares the collection's change callback, so toggling it also rebuilds the labels.
        /// </summary>
        public static readonly DependencyProperty DisplayLabelsProperty =
            DependencyProperty.Register(
                "DisplayLabels",
                typeof(bool),
                typeof(ToolboxNumericalIndexedAxis),
                new PropertyMetadata(false, OnIndexCollectionChanged));

        public bool DisplayLabels
        {
            get => (bool)GetValue(DisplayLabelsProperty);
            set => SetValue(DisplayLabelsProperty, value);
        }

        #endregion

        protected override void GenerateVisibleLabels()
        {
            if (DisplayLabels && (IndexCollection != null))
                foreach (IIndexedDataPoint i in IndexCollection)
                {
                    // With VisibleRange.Start at 0.005, index 0 may fall outside the range, yet it
                    // still gets a label.
                    if (i.Index == 0 && VisibleRange.Start < 0.01)
                        // always display the 0th timestamp as it forms the base of the axis
                        VisibleLabels.Add(new ChartAxisLabel(i.Index, i.AxisValue.ToString(this.LabelFormat, CultureInfo.CurrentCulture), i.AxisValue));
                    else if (VisibleRange.Inside(i.Index))
                        VisibleLabels.Add(new ChartAxisLabel(i.Index, i.AxisValue.ToString(this.LabelFormat, CultureInfo.CurrentCulture), i.AxisValue));
                }

            // need two labels or the axis formatting goes pear shaped, one off the top & one off the bottom to space the axis correctly without displaying the titles
            if (VisibleLabels.Count == 0)
                VisibleLabels.Add(new ChartAxisLabel(0, " ", 1.0));
            // With no labels, the first step adds a blank at 0 and this one adds a blank at 1.0,
            // giving two.
            if (VisibleLabels.Count == 1)
                VisibleLabels.Add(new ChartAxisLabel(1.0, " ", 1.0));
        }

        private static void OnIndexCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((ToolboxNumericalIndexedAxis)d).OnIndexCollectionChanged();
        }

        private void OnIndexCollectionChanged()
        {
            // While hidden, no labels are built on change.
            if (this.IsVisible)
                this.GenerateVisibleLabels();
        }
    }
}
