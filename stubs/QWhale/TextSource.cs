// Stand-in for the QWhale editor's text source (not served): the undo list, read-only and overwrite
// flags, caret position and bookmarks of a SyntaxEdit, as DordaVio.Forms.CsControl reads them.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace QWhale.Editor.TextSource
{
    public enum BracesOptions
    {
        None,
        Enabled
    }

    public enum UpdateReason
    {
        None,
        Edit
    }

    /// <summary>
    /// One undo step: the text before the change and why it changed.
    /// </summary>
    public class UndoData
    {
        public UndoData(string previousText, UpdateReason reason)
        {
            PreviousText = previousText;
            Reason = reason;
        }

        public string PreviousText { get; private set; }

        public UpdateReason Reason { get; private set; }
    }

    public class TextSource
    {
        private readonly SyntaxEdit m_edit;
        private readonly List<UndoData> m_redoList = new List<UndoData>();
        private string m_text = string.Empty;
        private bool m_restoring;

        internal TextSource(SyntaxEdit edit)
        {
            m_edit = edit;
            UndoList = new ArrayList();
            BookMarks = new List<int>();
        }

        public IList UndoList { get; private set; }

        /// <summary>
        /// Line numbers that carry a bookmark.
        /// </summary>
        public List<int> BookMarks { get; private set; }

        public bool ReadOnly
        {
            get { return m_edit.ReadOnly; }
            set { m_edit.ReadOnly = value; }
        }

        public bool Overwrite { get; set; }

        public Point Position
        {
            get { return m_edit.Position; }
        }

        public bool CanUndo()
        {
            return UndoList.Count > 0;
        }

        public bool CanRedo()
        {
            return m_redoList.Count > 0;
        }

        public void Undo()
        {
            if (CanUndo())
            {
                UndoData step = (UndoData)UndoList[UndoList.Count - 1];
                UndoList.RemoveAt(UndoList.Count - 1);
                m_redoList.Add(new UndoData(m_text, step.Reason));
                Restore(step.PreviousText);
            }
        }

        public void Redo()
        {
            if (CanRedo())
            {
                UndoData step = m_redoList[m_redoList.Count - 1];
                m_redoList.RemoveAt(m_redoList.Count - 1);
                UndoList.Add(new UndoData(m_text, step.Reason));
                Restore(step.PreviousText);
            }
        }

        internal void TextChanged(string text, bool setByCode)
        {
            if (!m_restoring)
            {
                UndoList.Add(new UndoData(m_text, setByCode ? UpdateReason.None : UpdateReason.Edit));
                m_redoList.Clear();
            }

            m_text = text;
        }

        private void Restore(string text)
        {
            m_restoring = true;
            try
            {
                m_edit.SetTextForUndo(text);
            }
            finally
            {
                m_restoring = false;
            }
        }
    }
}
