// Stand-in for the code editor of Syncfusion's WPF controls (Syncfusion.Windows.Edit): a multi-line
// TextBox that loads the file named by DocumentSource, selects whole lines and keeps the list of
// underlined ranges; it has no highlighting and shows no intellisense pop-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.Windows.Edit.Interfaces;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Edit")]

namespace Syncfusion.Windows.Edit
{
    public enum UnderlineStyle
    {
        Solid,
        Dot,
        Dash,
        WaveLine
    }

    /// <summary>A range of text: lines and the character indexes on the first and last line.</summary>
    public class SelectionPointer
    {
        public int StartLine { get; set; }
        public int EndLine { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
    }

    /// <summary>An item of the intellisense list.</summary>
    public interface IIntellisenseItem
    {
        ImageSource Icon { get; set; }
        string Text { get; set; }
        string Tooltip { get; set; }
        IEnumerable<IIntellisenseItem> NestedItems { get; set; }
    }

    /// <summary>Raised when an intellisense item with nested items is chosen.</summary>
    public class EditIntellisenseArgs : EventArgs
    {
        public EditIntellisenseArgs(IEnumerable<IIntellisenseItem> itemsSource)
        {
            ItemsSource = itemsSource;
        }

        public IEnumerable<IIntellisenseItem> ItemsSource { get; }
    }

    public class EditControl : TextBox
    {
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register("DocumentSource", typeof(string), typeof(EditControl),
            new PropertyMetadata(null, (d, e) => ((EditControl)d).Load((string)e.NewValue)));

        private readonly List<KeyValuePair<SelectionPointer, ISnippetFormat>> m_underlines = new List<KeyValuePair<SelectionPointer, ISnippetFormat>>();

        public EditControl()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            FontFamily = new FontFamily("Consolas");
        }

        /// <summary>The file shown; setting it loads the file's text.</summary>
        public string DocumentSource
        {
            get => (string)GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }

        private void Load(string path)
        {
            Text = path != null && File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void ClearAllText()
        {
            Clear();
        }

        /// <summary>Selects from startIndex on startLine to endIndex on endLine (zero-based).</summary>
        public void SelectLines(int startLine, int endLine, int startIndex, int endIndex)
        {
            if (LineCount <= 0)
                return;
            int start = Position(startLine, startIndex);
            Select(start, Math.Max(0, Position(endLine, endIndex) - start));
            ScrollToLine(Math.Max(0, Math.Min(startLine, LineCount - 1)));
        }

        private int Position(int line, int index)
        {
            line = Math.Max(0, Math.Min(line, LineCount - 1));
            int first = GetCharacterIndexFromLineIndex(line);
            return first + Math.Max(0, Math.Min(index, GetLineLength(line)));
        }

        public ISnippetFormat RegisterUnderlineFormat(Brush brush, UnderlineStyle style)
        {
            return new SnippetFormat(brush, style);
        }

        public void SetUnderline(SelectionPointer pointer, ISnippetFormat format)
        {
            m_underlines.Add(new KeyValuePair<SelectionPointer, ISnippetFormat>(pointer, format));
        }

        public void RemoveUnderLine(SelectionPointer pointer)
        {
            m_underlines.RemoveAll(u => u.Key == pointer);
        }

        private sealed class SnippetFormat : ISnippetFormat
        {
            public SnippetFormat(Brush brush, UnderlineStyle style)
            {
                UnderlineBrush = brush;
                UnderlineStyle = style;
            }

            public Brush UnderlineBrush { get; }
            public UnderlineStyle UnderlineStyle { get; }
        }
    }
}

namespace Syncfusion.Windows.Edit.Interfaces
{
    /// <summary>A text format registered with the editor, such as an underline.</summary>
    public interface ISnippetFormat
    {
        Brush UnderlineBrush { get; }
        UnderlineStyle UnderlineStyle { get; }
    }
}
