/*
 * Mirrors a TabControl's tab headers as ListBox items and keeps both selections in step. Assigning
 * the TabControl property moves the SelectionChanged subscription to the new TabControl and
 * rebuilds the header list. Each control's SelectionChanged handler copies its index to the other
 * only when the two differ, so a change made by one side stops after one round trip.
 */
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.UI.Controls
{
    public class AttachableTabHeaderPanel : ListBox
    {
        // Define a dependency property
        public static readonly DependencyProperty TabControlProperty =
            DependencyProperty.Register(nameof(TabControl), typeof(TabControl), typeof(AttachableTabHeaderPanel),
                new FrameworkPropertyMetadata(null, OnTabControlChanged));

        public TabControl TabControl
        {
            get { return (TabControl)GetValue(TabControlProperty); }
            set { SetValue(TabControlProperty, value); }
        }

        static AttachableTabHeaderPanel()
        {
            // Points the default style key at this type so the theme style keyed to it is used in
            // place of the ListBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttachableTabHeaderPanel), new FrameworkPropertyMetadata(typeof(AttachableTabHeaderPanel)));
        }
        public AttachableTabHeaderPanel()
        {
            SelectionChanged += AttachableTabHeaderPanel_SelectionChanged;
        }

        private static void OnTabControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabHeaderPanel = (AttachableTabHeaderPanel)d;
            var oldTabControl = e.OldValue as TabControl;
            if (oldTabControl != null)
            {
                // Unhooking the previous TabControl stops it from still driving this panel's
                // selection after being replaced.
                oldTabControl.SelectionChanged -= tabHeaderPanel.TabControl_SelectionChanged;
            }
            var newTabControl = e.NewValue as TabControl;
            if (newTabControl != null)
            {
                newTabControl.SelectionChanged += tabHeaderPanel.TabControl_SelectionChanged;
            }
            // Headers are rebuilt only here, when the TabControl property itself changes.
            tabHeaderPanel.UpdateHeaders();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so comparing OriginalSource keeps selectors nested inside
            // tab content from moving the panel.
            if (TabControl != null && e.OriginalSource == TabControl && SelectedIndex != TabControl.SelectedIndex)
            {
                SelectedIndex = TabControl.SelectedIndex;
            }
        }

        private void UpdateHeaders()
        {
            Items.Clear();
            if (TabControl != null)
            {
                foreach (TabItem tabItem in TabControl.Items)
                {
                    // Use the header text if it is a string
                    var header = tabItem.Header as string;
                    if (header != null)
                    {
                        Items.Add(new ListBoxItem()
                        {
                            Content = header
                        });
                    }
                    else
                    {
                        // check if it is a framework element
                        var headerFramework = tabItem.Header as FrameworkElement;
                        if (headerFramework != null)
                        {
                            // A header element goes through Clone() rather than being added
                            // directly.
                            Items.Add(new ListBoxItem()
                            {
                                Content = headerFramework.Clone()
                            });
                        }
                        else
                        {
                            Items.Add(new ListBoxItem()
                            {
                                Content = tabItem.Header
                            });
                        }
                    }
                }

                // With no tab selected but tabs present, the first header is chosen; for 3 tabs at
                // index -1 the panel picks 0, and its own handler then sets the TabControl to 0.
                if (TabControl.SelectedIndex >= 0)
                {
                    SelectedIndex = TabControl.SelectedIndex;
                }
                else if (TabControl.Items.Count > 0)
                {
                    SelectedIndex = 0;
                }
            }
        }

        private void AttachableTabHeaderPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipping equal indexes ends the echo when the TabControl's handler writes back the
            // same value.
            if (TabControl != null && TabControl.SelectedIndex != SelectedIndex)
            {
                TabControl.SelectedIndex = SelectedIndex;
            }
        }
    }
}
