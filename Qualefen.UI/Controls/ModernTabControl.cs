using Qualefen.UI.Controls;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Qualefen.UI.Controls
{
    /// <summary>
    /// TabControl that adds a header area, sub-header panel, header styling, header visibility and
    /// collapse handling, all read by its default style.
    /// </summary>
    public class ModernTabControl : TabControl
    {
        public static readonly DependencyProperty CustomHeaderAreaProperty = DependencyProperty.Register(
            "CustomHeaderArea", typeof(ControlTemplate), typeof(ModernTabControl));

        public static readonly DependencyProperty SubItemsHeaderPanelProperty = DependencyProperty.Register(
            "SubItemsHeaderPanel", typeof(AttachableTabHeaderPanel), typeof(ModernTabControl));

        /// <summary>
        /// With no metadata the brush defaults to null.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register(
            "HeaderBackground", typeof(SolidColorBrush), typeof(ModernTabControl));

        /// <summary>
        /// Defaults to a zero Thickness when unset.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderThicknessProperty = DependencyProperty.Register(
            "HeaderBorderThickness", typeof(Thickness), typeof(ModernTabControl));

        //Indicates if the control supports collapsing of the selected content
        public static readonly DependencyProperty IsCollapsibleProperty = DependencyProperty.Register(
            "IsCollapsible", typeof(bool), typeof(ModernTabControl), new PropertyMetadata(false));

        /// <summary>
        /// Headers stay shown unless this is set otherwise.
        /// </summary>
        public static readonly DependencyProperty HeadersVisibilityProperty = DependencyProperty.Register(
            "HeadersVisibility", typeof(Visibility), typeof(ModernTabControl), new PropertyMetadata(Visibility.Visible));

        static ModernTabControl()
        {
            // Without this override WPF applies the base TabControl style, and the template that
            // consumes the header properties below is never used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernTabControl),
                                                        new FrameworkPropertyMetadata(typeof(ModernTabControl)));
        }

        public ModernTabControl()
        {
            //Register a collapsible tab item collapse command. Only appliable to collapsible tab items.
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(CollapsibleTabItem.CollapseCommand, ExecuteCollapse));
        }

        //Special area in Headers control row that could be used to place a custom control.
        public ControlTemplate CustomHeaderArea
        {
            get { return (ControlTemplate)GetValue(CustomHeaderAreaProperty); }
            set { SetValue(CustomHeaderAreaProperty, value); }
        }

        //A sub headers panel that can connect to a selected item view (TabItem.Content).
        public AttachableTabHeaderPanel SubItemsHeaderPanel
        {
            get { return (AttachableTabHeaderPanel)GetValue(SubItemsHeaderPanelProperty); }
            set { SetValue(SubItemsHeaderPanelProperty, value); }
        }

        //Representes the header background brush
        public SolidColorBrush HeaderBackground
        {
            get { return (SolidColorBrush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        //Representes the header border thickness
        public Thickness HeaderBorderThickness
        {
            get { return (Thickness)GetValue(HeaderBorderThicknessProperty); }
            set { SetValue(HeaderBorderThicknessProperty, value); }
        }

        //Indicates if the control supports collapsing of the selected content.
        public bool IsCollapsible
        {
            get { return (bool)GetValue(IsCollapsibleProperty); }
            set { SetValue(IsCollapsibleProperty, value); }
        }

        public Visibility HeadersVisibility
        {
            get { return (Visibility)GetValue(HeadersVisibilityProperty); }
            set { SetValue(HeadersVisibilityProperty, value); }
        }

        private void ExecuteCollapse(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            //Collapse the selected tab item
            if (SelectedItem is CollapsibleTabItem selectedTabItem)
            {
                // Does nothing when no tab is selected (null) or the selected item is not a
                // CollapsibleTabItem.
                selectedTabItem.IsCollapsed = true;
            }
        }
    }
}
