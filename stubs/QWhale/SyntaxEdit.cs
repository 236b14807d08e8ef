// Stand-in for the QWhale syntax editor control (not served): a multi-line TextBox with the members
// DordaVio.Forms.CsControl calls. It keeps an undo list, caret position, overwrite flag and bookmarks;
// it has no highlighting, outlining, IntelliSense, dialogs or printing.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QWhale.Editor
{
    [Flags]
    public enum NotifyState
    {
        None = 0,
        PositionChanged = 1,
        OverWriteChanged = 2
    }

    [Flags]
    public enum GutterOptions
    {
        None = 0,
        BookMarks = 1,
        LineNumbers = 2,
        Outlining = 4
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(NotifyState state)
        {
            State = state;
        }

        public NotifyState State { get; private set; }
    }

    public delegate void NotifyEvent(object sender, NotifyEventArgs e);

    public class Gutter
    {
        public GutterOptions Options { get; set; }
    }

    public class Outlining
    {
        public bool AllowOutlining { get; set; }
    }

    public class Braces
    {
        public QWhale.Editor.TextSource.BracesOptions BracesOptions { get; set; }
    }

    /// <summary>
    /// Printing is not offered by this stand-in; the dialogs do nothing.
    /// </summary>
    public class Printing
    {
        public void ExecutePrintDialog() { }

        public void ExecutePageSetupDialog() { }

        public void ExecutePrintPreviewDialog() { }
    }

    public class Selection
    {
        private readonly SyntaxEdit m_edit;

        internal Selection(SyntaxEdit edit)
        {
            m_edit = edit;
        }

        public bool CanCut()
        {
            return m_edit.SelectionLength > 0 && !m_edit.ReadOnly;
        }

        public bool CanCopy()
        {
            return m_edit.SelectionLength > 0;
        }

        public bool CanPaste()
        {
            return !m_edit.ReadOnly && Clipboard.ContainsText();
        }
    }

    public class SyntaxEdit : TextBox
    {
        private bool m_settingText;

        public SyntaxEdit(IContainer container)
        {
            Multiline = true;
            AcceptsTab = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = false;
            Source = new QWhale.Editor.TextSource.TextSource(this);
            Selection = new Selection(this);
            Gutter = new Gutter();
            Outlining = new Outlining();
            Braces = new Braces();
            Printing = new Printing();
            if (container != null)
            {
                container.Add(this);
            }
        }

        public event NotifyEvent SourceStateChanged;

        public QWhale.Editor.TextSource.TextSource Source { get; private set; }

        public Selection Selection { get; private set; }

        public Gutter Gutter { get; private set; }

        public Outlining Outlining { get; private set; }

        public Braces Braces { get; private set; }

        public Printing Printing { get; private set; }

        public QWhale.Syntax.Parsers.CsParser Lexer { get; set; }

        public bool UseDefaultMenu { get; set; }

        /// <summary>
        /// Text set by code is recorded in the undo list with reason None; typed text with reason Edit.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                m_settingText = true;
                try
                {
                    base.Text = value;
                }
                finally
                {
                    m_settingText = false;
                }
            }
        }

        /// <summary>
        /// The caret as X = character in the line, Y = line, both from 0.
        /// </summary>
        public Point Position
        {
            get
            {
                int line = GetLineFromCharIndex(SelectionStart);
                return new Point(SelectionStart - GetFirstCharIndexFromLine(line), line);
            }
            set
            {
                MoveTo(value.X, value.Y);
            }
        }

        public void MoveToLine(int line)
        {
            MoveTo(0, line);
        }

        public void MoveTo(int x, int y)
        {
            int lineStart = GetFirstCharIndexFromLine(Math.Max(0, Math.Min(y, Lines.Length - 1)));
            SelectionStart = Math.Max(0, Math.Min(lineStart + x, TextLength));
            SelectionLength = 0;
            ScrollToCaret();
            OnSourceStateChanged(NotifyState.PositionChanged);
        }

        /// <summary>
        /// The replace dialog is not offered by this stand-in.
        /// </summary>
        public void DisplayReplaceDialog() { }

        /// <summary>
        /// The go-to-line dialog is not offered by this stand-in.
        /// </summary>
        public void DisplayGotoLineDialog() { }

        /// <summary>
        /// Code snippets are not offered by this stand-in.
        /// </summary>
        public void CodeSnippets() { }

        internal void SetTextForUndo(string text)
        {
            base.Text = text;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Source.TextChanged(Text, m_settingText);
            base.OnTextChanged(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Insert)
            {
                Source.Overwrite = !Source.Overwrite;
                OnSourceStateChanged(NotifyState.OverWriteChanged);
            }
            else
            {
                OnSourceStateChanged(NotifyState.PositionChanged);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            OnSourceStateChanged(NotifyState.PositionChanged);
        }

        private void OnSourceStateChanged(NotifyState state)
        {
            if (SourceStateChanged != null)
            {
                SourceStateChanged(this, new NotifyEventArgs(state));
            }
        }
    }
}
