/*
 * Draws and clears red wave underlines for script errors in a syntax editor and keeps a list of
 * the spans it has drawn so they can be removed later. On load the control gives itself to its
 * EditorFileViewModel, then underlines every error and finally the selected one. Each error's line
 * and column are turned into a zero-based line and a short index range. Before drawing, that range
 * is selected and checked against the recorded spans, so each span is underlined once.
 * RemoveErrorUnderline undoes every recorded underline, reloads the same text and empties the
 * list.
 */
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels;
using Syncfusion.Windows.Edit;
using Syncfusion.Windows.Edit.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ISyntaxEditorControl = DordaVio.Toolbox.AdvancedMath.Interfaces.ISyntaxEditorControl;

namespace DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls
{
    /// <summary>
    /// Interaction logic for SyntaxeditorControl.xaml
    /// </summary>
    public partial class SyntaxEditorControl : ISyntaxEditorControl
    {
        #region Fields

        /// <summary>
        /// The spans that are underlined; RemoveErrorUnderline depends on it to undo each underline
        /// and clears it afterwards.
        /// </summary>
        private readonly List<SelectionPointer> m_pointers = new List<SelectionPointer>();

        private const int s_lineOffset = 1;

        #endregion Fields

        public SyntaxEditorControl()
        {
            InitializeComponent();
        }

        #region Public Methods

        /// <summary>
        /// Removes the error underline. called on change of error
        /// </summary>
        public void RemoveErrorUnderline()
        {
            // Each underline is removed through the same pointer object that was used to draw it.
            foreach (SelectionPointer pointer in m_pointers)
            {
                SyntaxEditor.RemoveUnderLine(pointer);
            }

            // The text is cleared and set again unchanged and the layout is updated before the
            // list is emptied, so the next UnderlineError starts with no recorded spans.
            string currentText = SyntaxEditor.Text;
            SyntaxEditor.ClearAllText();
            SyntaxEditor.Text = currentText;
            SyntaxEditor.UpdateLayout();
            m_pointers.Clear();
        }

        /// <summary>
        /// Underlines the error.
        /// </summary>
        /// <param name="selectedError">The selected error.</param>
        public void UnderlineError(Error selectedError)
        {
            if (selectedError.Line != 0 && selectedError.Column >= 2)
            {
                // A format is registered on every call, once per underlined error.
                ISnippetFormat format = SyntaxEditor.RegisterUnderlineFormat(Brushes.Red, UnderlineStyle.WaveLine);
                SelectionPointer pointer = new SelectionPointer
                {
                    StartLine = selectedError.Line - s_lineOffset,
                    EndLine = selectedError.Line - s_lineOffset,
                    StartIndex = selectedError.Column - 2,
                    EndIndex = selectedError.Column
                };

                SetUnderline(pointer, format);
            }
            else if (!string.IsNullOrEmpty(selectedError.FileName) && selectedError.Column <= 2)
            {
                ISnippetFormat format = SyntaxEditor.RegisterUnderlineFormat(Brushes.Red, UnderlineStyle.WaveLine);
                SelectionPointer pointer = new SelectionPointer
                {
                    StartLine = selectedError.Line - s_lineOffset,
                    EndLine = selectedError.Line - s_lineOffset,
                    StartIndex = 0,
                    EndIndex = selectedError.Column + s_lineOffset
                };

                SetUnderline(pointer, format);
            }
        }

        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Handles the Loaded event of the SyntaxEditorControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SyntaxEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other DataContext type gets no link to the view model and no underlines.
            if (DataContext is EditorFileViewModel viewModel)
            {
                viewModel.View = this;

                // Errors are underlined only when the list has entries, so a selected error is not
                // drawn if the list is empty.
                if (viewModel.Errors.Any())
                {
                    foreach (Error log in viewModel.Errors)
                    {
                        UnderlineError(log);
                    }

                    // The selected error is processed last, so its span is the selection left in
                    // the editor, even when it already has an underline.
                    if (viewModel.SelectedError != null)
                    {
                        UnderlineError(viewModel.SelectedError);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the underline.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="format">The format.</param>
        private void SetUnderline(SelectionPointer pointer, ISnippetFormat format)
        {
            // The selection is made before the duplicate check, so a repeated error still moves
            // the selection to its span without adding a second underline.
            SyntaxEditor.SelectLines(
                pointer.StartLine,
                pointer.EndLine,
                pointer.StartIndex,
                pointer.EndIndex);

            // Skipping duplicates keeps m_pointers to one entry per span, so RemoveErrorUnderline
            // removes each underline once.
            if (!PointerExists(pointer))
            {
                SyntaxEditor.SetUnderline(pointer, format);
                m_pointers.Add(pointer);
            }

            SyntaxEditor.Focus();
        }

        /// <summary>
        /// Determines whether [is pointer exists] [the specified pointer].
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <returns>
        ///   <c>true</c> if [is pointer exists] [the specified pointer]; otherwise, <c>false</c>.
        /// </returns>
        private bool PointerExists(SelectionPointer pointer)
        {
            bool pointerExists = false;

            // Two spans match only when all four coordinates are equal; a span shifted by one
            // index counts as new.
            if (m_pointers.Any(
                p => p.StartLine == pointer.StartLine &&
                     p.EndLine == pointer.EndLine &&
                     p.StartIndex == pointer.StartIndex &&
                     p.EndIndex == pointer.EndIndex))
            {
                pointerExists = true;
            }

            return pointerExists;
        }

        #endregion Private Methods
    }
}
