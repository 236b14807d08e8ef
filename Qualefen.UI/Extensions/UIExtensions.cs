using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Qualefen.UI.Extensions;

namespace Qualefen.UI
{
    public static class UIExtensions
    {
        /// <summary>
        /// Finds the nearest ancestor of a type; the element itself is not considered.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.FindAncestor<T>(ancestor => true);
        }

        /// <summary>
        /// Finds the nearest ancestor of a type, starting with the element itself when asked to.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element, bool includeSelf) where T : DependencyObject
        {
            return includeSelf && element is T self ? self : element.FindAncestor<T>();
        }

        /// <summary>
        /// Measures a text in a TextBlock's font.
        /// </summary>
        public static Size MeasureTextSize(this TextBlock textBlock, string text)
        {
            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                textBlock.Foreground,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            return new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }

        /// <summary>
        /// Makes a copy of an element by writing it to XAML and reading it back.
        /// </summary>
        public static T Clone<T>(this T element) where T : FrameworkElement
        {
            return (T)XamlReader.Parse(XamlWriter.Save(element));
        }

        /// <summary>
        /// All elements of a type below an element in the visual tree, depth first.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                    yield return match;
                foreach (T descendant in child.FindChildren<T>())
                    yield return descendant;
            }
        }

        /// <summary>
        /// Whether a file name ends in one of the extensions (".pds"), whatever the case.
        /// </summary>
        public static bool HasExtension(this string fileName, params string[] extensions)
        {
            string extension = Path.GetExtension(fileName);
            return extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gives keyboard focus to the TextBox around a clicked TextBlock and puts the caret at the
        /// end of its text.
        /// </summary>
        public static void SetParentTextBoxCursorOnMouseDown(this TextBlock textBlock)
        {
            TextBox textBox = textBlock.FindAncestor<TextBox>();
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                textBox.Focus();
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        /// <summary>
        /// Selects a list item and, when the click landed on the text of a TextBox in it, starts
        /// editing that TextBox.
        /// </summary>
        public static void SelectAndEditChildTextBoxOnMouseDown(this ListBoxItem item, TextBlock clickedTextBlock)
        {
            item.IsSelected = true;
            clickedTextBlock?.SetParentTextBoxCursorOnMouseDown();
        }
    }
}
