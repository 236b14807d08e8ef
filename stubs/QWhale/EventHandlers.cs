// Stand-in for the QWhale editor's command handlers (not served): clipboard, undo/redo and bookmarks
// act on the SyntaxEdit; find, IntelliSense, formatting, outlining and transposing are features of the
// real editor that this stand-in does not offer, so those handlers do nothing.
namespace QWhale.Editor
{
    public class EventHandlers
    {
        private readonly SyntaxEdit m_edit;

        public EventHandlers(SyntaxEdit edit)
        {
            m_edit = edit;
        }

        public void cutEvent() { m_edit.Cut(); }

        public void copyEvent() { m_edit.Copy(); }

        public void pasteEvent() { m_edit.Paste(); }

        public void undoEvent() { m_edit.Source.Undo(); }

        public void redoEvent() { m_edit.Source.Redo(); }

        public void toggleBookMarkEvent()
        {
            int line = m_edit.Position.Y;
            if (!m_edit.Source.BookMarks.Remove(line))
            {
                m_edit.Source.BookMarks.Add(line);
                m_edit.Source.BookMarks.Sort();
            }
        }

        public void nextBookMarkEvent()
        {
            int line = m_edit.Position.Y;
            int next = m_edit.Source.BookMarks.Find(b => b > line);
            m_edit.MoveToLine(next > line ? next : (m_edit.Source.BookMarks.Count > 0 ? m_edit.Source.BookMarks[0] : line));
        }

        public void prevBookMarkEvent()
        {
            int line = m_edit.Position.Y;
            int previous = m_edit.Source.BookMarks.FindLast(b => b < line);
            int count = m_edit.Source.BookMarks.Count;
            m_edit.MoveToLine(previous < line && m_edit.Source.BookMarks.Contains(previous) ? previous : (count > 0 ? m_edit.Source.BookMarks[count - 1] : line));
        }

        public void clearBookMarkEvent() { m_edit.Source.BookMarks.Clear(); }

        public void findEvent() { }

        public void charTransposeEvent() { }

        public void wordTransposeEvent() { }

        public void lineTransposeEvent() { }

        public void completeWordEvent() { }

        public void parameterInfoEvent() { }

        public void listMembersEvent() { }

        public void quickInfoEvent() { }

        public void codeSnippetsEvent() { }

        public void formatSelectionEvent() { }

        public void formatDocumentEvent() { }

        public void toggleOutliningEvent() { }

        public void toggleOutliningSelectionEvent() { }

        public void collapseToDefinitionsEvent() { }
    }
}
