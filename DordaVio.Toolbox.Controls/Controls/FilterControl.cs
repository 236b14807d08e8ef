using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// The filter box of a FilteringListBox: its template edits the Text of <see cref="Filter"/>.
    /// </summary>
    public class FilterControl : Control
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
            "Filter",
            typeof(NameFilter),
            typeof(FilterControl));

        static FilterControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterControl),
                                                     new FrameworkPropertyMetadata(typeof(FilterControl)));
        }

        public NameFilter Filter
        {
            get { return (NameFilter) GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// Keys pressed in a list that carries the filter: Escape clears the filter text and
        /// Backspace takes off its last character. Keys typed into the filter box itself are left
        /// to the box.
        /// </summary>
        public static void OnPreviewKeyDown(NameFilter filter, KeyEventArgs e)
        {
            if (filter == null || filter.Text.Length == 0 || e.OriginalSource is TextBox)
                return;

            if (e.Key == Key.Escape)
            {
                filter.Text = string.Empty;
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                filter.Text = filter.Text.Substring(0, filter.Text.Length - 1);
                e.Handled = true;
            }
        }
    }
}
