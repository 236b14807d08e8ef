/*
 * Extends ListBox with a NameFilter that is handed to a FilterControl named PART_filterControl in
 * its template, plus a FilterWatermark string property. Key presses first go, with the current
 * filter, to FilterControl's static key handler. A mouse press focuses the list so that later
 * typing reaches it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordaVio.Toolbox.Controls.Controls
{
    public class FilteringListBox : ListBox
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
            "Filter",
            typeof(NameFilter),
            typeof(FilteringListBox),
            new UIPropertyMetadata(null, OnFilterChanged));

        public static readonly DependencyProperty FilterWatermarkProperty = DependencyProperty.Register(
            "FilterWatermark",
            typeof(string),
            typeof(FilteringListBox));

        static FilteringListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilteringListBox),
                                                     new FrameworkPropertyMetadata(typeof(FilteringListBox)));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Controls.ListBox.OnApplyTemplate", Justification = "Suppression is OK here.")]
        public NameFilter Filter
        {
            get { return (NameFilter) GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        private static void OnFilterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((FilteringListBox) obj).OnFilterChanged(args.NewValue as NameFilter);
        }

        /// <summary>
        /// Covers a filter set after the template is applied; if it is set before, OnApplyTemplate
        /// passes it on, so either order ends with the part holding the current filter.
        /// </summary>
        private void OnFilterChanged(NameFilter newFilter)
        {
            if (m_partFilterControl != null)
            {
                m_partFilterControl.Filter = newFilter;
            }
        }

        public string FilterWatermark
        {
            get { return (string) GetValue(FilterWatermarkProperty); }
            set { SetValue(FilterWatermarkProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template without this element leaves the part null and the filter unforwarded; an
            // element of another type makes the cast throw.
            m_partFilterControl = (FilterControl) Template.FindName("PART_filterControl", this);
            if (m_partFilterControl != null)
            {
                m_partFilterControl.Filter = Filter;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Runs before the base ListBox handling, so the filter helper sees each key first.
            FilterControl.OnPreviewKeyDown(Filter, e);

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Focus follows the click so that key presses then reach OnPreviewKeyDown.
            Focus();
        }
        FilterControl m_partFilterControl;
    }
}
