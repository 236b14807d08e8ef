/*
 * Chooses a DataTemplate for a LayoutMode item: Horizontal gets HorizontalTemplate, Vertical gets
 * VerticalTemplate, and any other kind of item gets null.
 */
using System.Windows;
using System.Windows.Controls;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    public class MetricsControlTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HorizontalTemplate { get; set; }
        public DataTemplate VerticalTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Stays null when the item is not a LayoutMode, including when the item itself is
            // null.
            var result = default(DataTemplate);

            if (item is LayoutMode)
            {
                var layoutMode = (LayoutMode)item;

                switch (layoutMode)
                {
                    case LayoutMode.Horizontal:
                        // Either template property may be unset, so a matched mode can still
                        // return null.
                        result = HorizontalTemplate;
                        break;
                    case LayoutMode.Vertical:
                        result = VerticalTemplate;
                        break;
                    default:
                        // Any LayoutMode value other than Horizontal or Vertical throws here
                        // instead of falling back to null.
                        throw new UnexpectedEnumValueException(nameof(layoutMode), (int)layoutMode, typeof(LayoutMode));
                }
            }

            return result;
        }
    }
}
