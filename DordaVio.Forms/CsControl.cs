/*
 * Wraps a QWhale SyntaxEdit whose lexer is a C# parser and exposes its text, caret movement,
 * read-only flag and parser assembly registration to the host. The constructor binds a QWhale
 * EventHandlers helper to the editor, and most context-menu click handlers forward to it. The
 * menu's Opening handler recomputes which items are enabled from the editor's current state each
 * time it appears. Editor notifications keep the status strip's position and INS/OVR labels
 * current and are re-raised as CsTextChanged. Dirty tracking compares the undo list's length
 * against a marker that MarkClean records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using QWhale.Editor.Dialogs;
using QWhale.Editor.TextSource;
using QWhale.Syntax;
using QWhale.Syntax.Parsers;

namespace DordaVio.Forms
{
    public partial class CsControl : UserControl
    {
        /// <summary>
        /// Built in the constructor around m_syntaxEdit; every helper-based click handler calls
        /// into it.
        /// </summary>
        readonly private QWhale.Editor.EventHandlers m_eventHandlers;
        /// <summary>
        /// Undo list length at construction or at the last MarkClean; IsDirty compares the current
        /// length against it.
        /// </summary>
        private int m_cleanPosition;

        /// <summary>
        /// InitializeComponent must run first, because the next two statements read m_syntaxEdit,
        /// which it creates.
        /// </summary>
        public CsControl()
        {
            this.InitializeComponent();

            this.m_eventHandlers = new QWhale.Editor.EventHandlers(this.m_syntaxEdit);

            // Last save marker
            this.m_cleanPosition = this.m_syntaxEdit.Source.UndoList.Count;
        }

        /// <summary>
        /// The setter does not move m_cleanPosition, so whether new text makes IsDirty true depends
        /// on what the editor adds to its undo list.
        /// </summary>
        public string EditorText
        {
            get { return this.m_syntaxEdit.Text; }
            set { this.m_syntaxEdit.Text = value; }
        }

        public void MoveToLine(int line)
        {
            this.m_syntaxEdit.MoveToLine(line);
        }

        /// <summary>
        /// Both coordinates go to the editor unchanged; the position label shows X as Char and Y as
        /// Line.
        /// </summary>
        public void MoveTo(int x, int y)
        {
            this.m_syntaxEdit.MoveTo(x, y);
        }

        /// <summary>
        /// A read-only source always reports clean. Otherwise there are three cases, chosen by
        /// comparing the marker with the undo list length. Marker 3 and length 5: entries 3 and 4
        /// are scanned, and the result is dirty if either has a Reason other than None. Equal
        /// values mean clean. A length below the marker (undone past the marked point) means dirty.
        /// </summary>
        public bool IsDirty()
        {
            bool result = false;

            if (!this.m_syntaxEdit.Source.ReadOnly)
            {
                if (this.m_cleanPosition < this.m_syntaxEdit.Source.UndoList.Count)
                {
                    result = false;
                    for (int i = this.m_cleanPosition; i < this.m_syntaxEdit.Source.UndoList.Count; i++)
                    {
                        // Entries that are not UndoData become null here and are skipped, like
                        // entries whose Reason is None.
                        UndoData undoData = this.m_syntaxEdit.Source.UndoList[i] as UndoData;
                        if (undoData != null)
                        {
                            if (undoData.Reason != UpdateReason.None)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                else if (this.m_cleanPosition == this.m_syntaxEdit.Source.UndoList.Count)
                {
                    result = false;
                }
                else
                {
                    // The undo list is shorter than at the marked point, so the text differs from
                    // what was marked.
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Records the current undo list length, so edits made after this call are the ones IsDirty
        /// looks at.
        /// </summary>
        public void MarkClean()
        {
            this.m_cleanPosition = this.m_syntaxEdit.Source.UndoList.Count;
        }

        /// <summary>
        /// Acts on the text source, so it also makes IsDirty return false while set.
        /// </summary>
        public bool Readonly
        {
            get { return this.m_syntaxEdit.Source.ReadOnly; }
            set { this.m_syntaxEdit.Source.ReadOnly = value; }
        }

        public void RegisterAssembly(string assemblyName)
        {
            // Hands the assembly to the C# parser, which the designer sets as the editor's lexer.
            this.m_csParser.RegisterAssembly(assemblyName);
        }

        public void RegisterAssembly(Assembly assembly)
        {
            this.m_csParser.RegisterAssembly(assembly);
        }

        private void UpdatePositionStatusLabel()
        {
            this.m_positionStatusLabel.Text =
                String.Format(new PositionFormater(), "Line {0} Char {1}", m_syntaxEdit.Source.Position.Y,
                              m_syntaxEdit.Source.Position.X);
        }

        private void UpdateInsertStatusLabel()
        {
            // Follows the source's Overwrite flag; the designer starts the label at INS.
            if (this.m_syntaxEdit.Source.Overwrite)
            {
                this.m_insertStatusLabel.Text = @"OVR";
            }
            else
            {
                this.m_insertStatusLabel.Text = @"INS";
            }
        }

        private bool IsCurrentNodeDeclared()
        {
            // A non-null result from the parser's declaration lookup at the caret enables Go to
            // Definition.
            return this.m_csParser.FindDeclaration(String.Empty, this.m_syntaxEdit.Position) != null;
        }

        private void GoToDeclaration()
        {
            // Repeats the lookup used for menu enabling; a result that is not an ISyntaxNode
            // leaves the caret where it is.
            ISyntaxNode node = this.m_csParser.FindDeclaration(String.Empty, this.m_syntaxEdit.Position) as ISyntaxNode;
            if (node != null)
            {
                this.m_syntaxEdit.Position = node.Position;
                // Repaints the editor after the caret has been moved to the declaration.
                this.m_syntaxEdit.Invalidate();
            }
        }

        /// <summary>
        /// Runs every time the menu opens. The Go to Definition lookup therefore reflects the caret
        /// at that moment. Toggle Bookmark is never changed here and keeps its designer-enabled
        /// state, while Previous, Next and Clear need at least one bookmark.
        /// </summary>
        private void m_contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Update the edit menu
            this.m_cutMenuItem.Enabled = this.m_syntaxEdit.Selection.CanCut();
            this.m_copyMenuItem.Enabled = this.m_syntaxEdit.Selection.CanCopy();
            this.m_pasteMenuItem.Enabled = this.m_syntaxEdit.Selection.CanPaste();
            this.m_undoMenuItem.Enabled = this.m_syntaxEdit.Source.CanUndo();
            this.m_redoMenuItem.Enabled = this.m_syntaxEdit.Source.CanRedo();

            // Update any bookmark menu items
            this.m_previousBookmarkMenuItem.Enabled = this.m_syntaxEdit.Source.BookMarks.Count > 0;
            this.m_nextBookmarkMenuItem.Enabled = this.m_syntaxEdit.Source.BookMarks.Count > 0;
            this.m_clearBookmarksMenuItem.Enabled = this.m_syntaxEdit.Source.BookMarks.Count > 0;

            // Update any outline menu items
            SyntaxSettings synSettings = new SyntaxSettings();
            // A fresh SyntaxSettings is filled from the editor only to read AllowOutlining for the
            // three outlining items.
            synSettings.LoadFromEdit(this.m_syntaxEdit);
            this.m_toggleAllOutliningMenuItem.Enabled = synSettings.AllowOutlining;
            this.m_toggleOutlingExpansionMenuItem.Enabled = synSettings.AllowOutlining;
            this.m_collapseToDefinitionMenuItem.Enabled = synSettings.AllowOutlining;

            // Update the go to definition
            this.m_goToDefinitionMenuItem.Enabled = this.IsCurrentNodeDeclared();
        }


        private void m_cutMenuItem_Click(object sender, EventArgs e)
        {
            // Cut, copy, paste, undo, redo, find, transpose, IntelliSense, outlining and bookmark
            // handlers all forward to the shared helper.
            this.m_eventHandlers.cutEvent();
        }

        private void m_copyMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.copyEvent();
        }

        private void m_pasteMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.pasteEvent();
        }

        private void m_undoMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.undoEvent();
        }

        private void m_redoMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.redoEvent();
        }

        private void m_findMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.findEvent();
        }

        private void m_replaceMenuItem_Click(object sender, EventArgs e)
        {
            // Replace and Go to Line open the editor's own dialogs instead of going through the
            // helper.
            this.m_syntaxEdit.DisplayReplaceDialog();
        }

        private void m_gotoLineNumberMenuItem_Click(object sender, EventArgs e)
        {
            this.m_syntaxEdit.DisplayGotoLineDialog();
        }

        private void m_optionsMenuItem_Click(object sender, EventArgs e)
        {
            QWhale.Editor.Dialogs.DlgSyntaxSettings settingsDialog = new QWhale.Editor.Dialogs.DlgSyntaxSettings();
            // Drops the fourth child of the first node in the dialog's property tree before
            // showing it; the index must exist, or Remove is never reached because the indexer
            // throws.
            settingsDialog.tvProperties.Nodes[0].Nodes[3].Remove();
            // The dialog starts from the editor's current settings.
            settingsDialog.SyntaxSettings.LoadFromEdit(this.m_syntaxEdit);
            if (settingsDialog.ShowDialog() == DialogResult.OK)
            {
                // Settings are written back only on OK; Cancel leaves the editor unchanged.
                settingsDialog.SyntaxSettings.ApplyToEdit(this.m_syntaxEdit);
            }
        }

        private void m_insertSnippetMenuItem_Click(object sender, EventArgs e)
        {
            this.m_syntaxEdit.CodeSnippets();
        }

        private void m_transposeCharMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.charTransposeEvent();
        }

        private void m_transposeWordMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.wordTransposeEvent();
        }

        private void m_transposeLineMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.lineTransposeEvent();
        }

        private void m_intelliSenseCompleteWordMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.completeWordEvent();
        }

        private void m_intelliSenseParameterInfoMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.parameterInfoEvent();
        }

        private void m_intelliSenseListMembersMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.listMembersEvent();
        }

        private void m_intelliSenseQuickInfoMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.quickInfoEvent();
        }

        private void m_intelliSenseCodeSnippetsMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.codeSnippetsEvent();
        }

        private void m_intelliSenseFormatSelectionMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.formatSelectionEvent();
        }

        private void m_intelliSenseFormatDocumentMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.formatDocumentEvent();
        }

        private void m_syntaxEdit_SourceStateChanged(object sender, QWhale.Editor.NotifyEventArgs e)
        {
            // Because of the else, a notification carrying both PositionChanged and
            // OverWriteChanged updates only the position label.
            if ((e.State & QWhale.Editor.NotifyState.PositionChanged) == QWhale.Editor.NotifyState.PositionChanged)
            {
                this.UpdatePositionStatusLabel();
            }
            else if ((e.State & QWhale.Editor.NotifyState.OverWriteChanged) == QWhale.Editor.NotifyState.OverWriteChanged)
            {
                this.UpdateInsertStatusLabel();
            }
        }

        private void m_toggleAllOutliningMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.toggleOutliningEvent();
        }

        private void m_toggleOutlingExpansionMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.toggleOutliningSelectionEvent();
        }

        private void m_collapseToDefinitionMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.collapseToDefinitionsEvent();
        }

        private void m_toggleBookmarkMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.toggleBookMarkEvent();
        }

        private void m_nextBookmarkMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.nextBookMarkEvent();
        }

        private void m_previousBookmarkMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.prevBookMarkEvent();
        }

        private void m_clearBookmarksMenuItem_Click(object sender, EventArgs e)
        {
            this.m_eventHandlers.clearBookMarkEvent();
        }

        private void m_goToDefinitionMenuItem_Click(object sender, EventArgs e)
        {
            this.GoToDeclaration();
        }

        private void m_printMenuItem_Click(object sender, EventArgs e)
        {
            this.m_syntaxEdit.Printing.ExecutePrintDialog();
        }

        private void m_pageSetupMenuItem_Click(object sender, EventArgs e)
        {
            this.m_syntaxEdit.Printing.ExecutePageSetupDialog();
        }

        private void m_printPreviewMenuItem_Click(object sender, EventArgs e)
        {
            this.m_syntaxEdit.Printing.ExecutePrintPreviewDialog();
        }

        /// <summary>
        /// Serves as both the provider and the formatter, so String.Format routes every placeholder
        /// in the position text through Format.
        /// </summary>
        private class PositionFormater : IFormatProvider, ICustomFormatter
        {
            /// <summary>
            /// Width of "2147483647", ten characters, the widest Int32 line or column value.
            /// </summary>
            private static readonly int s_intMaxValueLength = Int32.MaxValue.ToString().Length;

            public object GetFormat(Type formatType)
            {
                // Any other requested format type gets null, which String.Format handles with its
                // default formatting.
                object result = null;
                if (formatType == typeof(ICustomFormatter))
                {
                    result = this;
                }
                return result;
            }

            /// <summary>
            /// Ignores the format string and right-pads the value's text with spaces to ten
            /// characters. Longer text is returned unchanged. For example, 42 becomes "42" plus
            /// eight spaces.
            /// </summary>
            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                StringBuilder builder = new StringBuilder(arg.ToString());
                for (int i = builder.Length; i < PositionFormater.s_intMaxValueLength; i++)
                {
                    builder.Append(' ');
                }
                return builder.ToString();
            }
        }

        private void m_syntaxEdit_TextChanged(object sender, EventArgs e)
        {
            // Re-raises the editor's TextChanged with this control as sender and the original
            // arguments; it does nothing when there are no subscribers.
            if (this.CsTextChanged != null)
            {
                this.CsTextChanged(this, e);
            }
        }

        /// <summary>
        /// Raised for every TextChanged from the inner editor, so hosts need not reach into
        /// m_syntaxEdit.
        /// </summary>
        public event EventHandler CsTextChanged;
    }
}
