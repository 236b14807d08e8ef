// Stand-in for the tab control of Syncfusion's WPF tools (Syncfusion.Windows.Tools.Controls): a
// TabControl whose tabs carry a close button; the button raises OnCloseButtonClick with the tab, and
// the tab is then removed from the control's items (or from its ItemsSource list).
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class CloseTabEventArgs : RoutedEventArgs
    {
        public CloseTabEventArgs(TabItemExt targetTabItem)
        {
            TargetTabItem = targetTabItem;
        }

        public TabItemExt TargetTabItem { get; }
    }

    public class TabItemExt : TabItem
    {
        internal TabControlExt Owner { get; set; }

        protected override void OnHeaderChanged(object oldHeader, object newHeader)
        {
            base.OnHeaderChanged(oldHeader, newHeader);
            if (newHeader is UIElement)
                return;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var header = new ContentPresenter { Content = newHeader, VerticalAlignment = VerticalAlignment.Center };
            header.SetBinding(ContentPresenter.ContentTemplateProperty, new System.Windows.Data.Binding("HeaderTemplate") { Source = this });
            panel.Children.Add(header);
            var close = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
            close.Click += (s, e) => Owner?.Close(this);
            panel.Children.Add(close);
            Header = panel;
        }
    }

    public class TabControlExt : TabControl
    {
        public event EventHandler<CloseTabEventArgs> OnCloseButtonClick;

        protected override DependencyObject GetContainerForItemOverride() => new TabItemExt { Owner = this };

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItemExt;

        internal void Close(TabItemExt tab)
        {
            OnCloseButtonClick?.Invoke(this, new CloseTabEventArgs(tab));
            object item = ItemContainerGenerator.ItemFromContainer(tab);
            if (ItemsSource is IList list)
                list.Remove(item);
            else
                Items.Remove(tab);
        }
    }
}
