/*
 * Builds the list of metric comparison view models this control displays, from a task source, a
 * list of metric names and a metric alias resolver. A change to any of the three, or an in-place
 * edit of the metric list, triggers a full rebuild through UpdateMetrics. The rebuild clears the
 * existing items and refills the same ViewModels collection, which serves as the ItemsSource. The
 * comparison mode manager is taken from the source whenever the source implements that interface.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;

using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;

namespace Qualefen.Toolbox.Controls
{
    public class MetricsControl : ItemsControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ITaskSource), typeof(MetricsControl), new FrameworkPropertyMetadata(OnSourceChanged));
        public static readonly DependencyProperty MetricAliasResolverProperty = DependencyProperty.Register("MetricAliasResolver", typeof(MetricAliasResolver), typeof(MetricsControl), new FrameworkPropertyMetadata(OnMetricAliasResolverChanged));
        /// <summary>
        /// Read-only to callers: only OnSourceChanged sets it, through this key.
        /// </summary>
        public static readonly DependencyPropertyKey ComparisonModeManagerPropertyKey = DependencyProperty.RegisterReadOnly("ComparisonModeManager", typeof(IComparisonModeManager), typeof(MetricsControl), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty ComparisonModeManagerProperty = ComparisonModeManagerPropertyKey.DependencyProperty;
        public static readonly DependencyProperty MetricsProperty = DependencyProperty.Register("Metrics", typeof(ObservableStringCollection), typeof(MetricsControl), new FrameworkPropertyMetadata(OnMetricsChanged));


        static MetricsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricsControl), new FrameworkPropertyMetadata(typeof(MetricsControl)));
        }


        public MetricsControl()
        {
            // ViewModels is created once and used as the ItemsSource, so every rebuild clears and
            // refills this collection instead of replacing it.
            this.ViewModels = new ObservableCollection<MetricComparisonViewModel>();
            this.ItemsSource = this.ViewModels;
        }


        public ITaskSource Source
        {
            get { return this.GetValue(SourceProperty) as ITaskSource; }
            set { this.SetValue(SourceProperty, value); }
        }


        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControl)d;
            control.OnSourceChanged();
        }


        void OnSourceChanged()
        {
            // The as-cast gives null when the source does not implement IComparisonModeManager. It
            // must run before UpdateMetrics, which reads this property for every item it creates.
            this.ComparisonModeManager = this.Source as IComparisonModeManager;
            this.UpdateMetrics();
        }


        public MetricAliasResolver MetricAliasResolver
        {
            get { return this.GetValue(MetricAliasResolverProperty) as MetricAliasResolver; }
            set { this.SetValue(MetricAliasResolverProperty, value); }
        }


        static void OnMetricAliasResolverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControl)d;
            control.OnMetricAliasResolverChanged();
        }


        void OnMetricAliasResolverChanged()
        {
            this.UpdateMetrics();
        }


        public IComparisonModeManager ComparisonModeManager
        {
            get { return (IComparisonModeManager)this.GetValue(ComparisonModeManagerProperty); }
            private set { this.SetValue(ComparisonModeManagerPropertyKey, value); }
        }


        public ObservableStringCollection Metrics
        {
            get { return this.GetValue(MetricsProperty) as ObservableStringCollection; }
            set { this.SetValue(MetricsProperty, value); }
        }


        static void OnMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControl)d;
            control.OnMetricsChanged();
        }


        void OnMetricsChanged()
        {
            if (this.Metrics != null)
            {
                // Subscribing here makes additions, removals and other in-place edits of the
                // metric list rebuild the items, not just replacement of the whole collection.
                this.Metrics.CollectionChanged += this.Metrics_CollectionChanged;
            }

            this.UpdateMetrics();
        }


        public ObservableCollection<MetricComparisonViewModel> ViewModels { get; private set; }


        void Metrics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateMetrics();
        }


        void UpdateMetrics()
        {
            // Clearing first means that missing inputs leave an empty list rather than stale
            // items.
            this.ViewModels.Clear();

            ITaskSource taskSource = this.Source;

            // All three inputs must be set before anything is built.
            if ((taskSource != null) && (this.Metrics != null) && (this.MetricAliasResolver != null))
            {
                // Get both data selections.
                DataSelection timeSelection = taskSource.GetDataSelection(true);
                // Without the selection from GetDataSelection(true), no items are created. The
                // selection from GetDataSelection(false) is optional.
                if (timeSelection != null)
                {
                    DataSelection unfilteredSelection = taskSource.GetDataSelection(false);

                    IComparisonModeManager comparisonModeManager = this.ComparisonModeManager;

                    foreach (string metric in this.Metrics)
                    {
                        // Metric names the resolver returns null for are skipped. For example,
                        // with Metrics ["a", "b"] and only "a" resolvable, the rebuild yields one
                        // item.
                        var properties = this.MetricAliasResolver[metric];

                        if (properties != null)
                        {
                            var timeSelectionMetricVM = new MetricViewModel(timeSelection, properties, true);
                            // When there is no unfiltered selection, the comparison view model
                            // receives null for its second metric.
                            var unfilteredMetricVM = (unfilteredSelection != null) ? new MetricViewModel(unfilteredSelection, properties, true) : null;

                            // Items are added in the same order as the Metrics collection.
                            this.ViewModels.Add(new MetricComparisonViewModel(taskSource, comparisonModeManager, timeSelectionMetricVM, unfilteredMetricVM));
                        }
                    }
                }                
            }
        }
    }
}
