/*
 * A tab item with an IsCollapsed flag that mouse presses on its template's PART_Border toggle.
 * OnApplyTemplate finds that border and hooks its PreviewMouseDown. The handler flips the flag
 * only while the tab is selected; pressing an unselected tab always clears it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Qualefen.UI.Controls
{
    [TemplatePart(Name = PART_Border, Type = typeof(Border))]
    public class CollapsibleTabItem : TabItem
    {
        public static readonly DependencyProperty IsCollapsedProperty;

        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        private Border m_partBorder;

        private const string PART_Border = "PART_Border";

        private static RoutedCommand s_collapseCommand;
        public static RoutedCommand CollapseCommand
        {
            get { return s_collapseCommand; }
        }

        static CollapsibleTabItem()
        {
            // Registered without metadata, so IsCollapsed defaults to false.
            IsCollapsedProperty = DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(CollapsibleTabItem));

            s_collapseCommand = new RoutedCommand();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CollapsibleTabItem), new FrameworkPropertyMetadata(typeof(CollapsibleTabItem)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_partBorder = GetTemplateChild(PART_Border) as Border;

            if (m_partBorder != null)
            {
                m_partBorder.PreviewMouseDown += new MouseButtonEventHandler(m_partBorder_PreviewMouseDown);
            }

        }

        void m_partBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Selected and expanded gives true, selected and collapsed gives false, and unselected
            // gives false. IsSelected is read before the press is handled further.
            IsCollapsed = IsSelected && !IsCollapsed;
        }
    }
}
